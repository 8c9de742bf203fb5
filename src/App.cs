using Xamarin.Forms;

namespace PririDor
{
    /// <summary>
    /// The class the platform loads. The tour is shown once; after it a stored customer goes
    /// straight to the services, anyone else to Login.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            if (!Properties.ContainsKey("EndStartPage"))
                MainPage = new WelcomePage();
            else if (Properties.ContainsKey("CustID"))
                MainPage = new NavigationPage(new Home());
            else
                MainPage = new NavigationPage(new Login());
        }
    }
}
