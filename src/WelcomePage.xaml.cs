/*
 * Shows a carousel welcome screen, flags it as reached in the application properties, then swaps
 * the app root to sign-up.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WelcomePage : CarouselPage
	{
		public WelcomePage()
		{
			InitializeComponent();

            Application.Current.Properties["EndStartPage"] = "Yes";
		}

        void OnContinueClicked(object sender, EventArgs args)
        {
            // Replacing MainPage instead of pushing leaves no way back to this page.
            Application.Current.MainPage = new NavigationPage(new SignUp());
        }
	}
}
