/*
 * Shows a popup labelled with the given ticket number; the success handler replaces the app's root
 * page with a new OrderPage navigation stack, then animates the popup closed.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace PririDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Popups : PopupPage
	{
		public Popups (string ticketnum)
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
			// A null ticketnum concatenates as empty text, leaving only the label.
			ticketno.Text = "Ticket No : "+ticketnum;
		}
		private async void OnSuccessClicked(object sender, EventArgs args)
		{
			Application.Current.MainPage = new NavigationPage(new OrderPage());
			await PopupNavigation.PopAsync(true);
		}
	}
}
