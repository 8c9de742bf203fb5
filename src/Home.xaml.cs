/*
 * Fetches the service list from the server and opens the app's other screens from taps. The
 * constructor starts the download. The completion handler hides the loader, decodes the UTF-8 JSON
 * reply into FavorBookMap items, adds them to the field's collection and binds it to
 * ServiceListView. A tapped row opens SubService for that service, and each button pushes one
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using PririDor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        WebClient mClient;
        ObservableCollection<FavorBookMap> serviceListItems = new ObservableCollection<FavorBookMap>();

        /// <summary>
        /// The service screen. Marks serviceFrom, which Payment and BookingPage need before they
        /// build their form, and lists the services from the server.
        /// </summary>
        public Home()
        {
            InitializeComponent();
            Application.Current.Properties["serviceFrom"] = "FROMSERV";
            loaderStack.IsVisible = true;
            mClient = new WebClient();
            // The handler is attached before the download starts, so the completion cannot fire
            // with no one listening.
            mClient.DownloadDataCompleted += MClient_DownloadDataCompleted;
            // Formatting RestUrl with an empty string fills any placeholder in it with nothing,
            // and the query is appended after that base.
            mClient.DownloadDataAsync(new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php?type=getservicelist"));
        }

        public void MClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            loaderStack.IsVisible = false;
            try
            {
                // A failed download makes e.Result throw a TargetInvocationException that wraps
                // the error, which is why the alert reads InnerException. An exception with no
                // inner one leaves the list empty and shows no alert.
                foreach (var service in JsonConvert.DeserializeObject<List<FavorBookMap>>(Encoding.UTF8.GetString(e.Result)))
                {
                    serviceListItems.Add(service);
                }
                ServiceListView.ItemsSource = serviceListItems;
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    DisplayAlert("Sorry", ex.InnerException.Message, "ok");
                }
            }
        }

        void OnServiceTapped(object sender, ItemTappedEventArgs e)
        {
            var service = (FavorBookMap)e.Item;
            // SubService takes a five-element array: the service's ID, name and image, then two
            // nulls.
            Navigation.PushAsync(new SubService(new string[5] { service.Service_ID, service.Service_Name, service.Service_Image, null, null }));
        }

        void OnOrdersClicked(object sender, EventArgs args)
        {
            Navigation.PushAsync(new OrderPage());
        }

        void OnFavouriteClicked(object sender, EventArgs args)
        {
            Navigation.PushAsync(new Favourite());
        }

        void OnMyinfoClicked(object sender, EventArgs args)
        {
            Navigation.PushAsync(new MyinfoPage());
        }

        void OnSupportClicked(object sender, EventArgs args)
        {
            Navigation.PushAsync(new SupportPage());
        }

        void OnViewMoreClicked(object sender, EventArgs args)
        {
            Navigation.PushAsync(new ViewMore());
        }
    }
}
