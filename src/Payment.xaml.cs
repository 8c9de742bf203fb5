/*
 * Collects a customer's contact and booking details for one chosen service and posts them as form
 * fields to a REST endpoint. The constructor takes the service fields from its array argument and
 * prefills the form from Application.Current.Properties, using one key set for a new customer
 * booking and a "serv" key set otherwise. The PincodeValid flag is shared by the constructor, the
 * two pincode focus handlers and the booking click, and the click will not post while it is false.
 * The click disables the button, shows the loader and uploads asynchronously. The completion
 * handler turns them back, parses the JSON reply and shows either a ticket popup or an alert.
 */
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Specialized;
using System.Text;
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Extensions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using XLabs.Forms.Controls;
using PririDor.Model;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Payment : TabbedPage
    {
        private Popups _confirmPopup;
        private bool PincodeValid;
        /// <summary>
        /// repstate holds the represent argument, which picks the prefill key set and is posted as
        /// Action. Cust_ID is only assigned on the "custnewbooking" path, so it stays null for any
        /// other represent value.
        /// </summary>
        string repstate,Cust_ID, Subservice, Service,TotalCost;
        private ObservableCollection<SubserviceListMap> subserviceListItems;

        public ObservableCollection<SubserviceListMap> SubserviceListItems
        {
            get { return subserviceListItems; }
            set { subserviceListItems = value; }
        }

        /// <summary>
        /// Posted as Service_ID. It is overwritten from serviceDetails[0] as the first step of the
        /// constructor.
        /// </summary>
        private string serviceId = "";

        /// <summary>
        /// serviceDetails must have at least five entries. Index 0 is the service id, 1 the service
        /// name, 3 the subservice and 4 the total cost. A shorter array throws here, and the catch
        /// below swallows it.
        /// </summary>
        public Payment(string[] serviceDetails, string represent)
        {
            try
            {
                serviceId = serviceDetails[0];
                Service = serviceDetails[1];
                Subservice = serviceDetails[3];
                TotalCost = serviceDetails[4];
                repstate = represent;
                // Without a CustID key the page goes to Login, and InitializeComponent is never
                // called on that path.
                if (Application.Current.Properties.ContainsKey("CustID"))
                {
                    // Reading Properties["serviceFrom"] directly throws if the key is absent, and
                    // the catch at the end of the constructor handles that exception. Only
                    // "FROMSERV" builds the form. Any other value makes Home the root page.
                    if (Application.Current.Properties["serviceFrom"].ToString() == "FROMSERV")
                    {
                        InitializeComponent();
                        // The click handler is attached only after InitializeComponent, because
                        // BookingLink exists only once the XAML has loaded.
                        BookingLink.Clicked += BookingLink_Clicked;
                        // Each field is copied only if its key exists, so a missing key leaves
                        // that entry as the XAML defined it. Keys are matched exactly, so the
                        // mixed capitalisation below ("ServCustName", "servCustPhone") must match
                        // the keys that were stored.
                        if (repstate == "custnewbooking")
                        {
                            Cust_ID = Application.Current.Properties["CustID"].ToString();
                            if (Application.Current.Properties.ContainsKey("CustName"))
                            {
                                CustName.Text = Application.Current.Properties["CustName"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("CustPhone"))
                            {
                                CustPhone.Text = Application.Current.Properties["CustPhone"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("CustAddress"))
                            {
                                CustAddress.Text = Application.Current.Properties["CustAddress"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("CustEmail"))
                            {
                                CustEmail.Text = Application.Current.Properties["CustEmail"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("CustCity"))
                            {
                                CustCity.Text = Application.Current.Properties["CustCity"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("CustState"))
                            {
                                CustState.Text = Application.Current.Properties["CustState"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("CustPincode"))
                            {
                                CustPincode.Text = Application.Current.Properties["CustPincode"].ToString();
                            }
                        }
                        else
                        {
                            // Only the non-new-booking path reveals the date and time edit area,
                            // and that area is filled from servDate and servTime further down.
                            TimeDateEdit.IsVisible = true;
                            if (Application.Current.Properties.ContainsKey("ServCustName"))
                            {
                                CustName.Text = Application.Current.Properties["ServCustName"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servCustPhone"))
                            {
                                CustPhone.Text = Application.Current.Properties["servCustPhone"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servCustAddress"))
                            {
                                CustAddress.Text = Application.Current.Properties["servCustAddress"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servCustEmail"))
                            {
                                CustEmail.Text = Application.Current.Properties["servCustEmail"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servCustLandmark"))
                            {
                                CustLandmark.Text = Application.Current.Properties["servCustLandmark"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servCustCity"))
                            {
                                CustCity.Text = Application.Current.Properties["servCustCity"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servCustState"))
                            {
                                CustState.Text = Application.Current.Properties["servCustState"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servPincode"))
                            {
                                CustPincode.Text = Application.Current.Properties["servPincode"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servID"))
                            {
                                Application.Current.Properties["servID"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servDate"))
                            {
                                DateEdit.Text = Application.Current.Properties["servDate"].ToString();
                            }
                            if (Application.Current.Properties.ContainsKey("servTime"))
                            {
                                TimeEdit.Text = Application.Current.Properties["servTime"].ToString();
                            }
                        }
                    }
                    else
                    {
                        // Replaces the whole navigation stack with a fresh NavigationPage rooted
                        // at Home.
                        Application.Current.MainPage = new NavigationPage(new Home());
                    }
                    // The prefilled pincode is validated once here, so a saved valid pincode lets
                    // the customer book without touching the field. If it is null, PincodeValid
                    // keeps its default of false.
                    string pincode = CustPincode.Text;

                    if (pincode != null)
                    {
                        // The pattern allows digits only, and the length check wants six of them:
                        // "560001" passes, "-12345" does not.
                        bool digitsOnly =  System.Text.RegularExpressions.Regex.IsMatch(pincode, @"^[0-9]+$");
                        
                        if (digitsOnly == true)
                        {
                            if (pincode.Length == 6)
                            {
                                BookingError.IsVisible = false;
                                BookingErrorMsg.Text = "";
                                PincodeValid = true;
                            }
                            else
                            {
                               
                                BookingError.IsVisible = true;
                                BookingErrorMsg.Text = "not a valid Pincode";
                                PincodeValid = false;
                            }
                        }
                        else
                        {
                            BookingError.IsVisible = true;
                            BookingErrorMsg.Text = "not a valid Pincode";
                            PincodeValid = false;
                        }
                    }


                }
                else
                {
                    // The push is started but not awaited. The constructor returns while Login is
                    // being shown.
                    Navigation.PushAsync(new Login());
                }
            }
            catch (Exception ex)
            {
                // Only an exception that carries an inner exception produces an alert, and that
                // alert shows the inner message. Any other exception ends the constructor without
                // a message.
                if(ex.InnerException!=null)
                {
                    DisplayAlert("Sorry", ex.InnerException.Message, "ok");
                }
                
            }
            
        }

        void BookingLink_Clicked(object s, EventArgs args)
        {

            // Only name, phone and the pincode flag are required. Address, email, city, state and
            // landmark may be empty or null and are posted as they are.
            if (!string.IsNullOrEmpty(CustName.Text) && !string.IsNullOrEmpty(CustPhone.Text) && PincodeValid==true)
            {
                // The button stays disabled and the loader visible until
                // Client_UploadValuesCompleted runs. This keeps a second tap from starting a
                // parallel upload.
                BookingLink.IsEnabled = false;
                loaderStack.IsVisible = true;

                // Once serviceFrom is cleared, any Payment page built later redirects to Home
                // unless something sets the key back to "FROMSERV".
                Application.Current.Properties["serviceFrom"] = "";
                // The picker date is turned into a string using the invariant culture and cut at
                // the first space, which keeps only the date part: "MM/dd/yyyy HH:mm:ss" becomes
                // "MM/dd/yyyy", whatever the device culture.
                string[] dat = Convert.ToString(BookingDate.Date, System.Globalization.CultureInfo.InvariantCulture).Split(new char[] { ' ' }, 2);
                WebClient serviceBooking = new WebClient();
                // Any {0} placeholder in Constants.RestUrl is filled with an empty string before
                // "index.php" is appended.
                var uri = new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php");
                var ps = new NameValueCollection();
                ps.Add("Cust_ID", Cust_ID);
                ps.Add("CustName", CustName.Text);
                ps.Add("CustPhone", CustPhone.Text);
                ps.Add("Service_ID", serviceId);
                ps.Add("Service_Name", Service);
                ps.Add("Subservice_Name", Subservice);
                ps.Add("TotalCost", TotalCost);
                ps.Add("BookingDate", dat[0]);
                // BookingTime.Time is a TimeSpan, so 2:30 PM is sent as "14:30:00".
                ps.Add("BookingTime", Convert.ToString(BookingTime.Time));
                ps.Add("CustAddress", CustAddress.Text);
                ps.Add("CustEmail", CustEmail.Text);
                ps.Add("CustCity", CustCity.Text);
                ps.Add("CustState", CustState.Text);
                ps.Add("CustPincode", CustPincode.Text);
                ps.Add("CustLandmark", CustLandmark.Text);
                // The page's represent argument travels as Action, the same value that chose the
                // prefill branch.
                ps.Add("Action", repstate);


                // The completion handler is attached before the upload starts, so it is in place
                // when the upload finishes. UploadValuesAsync sends the collection as a
                // form-encoded POST.
                serviceBooking.UploadValuesCompleted += new UploadValuesCompletedEventHandler(Client_UploadValuesCompleted);
                serviceBooking.UploadValuesAsync(uri, ps);
            }
            else
            {
                // The checks run in a fixed order: name, then phone, then pincode. Only the first
                // one that fails is reported and focused. With an empty name and a bad pincode,
                // the user sees "UserName required!" first.
                if (string.IsNullOrEmpty(CustName.Text))
                {
                    BookingError.IsVisible = true;
                    BookingErrorMsg.Text = "UserName required!";
                    CustName.Focus();
                }
                else if (string.IsNullOrEmpty(CustPhone.Text))
                {
                    BookingError.IsVisible = true;
                    BookingErrorMsg.Text = "Phone Number required!";
                    CustPhone.Focus();
                }
                else if (PincodeValid == false)
                {
                    BookingError.IsVisible = true;
                    BookingErrorMsg.Text = "Pincode not valid";
                    CustPincode.Focus();
                }
                else
                {
                    BookingError.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Runs once per upload. The WebClient is disposed, and the button and loader are reset
        /// before the reply is examined, so the form is usable again after a success, a failure or
        /// an exception.
        /// </summary>
        void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            (sender as WebClient).Dispose();
            BookingLink.IsEnabled = true;
            loaderStack.IsVisible = false;
            
            try
            {
                // e.Result throws when the upload failed. That exception lands in the catch below,
                // which shows it to the user.
                var jObject = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(e.Result));
                // Both tokens are read as strings. A reply without "records" gives null, which
                // fails the "500" test below.
                string output = (string)jObject.SelectToken("records");
                string ticketno = (string)jObject.SelectToken("ticketno");
                // The ticket number is stored whether or not the booking succeeded, and it may be
                // null.
                Application.Current.Properties["ticketno"] = ticketno;
                // A records value of "500" is the only response treated as a confirmed booking and
                // the only one that shows the ticket popup; any other is reported as a failure.
                if (output == "500")
                {
                    ShowTicketPopup(ticketno);
                }
                else
                {
                    DisplayAlert("Sorry", "Booking failed, please try again", "ok");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Sorry", (ex.InnerException ?? ex).Message, "ok");
            }
        }
        /// <summary>
        /// Awaits the push of a Popups page built with the ticket number. It is async void, so the
        /// caller at the success branch does not wait for it.
        /// </summary>
        private async void ShowTicketPopup(string ticketno)
        {
            await Navigation.PushPopupAsync(new Popups(ticketno));
        }
        /// <summary>
        /// Runs when the pincode field loses focus and sets the PincodeValid flag that
        /// BookingLink_Clicked checks. It applies the same rule as the constructor. A null text
        /// leaves the flag unchanged.
        /// </summary>
        public void Pincodeunfocused(object sender, EventArgs e)
        {
            // The sender is cast to Entry, so this handler expects to be wired to the pincode
            // Entry's Unfocused event.
            string pincode = (sender as Entry).Text;
            if (pincode != null)
            {
                bool digitsOnly = System.Text.RegularExpressions.Regex.IsMatch(pincode, @"^[0-9]+$");
                if (digitsOnly == true)
                {
                    if (pincode.Length == 6)
                    {
                        BookingError.IsVisible = false;
                        BookingErrorMsg.Text = "";
                        PincodeValid = true;
                    }
                    else
                    {

                        BookingError.IsVisible = true;
                        BookingErrorMsg.Text = "not a valid Pincode";
                        PincodeValid = false;
                    }
                }
                else
                {
                    BookingError.IsVisible = true;
                    BookingErrorMsg.Text = "not a valid Pincode";
                    PincodeValid = false;
                }
            }
        }
        /// <summary>
        /// Clears the error banner when the pincode field gets focus but leaves PincodeValid as the
        /// last check set it. Booking still refuses a pincode that was invalid when the field last
        /// lost focus.
        /// </summary>
        public void Pincodefocused(object sender, EventArgs e)
        {
            BookingError.IsVisible = false;
            BookingErrorMsg.Text = "";
        }
        
    }
}
