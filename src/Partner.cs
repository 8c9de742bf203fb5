/*
 * Lets a signed-in customer sign up as a partner who offers a service, and change their profile
 * photo. The constructor fills the form from Application.Current.Properties and starts a download
 * of the customer's service list, and its completion handler fills ServiceListItems and the
 * picker. Picking or taking a photo stores it in mediafile and shows the save button, and saving
 * uploads that file and writes the server's reply into "CustPhoto". Registering looks up the
 * chosen service name in ServiceListItems to get its Service_ID, so the list must have loaded
 * first, then posts the form. A reply whose "records" is "500" opens the partner popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using Xamarin.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PririDor.Model;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Rg.Plugins.Popup.Extensions;

namespace PririDor
{
    public partial class Partner : ContentPage
    {
		/// <summary>
		/// Created once in the constructor and pushed again on every successful registration.
		/// </summary>
		private PartnerPopup _partnerPopup;

		/// <summary>
		/// Used only for the service-list download started in the constructor.
		/// </summary>
		private WebClient mClient; //client instantiated for web requests
		private Uri mUrl; // URL variable for you webservice or doc 
		private string Cust_ID;

		/// <summary>
		/// Set by either photo picker and read by the upload, so a photo must be chosen before
		/// saving.
		/// </summary>
		private MediaFile mediafile;
		/// <summary>
		/// Field initializers run before the constructor body, so the id and name are read as soon
		/// as the page is created.
		/// </summary>
		private string uids = Application.Current.Properties["CustID"] as string;
		private string UserName = Application.Current.Properties ["CustName"] as string;
        ObservableCollection<FavorServiceMap> serviceListItems;

        public ObservableCollection<FavorServiceMap> ServiceListItems
        {
            get { return serviceListItems; }
            set { serviceListItems = value; }
        }

        public Partner ()
		{
            InitializeComponent ();
			_partnerPopup = new PartnerPopup ();
			RegisterLink.Clicked += RegisterLink_Clicked;
			savepropic.Clicked += async (s, e) => await ImageUploadlink_Clicked(s, e);


			PartnerName.Text = UserName;

            ServiceListItems = new ObservableCollection<FavorServiceMap>();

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
			if (Application.Current.Properties.ContainsKey("CustPincode"))
			{
				CustPincode.Text = Application.Current.Properties["CustPincode"].ToString(); 
			}
            if (Application.Current.Properties.ContainsKey("CustPhoto"))
            {
                partnerpropic.Source = Application.Current.Properties ["CustPhoto"].ToString();
            }
            else
            {
                DisplayAlert("s", "S", "s");
            }

			mClient = new WebClient();
			// The base address is RestUrl formatted with an empty argument, and the query asks for
			// the services of this customer.
			mUrl = new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php?type=getpartnerservicelist&CustID=" + Cust_ID);
			mClient.DownloadDataAsync(mUrl);
			mClient.DownloadDataCompleted += MClient_DownloadDataCompleted;
        }

		public void MClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			try
			{
				// e.Result throws if the download failed or was cancelled. The catch shows why,
				// and the picker is left with no services.
				var services = JsonConvert.DeserializeObject<List<FavorServiceMap>>(Encoding.UTF8.GetString(e.Result));

                // If the reply body is the JSON literal null, services is null and this loop
                // throws, which the catch shows as an alert.
                foreach (FavorServiceMap service in services)
                {
                    // Items are appended without clearing, so the list holds whatever this one
                    // download returned.
                    ServiceListItems.Add(service);
                }


                // The picker gets its source only after every service has been added.
                PartnerServiceListView.ItemsSource = ServiceListItems;
			}
			catch (Exception ex)
			{
				DisplayAlert("Sorry", (ex.InnerException ?? ex).Message, "ok");
			}
		}

        /// <summary>
        /// DisplayActionSheet returns the text of the pressed button; Cancel or a dismissal gives
        /// another value or null, which falls to the default case and changes nothing.
        /// </summary>
        private async void OnActionSheetPhoto(object sender, EventArgs e)
        {
            var action = await DisplayActionSheet("Choose from", "Cancel", null, "Gallery", "Camera");
            switch (action)
            {
                case "Gallery":
                    OnActionSheetChooseFromGallery();
                    break;
                case "Camera":
                    OnActionSheetChooseFromCamera();
                    break;
                default:
                    Console.WriteLine("Default case");
                    break;
            }
        }


        async void OnActionSheetChooseFromGallery()
        {
            try
            {
                // On a device that cannot pick photos this returns silently with no message.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    return;
                }
                mediafile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium
                });

                // A null result means the user backed out without choosing, so the page stays as
                // it was.
                if (mediafile == null)
                    return;

				// Showing the save button is what lets the user start the upload that reads
				// mediafile.
				savepropic.IsVisible = true;
                cameraicon.IsVisible = false;
				// The lambda calls GetStream each time the image loads, so each load gets a fresh
				// stream rather than a consumed one.
				partnerpropic.Source = ImageSource.FromStream(() => { return mediafile.GetStream(); }); 
            }
            catch (Exception ex)
            {
                await DisplayAlert("Sorry", ex.Message, "ok");
            }
        }

        async void OnActionSheetChooseFromCamera()
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    return;
                }
                // The file name is built from the name and id, so a user "Ann" with id "42" gets
                // "Ann-42-selfie.jpg" in the "Sample" folder.
                mediafile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    Directory = "Sample",
                    Name = UserName + "-" + uids + "-selfie.jpg",
                });

                if (mediafile == null)
                    return;

				savepropic.IsVisible = true;
                cameraicon.IsVisible = false;
				partnerpropic.Source = ImageSource.FromStream(() => { return mediafile.GetStream(); }); 
            }
            catch (Exception ex)
            {
                await DisplayAlert("Sorry", ex.Message, "ok");
            }
        }

        public async Task<bool> ImageUploadlink_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Hiding the button first keeps it from being pressed again while this upload
                // runs.
                savepropic.IsVisible = false;
                MemoryStream ms = new MemoryStream();
				loaderStack.IsVisible = true;
                // The whole photo is copied into memory so its bytes can be sent as one array
                // part.
                using (var stream = mediafile.GetStream()) stream.CopyTo(ms);

                var imageContent = new ByteArrayContent(ms.ToArray());

                imageContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpg");
                imageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "fileUpload",
                    FileName = UserName + "-" + uids + "-savedpic.jpg",
                };

                // The multipart body uses this fixed boundary string between its parts.
                var formData = new MultipartFormDataContent("---8393774hhy37373773");
                // The customer id travels as a plain text part named "userid" beside the file
                // part.
                formData.Add(new StringContent(uids), "userid");
                formData.Add(imageContent);
                HttpClient client = new HttpClient();
                var response = await client.PostAsync(string.Format(Constants.RestUrl, string.Empty) + "mediaUpload.php", formData);
                // A non-success status throws here, so those replies reach the catch, which shows
                // the save button again and an alert rather than returning false.
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
					loaderStack.IsVisible = false;
                    cameraicon.IsVisible = true;
                    var body = await response.Content.ReadAsStringAsync();
                    // If the body is a JSON string, the result is that string, so a body of
                    // "\"a.jpg\"" stores a.jpg; any other JSON is stored as its text.
                    var json = JsonConvert.DeserializeObject(body);
                    // The constructor reads this key to show the photo the next time the page
                    // opens.
                    Application.Current.Properties["CustPhoto"] = Convert.ToString(json);
                    return true;
                }
                else
                    return false;

            }
            catch (Exception ex)
            {
                loaderStack.IsVisible = false;
                savepropic.IsVisible = true;
                await DisplayAlert("Sorry", ex.Message, "ok");
                return false;
            }
        }

        private void RegisterLink_Clicked (object s, EventArgs args) {
            // If name, email or phone is empty, nothing is sent and no message is shown.
            if (!string.IsNullOrEmpty(CustName.Text) &&
                !string.IsNullOrEmpty(CustEmail.Text) &&
                !string.IsNullOrEmpty(CustPhone.Text))
            {
                string Service = ""; 
                string phones = "";
                string address = "";
                string Service_ID = "";
                try
                {
                    // With no service chosen, SelectedIndex is -1 and this indexing throws; the
                    // catch then asks for a service and the form is not sent.
                    // Items holds the display text from ItemDisplayBinding, which is Service_Name,
                    // so Service is a name rather than an ID.
                    Service = PartnerServiceListView.Items[PartnerServiceListView.SelectedIndex];
                    // The button stays disabled until the upload's completion handler enables it
                    // again.
                    RegisterLink.IsEnabled = false;       
                }
                catch (Exception)
                {
                    DisplayAlert("Sorry", "Service required!", "ok");
                    return;
                }
                if (!string.IsNullOrEmpty(CustAlterPhone.Text))
                {
                    // Both numbers go into one field, so "555" and "777" become "555, 777".
                    phones = CustPhone.Text + ", " + CustAlterPhone.Text;
                }
                else
                {
                    phones = CustPhone.Text;
                }
                if (CustAddress.Text != "" &&
                    CustPincode.Text != "")
                {
                    // For example "12 Main" and "4000" give "12 Main - 4000"; when only one is
                    // filled, that one is used alone.
                    address = CustAddress.Text + " - " + CustPincode.Text;
                }
                else if(CustAddress.Text != "" )
                {
                    address = CustAddress.Text;
                }
				else 
				{
					address = CustPincode.Text;
				}

                // The loop keeps the last service whose name matches, and Service_ID stays empty
                // if none matches.
                var list = ServiceListItems.ToList();
                foreach (FavorServiceMap service in list)
                {
                    if (service.Service_Name == Service)
                    {
                        Service_ID = service.Service_ID;
                    }
                }

                var client = new WebClient();
                var uri = new Uri(string.Format(Constants.RestUrl, string.Empty) + "index.php");
                NameValueCollection parameters = new NameValueCollection();
                parameters.Add("Cust_ID", Cust_ID);
                parameters.Add("CustName", CustName.Text);
				parameters.Add("Provider_Company", CompName.Text);
                parameters.Add("CustPhone", phones);
                parameters.Add("Service_ID", Service_ID);
				parameters.Add("CustAddress", CustAddress.Text); 
                parameters.Add("CustEmail", CustEmail.Text);
                parameters.Add("CustPincode", CustPincode.Text);
                // The "Action" value tells index.php which operation this post is for.
                parameters.Add("Action", "custaspartner");
                // The handler is attached before the upload starts so its completion cannot be
                // missed.
                client.UploadValuesCompleted += Client_UploadValuesCompleted;
                client.UploadValuesAsync(uri, parameters);
            }
        }

        private void Client_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            // Enabling the button first restores it whether the reply parses or not.
            RegisterLink.IsEnabled = true;
            try
            {
				// e.Result throws if the request failed. The catch shows that as an alert.
				var reply = JObject.Parse(Encoding.UTF8.GetString(e.Result)); 
                // A reply without a "records" field gives null here, which does not match "500".
                var records = (string)reply.SelectToken("records");


                // Only "500" gives feedback; any other value leaves the page as it is without a
                // message.
                if (records == "500")
                {
                    ShowPartnerPopup();
                }
                
            }
            catch (Exception ex)
            {
                DisplayAlert("Sorry", (ex.InnerException ?? ex).Message, "ok");
            }
        }   

        private async void ShowPartnerPopup()
        {
            // The same popup instance is pushed each time, so it keeps whatever state it had from
            // an earlier showing.
            await Navigation.PushPopupAsync(_partnerPopup);
        }
    }
}
