/*
 * Signs a customer in by posting the entered name and password as a form, with Action loginuser,
 * and reading the JSON reply. The click handler checks that both fields are filled. It shows the
 * loader and disables the button so no second post starts while one is pending. The completion
 * handler re-enables both. On status OK it copies nine fields from records into application
 * properties and replaces MainPage with Home; any other reply or an exception shows LoginError.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Specialized;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Net;

namespace PririDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		/// <summary>
		/// Sign-in by customer name and password; a good reply stores the customer's keys that the
		/// other pages read and opens Home.
		/// </summary>
		public Login ()
		{
			InitializeComponent();
			LoginLink.Clicked += LoginLink_Clicked;
		}

		void LoginLink_Clicked(object s, EventArgs args)
		{
			if (!String.IsNullOrEmpty(CustomerLogin.Text) && !String.IsNullOrEmpty(CustomerPassword.Text))
			{
				loaderStack.IsVisible = true;
				LoginLink.IsEnabled = false;
				WebClient client = new WebClient ();
				Uri uri = new Uri (string.Format (Constants.RestUrl, string.Empty) + "index.php");
				NameValueCollection parameters = new NameValueCollection ();
				parameters.Add ("CustLogin", CustomerLogin.Text);
				parameters.Add ("CustPassword", CustomerPassword.Text);
				parameters.Add ("Action", "loginuser");

				client.UploadValuesCompleted += Client_UploadValuesCompleted;

				client.UploadValuesAsync (uri, parameters);
			}
			else
			{
				LoginError.IsVisible = true;
				LoginErrorMsg.Text = "Proper credentials required!";
			}
		}

		private void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
		{
			LoginLink.IsEnabled = true;
			loaderStack.IsVisible = false;
			try
			{
				var result = JObject.Parse (Encoding.UTF8.GetString(e.Result));
				if ((string)result.SelectToken ("status") == "OK") {
					// For key "Name" the token records.Cust_Name is stored as property CustName. A
					// missing or null token is stored as "", so every key exists after a good
					// sign-in.
					foreach (var key in new[] { "ID", "Name", "Phone", "AlterPhone", "Address", "Email", "City", "State", "Pincode" })
						Application.Current.Properties ["Cust" + key] = (string)result.SelectToken ("records.Cust_" + key) ?? "";
					// MainPage is replaced rather than pushed, so Back cannot lead from Home to
					// Login.
					Application.Current.MainPage = new NavigationPage(new Home());
				} else {
					LoginError.IsVisible = true;
					LoginErrorMsg.Text = "Invalid UserName or Password";
				}
			}
			catch (Exception ex)
			{
				LoginError.IsVisible = true;
				// An upload failure reaches here as a TargetInvocationException from e.Result, so
				// its inner message names the real error.
				LoginErrorMsg.Text = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
			}
		}

		void TapGestureForget_OnTapped(object sender, EventArgs args)
		{
			Navigation.PushAsync(new ForgetPassword());
		}

		void TapGestureSignUp_OnTapped(object sender, EventArgs args)
		{
			Navigation.PushAsync(new SignUp());
		}
	}
}
