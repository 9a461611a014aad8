/*
 * Builds the About page by filling format placeholders in its labels with stored values and the
 * app version, and tinting three buttons with the stored tertiary colour. It shows the
 * test-environment frame when a stored flag is set, or otherwise when the user is logged in and
 * the web API answers true. Pressing the test-environment button stores that flag.
 */
using Android.Content;
using Newtonsoft.Json;

namespace CollegeLiveApp;

public partial class AboutPage : PageLayout
{
    public AboutPage()
	{
		InitializeComponent();
        // SetControls is async void, so the constructor moves on to SetThemeExtra while the
        // storage reads are still pending and the labels fill in later.
        SetControls();

		SetThemeExtra();
    }

    public async void SetControls()
    {
        // Each label's XAML text holds the {0} placeholder, so the substitution only works once
        // per page instance.
        lblThemeNotificationLiveName.Text = string.Format(lblThemeNotificationLiveName.Text, await SELDEVEX.SecureStorageHelper.GetThemeNotificationLiveName());
		lblVersionNumber.Text = string.Format(lblVersionNumber.Text, new PartialMethods.AppVersion().GetVersion());
		lblOrganisationName.Text = string.Format(lblOrganisationName.Text, await SELDEVEX.SecureStorageHelper.GetOrganisationName());

        bool CanUseTestEnvironment = await SELDEVEX.SecureStorageHelper.GetCanUseTestEnvironment();
        if(CanUseTestEnvironment)
        {
            btnTestEnvironment.Text = "'Use Test Environment' Login Option is Activated";
            btnTestEnvironment.IsEnabled = false;
            FrameTestEnvironment.IsVisible = true;
        }
        else if (await SELDEVEX.CodeLibrary.IsLoggedIn())
        {
            // A failed request leaves the flag false, so the frame stays hidden; the server's
            // answer is not stored.
            HttpResponseMessage Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("Account", "CanUseTestEnvironment", null, true);
            if (Response.IsSuccessStatusCode)
            {
                string ResponseData = await Response.Content.ReadAsStringAsync();
                CanUseTestEnvironment = JsonConvert.DeserializeObject<bool>(ResponseData);
            }
            FrameTestEnvironment.IsVisible = CanUseTestEnvironment;
        }
    }

    private void SetThemeExtra()
    {
        // Running the read on the thread pool and blocking on Result keeps the await from needing
        // the UI thread it is blocking.
        string TertiaryColourText = Task.Run(async () =>
        {
            return await SELDEVEX.SecureStorageHelper.GetThemeTertiaryColourNL();
        }).Result;

        Color TertiaryColour = Color.FromArgb(TertiaryColourText);
		btnTorreVan.BackgroundColor = TertiaryColour;
		btnViewLastError.BackgroundColor = TertiaryColour;
		btnTestEnvironment.BackgroundColor = TertiaryColour;
    }

    private void ViewLastFatalError_Clicked(object sender, EventArgs e) => Application.Current.MainPage = new ErrorPage();

    private async void BtnTorreVan_Clicked(object sender, EventArgs e) => await Launcher.Default.OpenAsync("https://www.brightline-software.example");

    private void btnTestEnvironment_Clicked(object sender, EventArgs e)
    {
        // Storing true sends later visits down the first branch of SetControls.
        SELDEVEX.SecureStorageHelper.SetCanUseTestEnvironment(true);
        btnTestEnvironment.Text = "Test Environment Login Option is Activated";
        btnTestEnvironment.IsEnabled = false;
    }
}
