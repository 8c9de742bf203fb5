/*
 * Shows the signed-in customer's favourite services. The constructor reads the customer id from
 * application properties and starts an asynchronous download of the list. The completion handler
 * parses the JSON into the shared ServiceListItems collection and binds it to the flow list view.
 * Tapping an item looks up that service in the same collection by the tapped view's ClassId and
 * opens a SubService page with its id, name and image.
 */
using DLToolkit.Forms.Controls;
using PririDor.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Favourite : ContentPage
    {
        WebClient mClient;
        Uri mUrl;

        string Cust_ID;

        ObservableCollection<FavorBookMap> serviceListItems;
        public ObservableCollection<FavorBookMap> ServiceListItems
        {
            get
            {
                return serviceListItems;
            }
            set
            {
                serviceListItems = value;
            }
        }
        public Favourite()
        {
            InitializeComponent();

            // Indexing Properties throws if "CustID" was never stored, so a customer id must be
            // saved before this page is created.
            Cust_ID = Application.Current.Properties["CustID"].ToString();

            ServiceListItems = new ObservableCollection<FavorBookMap>();
            mClient = new WebClient();
            // The request type and customer id travel in the query string appended to the base
            // REST address.
            mUrl = new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php?type=getfavservbybook" + "&CustID=" + Cust_ID);
            mClient.DownloadDataAsync(mUrl);
            mClient.DownloadDataCompleted += MClient_DownloadDataCompleted;
        }

        public void MClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws when the download failed or was cancelled; the catch
                // below then shows why and leaves the grid empty.
                string data = Encoding.UTF8.GetString(e.Result);

                // If the body is the JSON literal null, this yields null, the foreach throws and
                // the catch shows the alert. Otherwise each item is appended, so items already in
                // the collection stay.
                var favourites = JsonConvert.DeserializeObject<List<FavorBookMap>>(data);
                foreach (FavorBookMap favourite in favourites)
                {
                    ServiceListItems.Add(favourite);
                }

                FavorServiceListView.FlowItemsSource = ServiceListItems;
            }
            catch (Exception oException)
            {
                // Prefer the inner exception, since a failed download's real error comes wrapped
                // when e.Result is read.
                DisplayAlert("Sorry", (oException.InnerException ?? oException).Message, "ok");
            }
        }

        private void OnLoveTapped(object sender, EventArgs args)
        {
        }

        private void OnLovesTapped(object sender, EventArgs args)
        {
        }

        public void OnFavouriteTapped(object sender, EventArgs e)
        {
            string Service_ID;

            // The tapped view's ClassId must hold the service id for any entry to match.
            Service_ID = ((View)sender).ClassId;

            string[] servicedata = new string[5];

            List<FavorBookMap> servicefav = ServiceListItems.ToList();

            // Every item is checked, so if two share the id the last one wins. With no match,
            // slots 0 to 2 stay null. Slots 3 and 4 are never set.
            foreach (FavorBookMap favourite in servicefav)
            {
                if (favourite.Service_ID == Service_ID)
                {
                    servicedata[0] = Service_ID;
                    servicedata[1] = favourite.Service_Name;
                    servicedata[2] = favourite.Service_Image;
                }
            }

            Navigation.PushAsync(new SubService(servicedata));
        }


    }
}
