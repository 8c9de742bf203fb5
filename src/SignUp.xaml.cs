/*
 * Collects a customer sign-up form, checks it on the device and posts it as form values to the web
 * service, then acts on the JSON reply. A tap on the sign-up button checks that the terms box is
 * ticked and the required fields are filled. It then shows the loader, disables the button and
 * starts an asynchronous upload. The completion handler restores the button and loader, then
 * either shows which fields already exist or opens the login page. Two other tap handlers open the
 * login and terms pages.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignUp : ContentPage
	{
		public SignUp ()
		{
			InitializeComponent ();
            // The button is wired here in code, so each constructed page subscribes once.
            SignupLink.Clicked += SignupLink_Clicked;

        }
     

        private void SignupLink_Clicked(object s, EventArgs args)
        {
            // Terms acceptance is checked first, so an unticked box reports that message even when
            // fields are also empty.
            if (acceptance.Checked)
            {
                // Only name, phone and password are required; alternate phone, address and e-mail
                // go to the server as they are.
                if (!string.IsNullOrEmpty(userName.Text) && !string.IsNullOrEmpty(userPhone.Text) && !string.IsNullOrEmpty(userPassword.Text))
                {
                    loaderStack.IsVisible = true;
                    // Disabling the button stops a second tap from starting another upload while
                    // one is pending; the completion handler enables it again.
                    SignupLink.IsEnabled = false;



                    // Builds the endpoint from Constants.RestUrl and appends index.php.
                    var uri = new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php");
                    WebClient client = new WebClient();
                    var parameters = new NameValueCollection();
                    parameters.Add("CustName", userName.Text);
                    parameters.Add("CustPhone", userPhone.Text);
                    parameters.Add("CustAlterPhone", userAlterPhone.Text);
                    parameters.Add("CustAddress", userAddress.Text);
                    parameters.Add("CustEmail", userEmail.Text);
                    parameters.Add("CustPassword", userPassword.Text);
                    parameters.Add("Action", "signupuser");

                    // The handler is attached before the upload starts, so the completion event
                    // cannot be missed.
                    client.UploadValuesCompleted += Client_UploadValuesCompleted;
                    client.UploadValuesAsync(uri, parameters);
                    return;
                }
                else
                {
                    SignupError.IsVisible = true;
                    SignupErrorMsg.Text = "Proper credentials required!";
                    return;
                }

                
            }
            else
            {
                SignupError.IsVisible = true;
                SignupErrorMsg.Text = "Accepted the Terms and Condition before preceding";
            }
        }


        private void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {

            SignupLink.IsEnabled = true;
            loaderStack.IsVisible = false;
            // Clears all three message labels before reading the reply, so stale duplicate
            // messages do not linger.
            SignupErrorMsg.Text = SignupErrorMsgPhone.Text = SignupErrorMsg2.Text = "";

            // e.Result is the JSON response from the web service.
            try
            {
                // e.Result throws when the upload failed or was cancelled; the catch below then
                // shows why, with the button re-enabled.
                var token = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                var state = (String)token.SelectToken("records.state");
                // A state of "yes" under records means the server found duplicates, for example
                // records.phoneerror of "401" shows only the phone label.
                if (state == "yes")
                {
                    var nameerror = (String)token.SelectToken("records.nameerror");
                    var phoneerror = (String)token.SelectToken("records.phoneerror");
                    var mailerror = (String)token.SelectToken("records.mailerror");

                    // Each duplicate writes its own label, so name, phone and e-mail clashes can
                    // all show at once; labels from an earlier attempt are cleared above.
                    if (nameerror == "400")
                    {
                        SignupError.IsVisible = true;
                        SignupErrorMsg.Text = userName.Text + " does exist";
                    }
                    if (phoneerror == "401")
                    {
                        SignupError.IsVisible = true;
                        SignupErrorMsgPhone.Text = userPhone.Text + " does exist";
                    }

                    if (mailerror == "402")
                    {
                        SignupError.IsVisible = true;
                        SignupErrorMsg2.Text = userEmail.Text + " does exist";
                    }

                    
                }
                else
                {
                    // Success is read from a top-level status field, not under records; any other
                    // reply changes nothing on screen.
                    if ((String)token.SelectToken("status")  == "OK")
                    {
                        Navigation.PushAsync(new Login());
                    }
                }

            }
            catch (Exception ex)
            {
                SignupError.IsVisible = true;
                // Upload errors surface wrapped when e.Result is read, so the inner message is
                // preferred; JSON parse errors have no inner exception and show their own message.
                SignupErrorMsg.Text = (ex.InnerException ?? ex).Message;
            }
        }

        //open login page on tapped
        private void TapGestureLogin_OnTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new Login());
        }

        private void OnTermsTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new TermsAndConditionPage());
        }
	}


}
