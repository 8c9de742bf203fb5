/*
 * Code-behind for a Xamarin.Forms page whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Personalinfo : ContentPage
	{
		public Personalinfo()
		{
			// Builds the XAML-defined content; named elements are null before this.
			InitializeComponent();
		}
	}
}
