/*
 * Builds a booking form that is prefilled from the app-wide Properties store, checks the entered
 * details, and posts the booking to a web endpoint. The constructor loads the page only when
 * Properties holds a CustID and serviceFrom equals "FROMSERV". It fills the fields either from the
 * signed-in customer's saved keys or from a stored service record, depending on the represent
 * argument. The postal code unfocus handler sets the PincodeValid flag, which the booking button's
 * handler checks before it sends the form values asynchronously. The completion handler parses the
 * JSON reply and switches to the orders screen when the records value is "500".
 */
namespace PririDor {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BookingPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Starts false, so booking is refused until the unfocus handler accepts a six-digit code.
        /// </summary>
        private bool PincodeValid;
        
        /// <summary>
        /// Holds the represent argument. It decides which saved keys prefill the form and is also
        /// sent as the "Action" value.
        /// </summary>
        private string repstate;
        
        /// <summary>
        /// Set only in the "custnewbooking" path; otherwise it stays null and is posted that way.
        /// </summary>
        private string Cust_ID;
        
        private string Subservice;
        
        /// <summary>
        /// Backing field for SubserviceListItems; nothing in this class reads or writes it besides
        /// that property.
        /// </summary>
        private global::System.Collections.ObjectModel.ObservableCollection<global::PririDor.Model.SubserviceListMap> subserviceListItems;
        
        /// <summary>
        /// Taken from serviceDetails[0] and posted as "Service_ID".
        /// </summary>
        private string serviceId = "";
        
