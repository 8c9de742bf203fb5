/*
 * Shows the sub-services of one chosen service, lets the user tick them, and passes the ticked
 * names and their summed cost to the Payment page. The constructor posts a request for the list
 * and returns at once, and the completion handler fills the bound collection when the reply
 * arrives. Each checkbox change updates three shared fields together: a tick count, a running cost
 * total and a text of " name," tokens. Proceeding copies that text and total into slots 3 and 4 of
 * the array given to the constructor, so the array must hold at least five entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubService : ContentPage
    {
        private WebClient mClient;
        private System.Uri mUrl;
        private string serviceId = "";
        private bool state;
        /// <summary>
        /// Holds one " name," token per ticked item; it is null until the first tick, and
        /// concatenating null acts as empty, so the first tick gives " A,".
        /// </summary>
        private string checkedvalue;
        private string[] serviceArray;
        private string represent;
        /// <summary>
        /// Running sum of the ticked costs; it starts at 0, so the constructor shows "₹0".
        /// </summary>
        private int Totalcost;
        /// <summary>
        /// Number of ticked boxes; when it is zero the error label is shown.
        /// </summary>
        private int checkcount;
        private NameValueCollection parameters;
        private ObservableCollection<Model.SubserviceListMap> subserviceListItems;
        public ObservableCollection<Model.SubserviceListMap> SubserviceListItems { get { return subserviceListItems; } set { subserviceListItems = value; } }

        /// <summary>
        /// Element 0 is the service id, 1 the title text and 2 the banner image source; elements 3
        /// and 4 are overwritten when the user proceeds.
        /// </summary>
        public SubService(string[] serviceDetails)
        {
            InitializeComponent();
            serviceArray = serviceDetails;
            serviceId = serviceArray[0];
            ServiceName.Text = serviceArray[1];
            bannerimage.Source = serviceArray[2];
            Totalcosts.Text = "₹" + Convert.ToString(Totalcost);
            loaderStack.IsVisible = true;
            SubserviceListView.IsVisible = false;
            represent = "custnewbooking";
            SubserviceListItems = new ObservableCollection<Model.SubserviceListMap>();
            NavigationPage.SetHasNavigationBar(this, false);
            mClient = new WebClient();

            parameters = new NameValueCollection();
            // Formats Constants.AdminUrl with an empty argument, then appends the script name.
            mUrl = new Uri(string.Format(Constants.AdminUrl, string.Empty) + "admin_function.php");
            parameters.Add("type", "getsubservicelist");
            parameters.Add("action", "getnormal");
            parameters.Add("servid", serviceId);
            mClient.UploadValuesCompleted += MClient_UploadValuesCompleted;
            // The list stays hidden behind the loader until the completion handler runs.
            mClient.UploadValuesAsync(mUrl, parameters);
        }
        public void MClient_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            try
            {
                loaderStack.IsVisible = false;
                SubserviceListView.IsVisible = true;
                // A failed request or malformed reply throws here and is shown below, leaving an
                // empty, visible list with the loader hidden.
                List<Model.SubserviceListMap> subservices = JsonConvert.DeserializeObject<List<Model.SubserviceListMap>>(System.Text.Encoding.UTF8.GetString(e.Result));
                // Items are appended to the existing collection rather than replacing it.
                foreach (var s in subservices)
                {
                    SubserviceListItems.Add(s);
                }
                this.SubserviceListView.ItemsSource = SubserviceListItems;
            }
            catch (Exception ex)
            {
                DisplayAlert("Sorry", (ex.InnerException ?? ex).Message, "ok");
            }
        }
        public void MyCheckedMethod(object sender, EventArgs e)
        {

            state = (sender as XLabs.Forms.Controls.CheckBox).Checked;
            var subserviceName = (sender as XLabs.Forms.Controls.CheckBox).CheckedText;
            // DefaultText must hold an integer cost, and CheckedText holds the name shown in the
            // summary.
            var costvalue = Convert.ToInt32((sender as XLabs.Forms.Controls.CheckBox).DefaultText);

            if (state)
            {

                checkcount++;
                // For example, ticking "Wash" and then "Iron" gives " Wash, Iron," and adds both
                // costs to the total.
                checkedvalue = checkedvalue + " " + subserviceName + ",";
                Totalcost = Totalcost + costvalue;
            }
            else
            {

                checkcount--;
                // Only the first matching token is removed, so of two items with the same name one
                // stays in the text, as its cost stays in the total.
                checkedvalue = checkedvalue.Remove(checkedvalue.IndexOf(" " + subserviceName + ",", StringComparison.Ordinal), subserviceName.Length + 2);
                // For example, unticking "Wash" removes 4 + 2 = 6 characters starting at index 0
                // of " Wash, Iron,", which leaves " Iron,".
                Totalcost = Totalcost - costvalue;
            }
            if (checkcount == 0)
            {
                Otherserror.IsVisible = true;
            }
            else
            {
                Otherserror.IsVisible = false;
            }
            Totalcosts.Text = "₹" + Convert.ToString(Totalcost);
        }

        void Subservicelisttap(object sender, EventArgs args)
        {
            try
            {
                // If every box was unticked, the text is empty rather than null, so this check
                // also covers that case.
                if (!string.IsNullOrEmpty(checkedvalue))
                {
                    // Payment receives the text without its trailing comma; checkedvalue keeps it,
                    // so unticking and a later proceed still find each " name," token.
                    serviceArray[3] = checkedvalue.Remove((checkedvalue.Length - 1));
                    // Stores the total as plain integer text, without the currency sign.
                    serviceArray[4] = Convert.ToString(Totalcost);
                    Navigation.PushAsync(new Payment(serviceArray,represent));
                }
                else
                {
                    Otherserror.IsVisible = true;
                }
            }
            catch (Exception e)
            {
                // Only exceptions that carry an inner exception produce an alert.
                if (e.InnerException != null)
                {
                    DisplayAlert("Sorry", e.InnerException.Message, "ok");
                }
            }
        }

        void OnBackTapped(object sender, EventArgs args)
        {
            Navigation.PopAsync();
        }
        void OnCloseTapped(object sender, EventArgs args)
        {
            // Pushes a new Home page onto the stack rather than popping back to an earlier one.
            Navigation.PushAsync(new PririDor.Home());
        }
        public void OnItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
            ((ListView)sender).SelectedItem = null; //de-select the row
        }
    }
}
