/*
 * Picks the starting page: the login page when no authentication token is stored, otherwise the
 * main page.
 */
using SELDEVEX;

namespace CollegeLiveApp
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // First-launch setup runs before the token is read, so its changes are seen by that
            // read.
            if (VersionTracking.IsFirstLaunchEver)
            {
                SecureStorage.RemoveAll();

                var LoginPage = new LoginPage();
                LoginPage.SetUpOrganisation();

                Task.Run(async () => await LegacySecureStorage.ConvertSecureStorage()).Wait();
            }
            // Blocks on the async read so MainPage is set before the constructor returns.
            string AuthenticationToken = Task.Run(async () => await SecureStorageHelper.GetAuthenticatonToken()).Result;
            if (string.IsNullOrEmpty(AuthenticationToken))
            {
                
                MainPage = new LoginPage();
            }
            else
            {
                MainPage = new MainPage(string.Empty);
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {

        }
    }
}
