/*
 * Xamarin.Forms content page whose XAML layout is compiled and loaded on construction.
 */
namespace PririDor
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FaqPage : global::Xamarin.Forms.ContentPage
    {
        public FaqPage () {
            InitializeComponent ();
        }
    }
}
