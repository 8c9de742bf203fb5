/*
 * Shows the signed-in customer's bookings. When application properties hold a CustID, the
 * constructor posts it with a bookinglist action and the completion handler deserializes the JSON
 * reply into the observable list bound to the list view. Without a CustID it opens Login instead.
 * Tapping a booking copies its fields into application properties and opens Payment with the
 * servdetails array.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using PririDor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Linq;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {
        WebClient mClient;
        NameValueCollection parameters;
        ObservableCollection<OrderListMap> orderListItems;
        public ObservableCollection<OrderListMap> OrderListItems
        {
            get { return orderListItems; }
            set { orderListItems = value; }
        }
        /// <summary>
        /// Five slots, but the tap handler fills only indices 0 to 3, so index 4 stays null; the
        /// array lives with the page and keeps values between taps.
        /// </summary>
        string[] servdetails = new string[5];

        public OrderPage()
        {
            // Only this branch initializes the XAML components and starts the request.
            if (Application.Current.Properties.ContainsKey("CustID"))
            {
                InitializeComponent();
                NavigationPage.SetHasNavigationBar(this, false);
                loaderStack.IsVisible = true;
                var CustId = Application.Current.Properties["CustID"].ToString();
                OrderListItems = new ObservableCollection<OrderListMap>();

                parameters = new NameValueCollection();
                mClient = new WebClient();
                // The format placeholder is filled with an empty string before index.php is
                // appended.
                Uri uri = new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php");
                parameters.Add("CustID", CustId);
                parameters.Add("Action", "bookinglist");
                // The handler is attached before the upload starts so the completion event cannot
                // be missed.
                mClient.UploadValuesCompleted += MClient_UploadValuesCompleted;
                mClient.UploadValuesAsync(uri, parameters);
            }
            else
            {
                Navigation.PushAsync(new Login());
            }
        }

        public void MClient_UploadValuesCompleted(Object sender, UploadValuesCompletedEventArgs e)
        {
            try
            {
                // The loader is hidden first so it also disappears when the reply fails to parse.
                loaderStack.IsVisible = false;
                // e.Result throws when the upload failed or was cancelled; the catch below shows
                // why and leaves the list empty.
                List<OrderListMap> bookings = JsonConvert.DeserializeObject<List<OrderListMap>>(Encoding.UTF8.GetString(e.Result));
                foreach (var item in bookings)
                {
                    OrderListItems.Add(item);
                }
                // Because the source is an ObservableCollection, any later Add also shows in the
                // view.
                OrderListView.ItemsSource = OrderListItems;
            }
            catch (Exception exc)
            {
                DisplayAlert("Sorry", (exc.InnerException ?? exc).Message, "ok");
            }
        }

        void TapGestureEdit_OnTapped(object sender, EventArgs args)
        {
            var view = (View)sender;
            // The tapped view's ClassId is compared with each booking's ServDetail_ID; if several
            // bookings match, the last one's values stay in the properties and array.
            var classID = view.ClassId;
            // ToList iterates over a copy of the collection.
            foreach (var item in OrderListItems.ToList())
            {
                if (item.ServDetail_ID == classID)
                {
                    Application.Current.Properties["servPincode"] = item.CustPincode;
                    Application.Current.Properties["servSubName"] = item.Subservice_Name;
                    Application.Current.Properties["servDate"] = item.BookingDate;
                    Application.Current.Properties["servID"] = item.Service_ID;
                    Application.Current.Properties["ServCustName"] = item.CustName;
                    Application.Current.Properties["servCustPhone"] = item.CustPhone;
                    Application.Current.Properties["servCustEmail"] = item.CustEmail;
                    Application.Current.Properties["servCustLandmark"] = item.CustLandmark;
                    Application.Current.Properties["servCustAddress"] = item.CustAddress;
                    Application.Current.Properties["servCustCity"] = item.CustCity;
                    Application.Current.Properties["servCustState"] = item.CustState;
                    Application.Current.Properties["servTime"] = item.BookingTime;
                    servdetails[0] = classID;
                    servdetails[1] = "";
                    servdetails[2] = "";
                    servdetails[3] = item.Subservice_Name;
                }
            }
            // This runs even when no booking matched, so Payment then gets whatever servdetails
            // held from an earlier tap.
            Navigation.PushAsync(new Payment(servdetails, "custupdatebooking"));
        }

        void OnHomeTapped(object sender, EventArgs args)
        {
            Navigation.PushAsync(new Home());
        }
    }
}
