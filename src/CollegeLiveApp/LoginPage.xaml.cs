/*
 * Sets up the login screen and signs the user in. When the page is built, it reads the bundled
 * organisation list and the organisation name, stores that name and the matching web API address,
 * and prepares session values through SELDEVEX.Login. It then applies the stored theme colours and
 * the test-environment choice. The login button copies the entered credentials and the checkbox
 * state into SELDEVEX.Login, calls its web service and turns a failed response into a message in
 * lblError. A separate forgot-password panel posts an email address to the Account API.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SELDEVEX;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace CollegeLiveApp
{
    public partial class LoginPage : PageLayout
    {
        /// <summary>
        /// SetUpTestEnvironment loads this from storage and SetUpOrganisation reads it to choose
        /// the test or live URL, while Login_Clicked reads the checkbox instead.
        /// </summary>
        public bool UseTestEnvironment { get; set; }

        public LoginPage() : base()
        {
            // Blocks until the organisation's URL is stored and the session variables are set,
            // before any XAML control exists.
            SetUpOrganisation();

            InitializeComponent();

            ShowLoginButton = false;

            SetUpTestEnvironment();

            // Because this method is async void, the constructor may return before the colours and
            // login message are applied.
            SetLoginTheme();
        }

        public async void SetLoginTheme()
        {
            // Each stored colour string goes to Color.FromArgb, so it must be a hex colour that
            // method accepts.
            FrameLogin.BackgroundColor = Color.FromArgb(await SecureStorageHelper.GetThemeTertiaryColourNL());
            FramebtnForgotPassword.BackgroundColor = Color.FromArgb(await SecureStorageHelper.GetThemeTertiaryColourNL());
            FramebtnForgotPasswordEmail.BackgroundColor = Color.FromArgb(await SecureStorageHelper.GetThemeTertiaryColourNL());
            // Unlike the awaited reads above, this blocks the calling thread on a background task
            // until the message is returned.
            string LoginMessage = Task.Run<string>(async () => {return await SecureStorageHelper.GetThemeNotificationLiveLoginMessage();}).Result;
            lblLoginMessage.Text = LoginMessage;
        }

        public void SetUpOrganisation()
        {
            // The package file holds a JSON array of OrganisationView entries; the open runs on a
            // pool thread and is waited on because the constructor cannot await.
            Stream OrganisationList = Task.Run<Stream>(async () => { return await FileSystem.OpenAppPackageFileAsync("OrganisationList.txt"); }).Result;
            List<OrganisationView> Organisations = new List<OrganisationView>();
            using (var reader = new StreamReader(OrganisationList, Encoding.UTF8))
            {
                Organisations = JsonConvert.DeserializeObject<List<OrganisationView>>(reader.ReadToEnd());
            }

            Stream Organisation = Task.Run<Stream>(async () => { return await FileSystem.OpenAppPackageFileAsync("Organisation.txt"); }).Result;
            string ActualOrganisation = string.Empty;
            using (var reader = new StreamReader(Organisation, Encoding.UTF8))
            {
                // The whole file, including any trailing newline or spaces, becomes the
                // organisation name, so it must equal an OrganisationName in the list exactly;
                // otherwise FirstOrDefault returns null and reading its URL throws.
                ActualOrganisation = reader.ReadToEnd();
            }
            SecureStorageHelper.SetOrganisationName(ActualOrganisation);
            // Takes WebAPIURLTest when the property is true and WebAPIURLLive otherwise, from the
            // first entry whose name matches.
            if (UseTestEnvironment)
            {
                Task.Run(() => SecureStorageHelper.SetWebAPIURL(Organisations.Where(a => a.OrganisationName == ActualOrganisation).FirstOrDefault().WebAPIURLTest)).Wait();
            }
            else
            {
                Task.Run(() => SecureStorageHelper.SetWebAPIURL(Organisations.Where(a => a.OrganisationName == ActualOrganisation).FirstOrDefault().WebAPIURLLive)).Wait();
            }
            // Waits for session setup to finish; the returned int is not read.
            Task.Run<int>(async () => { return await SELDEVEX.Login.SetCustomerSessionVariables(this); }).Wait();
        }

        public async void SetUpTestEnvironment()
        {
            // The checkbox and its label appear only when storage allows the test environment, but
            // the checkbox value is still loaded from the stored preference.
            bool CanUseTestEnvironment = await SecureStorageHelper.GetCanUseTestEnvironment();
            lblUseTestEnviromnent.IsVisible = CanUseTestEnvironment;
            chkUseTestEnviromnent.IsVisible = CanUseTestEnvironment;
            bool TestEnvironment = await SecureStorageHelper.GetUseTestEnvironment();
            UseTestEnvironment = TestEnvironment;
            chkUseTestEnviromnent.IsChecked = UseTestEnvironment;
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            // These values are copied into SELDEVEX.Login before validation, so an empty username
            // or password is still stored there when the method returns early.
            SELDEVEX.Login.Username = UserName.Text;
            SELDEVEX.Login.Password = Password.Text;
            SELDEVEX.Login.UseTestEnvironment = chkUseTestEnviromnent.IsChecked;
            SELDEVEX.Login.OrganisationName = await SecureStorageHelper.GetOrganisationName();
            // The username is checked first, so when both boxes are empty only the username
            // message shows.
            if(string.IsNullOrEmpty(UserName.Text))
            {
                lblError.IsVisible = true;
                lblError.Text = "Please Enter a Username";
                return;
            }
            if (string.IsNullOrEmpty(Password.Text))
            {
                lblError.IsVisible = true;
                lblError.Text = "Please Enter a Password";
                return;
            }
            HttpResponseMessage Reponse = await SELDEVEX.Login.WebServiceLogin();
            if(Reponse.IsSuccessStatusCode)
            {
                Application.Current.MainPage = new MainPage(string.Empty);
            }
            else
            {
                lblError.IsVisible = true;
                // Connectivity is checked before the status code, so with no internet the offline
                // message replaces any server-specific text.
                NetworkAccess Status = Connectivity.NetworkAccess;
                string OrganisationName = string.Empty;
                OrganisationName = await SecureStorageHelper.GetOrganisationName();
                if(Status != NetworkAccess.Internet)
                {
                    lblError.Text = "You have no internet connection. Please check and try to login again.";
                }
                else
                {
                    // For example, 404 names the organisation and asks for the latest app, 426
                    // asks for an upgrade, and 403 means the credentials were rejected.
                    if(Reponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        lblError.Text = "Unable to connect with " + OrganisationName + ". Please ensure you have installed the latest version of Notification Live.";
                    }
                    else if(Reponse.StatusCode == System.Net.HttpStatusCode.UpgradeRequired)
                    {
                        lblError.Text = "A newer version of Notification Live is required. Please download the latest version.";
                    }
                    else if (Reponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        lblError.Text = "Unable to Login with the User Name and Password provided. Please contact " + OrganisationName + " who can help further.";
                    }
                    else
                    {
                        // For a 500 or any other response, the server's reason phrase is shown as it
                        // is.
                        lblError.Text = Reponse.ReasonPhrase;
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Puts the cursor in the username box every time the page appears.
            UserName.Focus();
        }

        private void btnForgotPassword_Clicked(object sender, EventArgs e)
        {
            // Shows the email field and its send button; nothing on this page hides them again.
            FrametxtForgotPassword.IsVisible = true;
            FramebtnForgotPasswordEmail.IsVisible = true;
        }

        private async void btnForgotPasswordEmail_Clicked(object sender, EventArgs e)
        {
            // The button stays disabled after a successful request, so it can only be used once.
            btnForgotPasswordEmail.IsEnabled = false;
            vUserView vUser = new vUserView();
            vUser.EmailAddress = txtForgotPassword.Text;
            // Only EmailAddress is filled in on the vUserView sent to the Account controller's
            // ForgotPassword action.
            HttpResponseMessage Response = await WebAPIRequestHelper.PostRequestAsync("Account", "ForgotPassword", vUser, true);
            if(Response.IsSuccessStatusCode)
            {
                await Response.Content.ReadAsStringAsync();
                btnForgotPasswordEmail.Text = "Password sent. Please check your emails...";
            }
            else
            {
                // A failed request shows its reason and lets the user try again.
                btnForgotPasswordEmail.IsEnabled = true;
                lblError.IsVisible = true;
                lblError.Text = Response.ReasonPhrase;
            }
        }
    }
}
