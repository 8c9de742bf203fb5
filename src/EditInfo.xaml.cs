/*
 * Lets the customer edit their stored profile. The constructor fills the entry fields from the
 * application's Properties dictionary, which it shares with the rest of the app. A click on the
 * update link posts the form to the REST endpoint as an "updateuserinfo" action without waiting
 * for the reply. When the reply arrives, the completion handler writes the returned address fields
 * back into Properties and opens MyinfoPage. The constructor reads "CustID" with the indexer, so
 * that key must exist before the page is created or construction throws.
 */
namespace PririDor {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditInfo : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// The customer id captured once at construction; every update request from this page sends
        /// this value.
        /// </summary>
        private string Cust_ID;
        
        public EditInfo() {
            this.InitializeComponent();
            Cust_ID= Application.Current.Properties["CustID"].ToString();
            // The other keys are optional, so each is checked first; an absent key leaves its
            // entry at the XAML default.
            if(Application.Current.Properties.ContainsKey("CustName")){
            CustName.Text=Application.Current.Properties["CustName"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustPhone")){
            CustPhone.Text=Application.Current.Properties["CustPhone"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustAlterPhone")){
            CustAlterPhone.Text=Application.Current.Properties["CustAlterPhone"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustAddress")){
            CustAddress.Text=Application.Current.Properties["CustAddress"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustEmail")){
            CustEmail.Text=Application.Current.Properties["CustEmail"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustCity")){
            CustCity.Text=Application.Current.Properties["CustCity"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustState")){
            CustState.Text=Application.Current.Properties["CustState"].ToString();
            }
            if(Application.Current.Properties.ContainsKey("CustPincode")){
            CustPincode.Text=Application.Current.Properties["CustPincode"].ToString();
            }
            // Handler is attached after the fields are filled, so a click always sees the
            // prefilled values.
            UpdateLink.Clicked+=UpdateLink_Clicked;
         
        }

        void UpdateLink_Clicked(object s, EventArgs args)
        {
              // Only these three fields are required; if any is null or empty the click does
              // nothing and shows no message.
              if(!string.IsNullOrEmpty(CustName.Text)&&!string.IsNullOrEmpty(CustEmail.Text)&&!string.IsNullOrEmpty(CustPhone.Text)){
     
               // A new client is made per click, so the completion handler below is attached once
               // per request and never stacks.
               System.Net.WebClient client= new System.Net.WebClient();
               // The format call fills the RestUrl placeholder with an empty string before
               // "index.php" is appended.
               Uri uri= new Uri(string.Format(Constants.RestUrl,string.Empty)+"index.php");
               System.Collections.Specialized.NameValueCollection inputParameters = new System.Collections.Specialized.NameValueCollection();
               inputParameters.Add("CustAlterPhone",CustAlterPhone.Text);
               inputParameters.Add("CustAddress",CustAddress.Text);
               inputParameters.Add("CustCity",CustCity.Text);
               inputParameters.Add("CustState",CustState.Text);
               inputParameters.Add("CustPincode",CustPincode.Text);
               inputParameters.Add("CustPassword",CustPassword.Text);
               inputParameters.Add("Cust_ID",Cust_ID);
               inputParameters.Add("Action","updateuserinfo");
               // Subscribed before the async call starts, so the completion event cannot be
               // missed.
               client.UploadValuesCompleted+= client_UploadValuesCompleted;
               client.UploadValuesAsync(uri,inputParameters);
            }
        }

        /// <summary>
        /// Runs when the post finishes.
        /// </summary>
        void client_UploadValuesCompleted (object sender, System.Net.UploadValuesCompletedEventArgs e)
		{
                   // Reading e.Result after a failed or cancelled upload throws, and that lands in
                   // the catch below like a JSON parse error.
                   try {
                    Newtonsoft.Json.Linq.JObject output = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(e.Result));
                    // Success is signalled by the string "500" under records; a missing token
                    // casts to null, fails the test, and the page stays put with no alert.
                    if((String)output.SelectToken("records.success")=="500"){
                   string CustAlterPhone=(String)output.SelectToken("records.CustAlterPhone");
                   string CustAddress=(String)output.SelectToken("records.CustAddress");
                   string   CustCity=(String)output.SelectToken("records.CustCity");
                   string CustState=(String)output.SelectToken("records.CustState");
                   string CustPincode=(String)output.SelectToken("records.CustPincode");
                   // A null field is stored as "" rather than left stale, so a reopened EditInfo
                   // shows that field empty instead of an old value.
                   if(CustAlterPhone!=null){
                   Application.Current.Properties["CustAlterPhone"]=CustAlterPhone;
                   }else{
                   Application.Current.Properties["CustAlterPhone"]="";
                   }
                   if(CustAddress!=null){
                   Application.Current.Properties["CustAddress"]=CustAddress;
                   }else{
                   Application.Current.Properties["CustAddress"]="";
                   }
                   if(CustCity!=null){
                   Application.Current.Properties["CustCity"]=CustCity;
                   }else{
                   Application.Current.Properties["CustCity"]="";
                   }
                   if(CustState!=null){
                   Application.Current.Properties["CustState"]=CustState;
                   }else{
                   Application.Current.Properties["CustState"]="";
                   }
                   if(CustPincode!=null){
                   Application.Current.Properties["CustPincode"]=CustPincode;
                   }else{
                   Application.Current.Properties["CustPincode"]="";
                   }
                   this.Navigation.PushAsync(new MyinfoPage());
                    }
                }catch(Exception ex){
                    // The inner exception is preferred because a failed request's Result throws a
                    // wrapper whose inner exception carries the real cause.
                    DisplayAlert("Sorry",(ex.InnerException??ex).Message,"ok");
                }
        }
    }
}