        /// <summary>
        /// serviceDetails must hold at least four items: index 0 is the service id and index 3 the
        /// subservice name sent with the booking.
        /// </summary>
        public BookingPage(string[] serviceDetails, string represent) {
            // Any exception here is caught below, and an alert appears only when it has an inner
            // exception. An exception without one, such as an index error from a short
            // serviceDetails array, ends construction with no message.
            try {
                this.serviceId = serviceDetails[0];
                this.Subservice = serviceDetails[3];
                this.repstate = represent;
                // Without a stored CustID the form is never loaded, and Login is pushed instead.
                if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustID")) {
                    // Only in this branch is the XAML loaded, so every named control used below
                    // exists only after InitializeComponent.
                    if ((global::Xamarin.Forms.Application.Current.Properties["serviceFrom"].ToString() == "FROMSERV")) {
                        this.InitializeComponent();
                        // The click handler is attached in code after InitializeComponent, since
                        // BookingLink is not set before it.
                        this.BookingLink.Clicked += this.BookingLink_Clicked;
                        // "custnewbooking" fills the form from the customer's own keys and sets
                        // Cust_ID. Any other value uses the serv* keys, leaves Cust_ID null and
                        // shows the date and time edit area.
                        if ((this.repstate == "custnewbooking")) {
                            this.Cust_ID = global::Xamarin.Forms.Application.Current.Properties["CustID"].ToString();
                            // Each field is filled only if its key exists, so a missing key leaves
                            // that field's default text.
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustName")) {
                                this.CustName.Text = global::Xamarin.Forms.Application.Current.Properties["CustName"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustPhone")) {
                                this.CustPhone.Text = global::Xamarin.Forms.Application.Current.Properties["CustPhone"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustAddress")) {
                                this.CustAddress.Text = global::Xamarin.Forms.Application.Current.Properties["CustAddress"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustEmail")) {
                                this.CustEmail.Text = global::Xamarin.Forms.Application.Current.Properties["CustEmail"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustCity")) {
                                this.CustCity.Text = global::Xamarin.Forms.Application.Current.Properties["CustCity"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustState")) {
                                this.CustState.Text = global::Xamarin.Forms.Application.Current.Properties["CustState"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("CustPincode")) {
                                this.CustPincode.Text = global::Xamarin.Forms.Application.Current.Properties["CustPincode"].ToString();
                            }
                        }
                        else {
                            // Shows the existing date and time for a service being edited, which
                            // only this branch loads.
                            this.TimeDateEdit.IsVisible = true;
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("ServCustName")) {
                                this.CustName.Text = global::Xamarin.Forms.Application.Current.Properties["ServCustName"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servCustPhone")) {
                                this.CustPhone.Text = global::Xamarin.Forms.Application.Current.Properties["servCustPhone"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servCustAddress")) {
                                this.CustAddress.Text = global::Xamarin.Forms.Application.Current.Properties["servCustAddress"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servCustEmail")) {
                                this.CustEmail.Text = global::Xamarin.Forms.Application.Current.Properties["servCustEmail"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servCustCity")) {
                                this.CustCity.Text = global::Xamarin.Forms.Application.Current.Properties["servCustCity"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servCustState")) {
                                this.CustState.Text = global::Xamarin.Forms.Application.Current.Properties["servCustState"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servPincode")) {
                                this.CustPincode.Text = global::Xamarin.Forms.Application.Current.Properties["servPincode"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servID")) {
                                global::Xamarin.Forms.Application.Current.Properties["servID"].ToString();
                            }
                            // servDate and servTime go into DateEdit and TimeEdit, but the booking
                            // sent later reads BookingDate and BookingTime.
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servDate")) {
                                this.DateEdit.Text = global::Xamarin.Forms.Application.Current.Properties["servDate"].ToString();
                            }
                            if (global::Xamarin.Forms.Application.Current.Properties.ContainsKey("servTime")) {
                                this.TimeEdit.Text = global::Xamarin.Forms.Application.Current.Properties["servTime"].ToString();
                            }
                        }
                        // The prefilled postal code is checked once here, as on leaving the field.
                        this.Pincodeunfocused(this.CustPincode, global::System.EventArgs.Empty);
                    }
                    else {
                        // Replacing MainPage with a new NavigationPage rooted at Home discards the
                        // current navigation stack.
                        global::Xamarin.Forms.Application.Current.MainPage = new global::Xamarin.Forms.NavigationPage(new Home());
                    }
                }
                else {
                    // PushAsync is started without being awaited, so the constructor returns at
                    // once.
                    this.Navigation.PushAsync(new Login());
                }
            }
            catch (global::System.Exception error) {
                if ((error.InnerException != null)) {
                    this.DisplayAlert("Sorry", error.InnerException.Message, "ok");
                }
            }
        }
        
        /// <summary>
        /// Sends the booking when name and phone are non-empty and PincodeValid is set; otherwise
        /// it shows one error and focuses the field at fault.
        /// </summary>
        private void BookingLink_Clicked(object s, global::System.EventArgs args) {
            // PincodeValid is set by the unfocus handler, which the constructor also runs on a
            // postal code filled in from saved details.
            if ((!(string.IsNullOrEmpty(this.CustName.Text) 
                        || (string.IsNullOrEmpty(this.CustPhone.Text) || !this.PincodeValid)))) {
                // Clearing serviceFrom means a later BookingPage sends the user to Home unless
                // something sets the key back to "FROMSERV".
                global::Xamarin.Forms.Application.Current.Properties["serviceFrom"] = "";
                // The date is turned into text with the invariant culture and cut at the first
                // space, keeping only the date part, so the server always receives "MM/dd/yyyy".
                string[] date = global::System.Convert.ToString(this.BookingDate.Date, global::System.Globalization.CultureInfo.InvariantCulture).Split(new char[] {
                            ' '}, 2);
                // A new WebClient is made per click. UploadValuesAsync posts the values as a form
                // and returns at once, and the reply arrives in Client_UploadValuesCompleted.
                global::System.Net.WebClient client = new global::System.Net.WebClient();
                // RestUrl is formatted with an empty string argument before "index.php" is
                // appended.
                global::System.Uri uri = new global::System.Uri((global::System.String.Format(Constants.RestUrl, string.Empty) + "index.php"));
                global::System.Collections.Specialized.NameValueCollection reqparm = new global::System.Collections.Specialized.NameValueCollection();
                reqparm.Add("Cust_ID", this.Cust_ID);
                reqparm.Add("CustName", this.CustName.Text);
                reqparm.Add("CustPhone", this.CustPhone.Text);
                reqparm.Add("Service_ID", this.serviceId);
                reqparm.Add("Subservice_Name", this.Subservice);
                reqparm.Add("BookingDate", date[0]);
                // A TimeSpan converts as "hh:mm:ss", so a time of 2:30 PM is sent as "14:30:00".
                reqparm.Add("BookingTime", global::System.Convert.ToString(this.BookingTime.Time));
                reqparm.Add("CustAddress", this.CustAddress.Text);
                reqparm.Add("CustEmail", this.CustEmail.Text);
                reqparm.Add("CustCity", this.CustCity.Text);
                reqparm.Add("CustState", this.CustState.Text);
                reqparm.Add("CustPincode", this.CustPincode.Text);
                // The represent value given to the constructor is posted as the action, so one
                // endpoint serves both the new-booking and the edit path.
                reqparm.Add("Action", this.repstate);
                client.UploadValuesCompleted += this.Client_UploadValuesCompleted;
                client.UploadValuesAsync(uri, reqparm);
            }
            else {
                // Only the first failing check is reported, in the order name, phone, postal code.
                if (string.IsNullOrEmpty(this.CustName.Text)) {
                    this.BookingError.IsVisible = true;
                    this.BookingErrorMsg.Text = "UserName required!";
                    this.CustName.Focus();
                }
                else {
                    if (string.IsNullOrEmpty(this.CustPhone.Text)) {
                        this.BookingError.IsVisible = true;
                        this.BookingErrorMsg.Text = "Phone Number required!";
                        this.CustPhone.Focus();
                    }
                    else {
                        if ((this.PincodeValid == false)) {
                            this.BookingError.IsVisible = true;
                            this.BookingErrorMsg.Text = "Pincode not valid";
                            this.CustPincode.Focus();
                        }
                        else {
                            this.BookingError.IsVisible = false;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs when the form post finishes, whether it succeeded or failed.
        /// </summary>
        private void Client_UploadValuesCompleted(object sender, global::System.Net.UploadValuesCompletedEventArgs e) {
            // Re-enables the booking button on every outcome, before the reply is examined.
            this.BookingLink.IsEnabled = true;
            try {
                // The reply must be a JSON object whose "records" token is the string "500"; only
                // then does the app switch to the orders screen. Any other value leaves the page
                // as it is, and a failed upload or unparsable body throws inside the try and is
                // shown as an alert.
                if (((string)(global::Newtonsoft.Json.Linq.JObject.Parse(global::System.Text.Encoding.UTF8.GetString(e.Result)).SelectToken("records")) == "500")) {
                    // A new NavigationPage rooted at OrderPage replaces the whole stack, so Back
                    // does not return to this form.
                    global::Xamarin.Forms.Application.Current.MainPage = new global::Xamarin.Forms.NavigationPage(new OrderPage());
                }
            }
            catch (global::System.Exception error) {
                this.DisplayAlert("Sorry", (error.InnerException ?? error).Message, "ok");
            }
        }
        
        /// <summary>
        /// Validates the postal code entry's text and records the result in PincodeValid and the
        /// error label.
        /// </summary>
        public void Pincodeunfocused(object sender, global::System.EventArgs e) {
            // The sender is cast to Entry; the constructor passes CustPincode directly.
            string val = (sender as Entry).Text;
            // A null text leaves PincodeValid and the error label unchanged.
            if ((val != null)) {
                // The pattern accepts digits only, so "+12345" or "1.2345" fail the regex.
                if (global::System.Text.RegularExpressions.Regex.IsMatch(val, "^[0-9]+$")) {
                    // Only exactly six characters are accepted: "560001" sets PincodeValid,
                    // "56001" does not.
                    if ((val.Length != 6)) {
                        this.BookingError.IsVisible = true;
                        this.BookingErrorMsg.Text = "not a valid Pincode";
                        this.PincodeValid = false;
                    }
                    else {
                        this.BookingError.IsVisible = false;
                        this.BookingErrorMsg.Text = "";
                        this.PincodeValid = true;
                    }
                }
                else {
                    // Reached for empty text and for any non-digit character, e.g. "56 001", so
                    // clearing the field marks the code invalid.
                    this.BookingError.IsVisible = true;
                    this.BookingErrorMsg.Text = "not a valid Pincode";
                    this.PincodeValid = false;
                }
            }
        }
        
        /// <summary>
        /// Hides the error on entering the field but leaves PincodeValid as it was. A rejected code
        /// still blocks booking until the field is left holding six digits.
        /// </summary>
        public void Pincodefocused(object sender, global::System.EventArgs e) {
            this.BookingError.IsVisible = false;
            this.BookingErrorMsg.Text = "";
        }
        
        /// <summary>
        /// Plain get and set over subserviceListItems; assigning a new collection raises no change
        /// notification.
        /// </summary>
        public global::System.Collections.ObjectModel.ObservableCollection<global::PririDor.Model.SubserviceListMap> SubserviceListItems {
            get {
                return this.subserviceListItems;
            }
            set {
                this.subserviceListItems = value;
            }
        }
    }
}
