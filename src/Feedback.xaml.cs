/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Feedback : ContentPage
	{
		public Feedback ()
		{
			// Builds the XAML-defined controls; named elements exist only after this call.
			InitializeComponent ();
		}
	}
}
