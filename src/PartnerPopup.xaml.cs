/*
 * A popup whose OK button pops the top of the popup stack, animated, which closes this page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace PririDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PartnerPopup : PopupPage
	{
		public PartnerPopup ()
		{
			InitializeComponent ();
		}

		private async void OnOkClicked(object sender, EventArgs args)
		{
			await PopupNavigation.PopAsync(true);
		}
	}
}
