/*
 * Code-behind for a support menu page whose tap handlers push the partner, feedback, about or FAQ
 * pages onto the navigation stack, or open the phone dialer.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SupportPage : ContentPage
	{
		public SupportPage ()
		{
			InitializeComponent ();
		}

		void OnBookClicked(object sender, EventArgs args){
		}

		void OnTappedPartner(object sender, EventArgs args){
			Navigation.PushAsync (new Partner ());

		}

		void OnFeedbackTapped(object sender, EventArgs args){
			Navigation.PushAsync (new Feedback ());
		}

		void OnPhoneTapped(object sender, EventArgs args){
			string number = "tel:1800-555-0100";
			// OpenUri hands the tel: URI to the platform dialer, and on Windows Phone this tap
			// does nothing.
			if (!Device.OS.Equals(TargetPlatform.WinPhone))
				Device.OpenUri (new Uri(number));
		}

		void OnAboutTapped(object sender, EventArgs args){
			Navigation.PushAsync (new AboutPage ());
		}

		void OnFaqTapped(object sender, EventArgs args){
			Navigation.PushAsync (new FaqPage ());
		}
	}
}
