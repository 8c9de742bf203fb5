using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PririDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyinfoPage : ContentPage
    {
        /// <summary>
        /// The signed-in customer's details, as stored in the application properties; each label
        /// is named after its key.
        /// </summary>
        public MyinfoPage()
        {
            InitializeComponent();
            foreach (var key in new[] { "CustName", "CustPhone", "CustAlterPhone", "CustEmail", "CustAddress", "CustCity", "CustState", "CustPincode" })
            {
                if (Application.Current.Properties.ContainsKey(key))
                {
                    this.FindByName<Label>(key).Text = Application.Current.Properties[key].ToString();
                }
            }
        }

        void OnEditClicked(object sender, EventArgs args)
        {
            Navigation.PushAsync(new EditInfo());
        }
    }
}
