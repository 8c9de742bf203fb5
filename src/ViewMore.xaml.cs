/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewMore : ContentPage
    {
        public ViewMore()
        {
            // Builds the XAML-declared elements, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
