/*
 * Fills this page's control template with a top bar and a menu bar built from values read through
 * SecureStorageHelper, colours them, and wires their buttons to page changes. OnApplyTemplate runs
 * the steps. SetMenuBar shows or hides elements by login state. SetTheme copies stored colours and
 * the logo into the page's style setters. SetErrorLabels reveals stored problem messages.
 * SetColours then turns those setter values into colours, so it must run only after SetTheme has
 * finished. Every element is found by name with GetTemplateChild and cast, so the template must
 * supply each name with the matching type. Navigation replaces Application.Current.MainPage.
 */
namespace CollegeLiveApp;

public partial class PageLayout : ContentPage
{
    /// <summary>
    /// Read only in SetMenuBar's logged-out branch, so a change has no effect until SetMenuBar runs
    /// again.
    /// </summary>
    public bool ShowLoginButton { get; set; } = true;

    public PageLayout()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Being async void, it cannot be awaited, and OnApplyTemplate moves on at its first await.
    /// Each call also adds the click handlers again without removing earlier ones.
    /// </summary>
    public async void SetMenuBar()
    {
        // Organisation Name Text Value
        if (string.IsNullOrEmpty(await SELDEVEX.SecureStorageHelper.GetOrganisationName()))
        {
            ((Label)GetTemplateChild("ThemeNotificationLiveName")).Text = "Notification Live";
        }
        else
        {
            ((Label)GetTemplateChild("ThemeNotificationLiveName")).Text = await SELDEVEX.SecureStorageHelper.GetThemeNotificationLiveName();
        }

        // The logged-in branch hides only the login controls. Logout, academic year and
        // notification controls keep whatever visibility the template gives them.
        if (await SELDEVEX.CodeLibrary.IsLoggedIn())
        {
            // Welcome Message Text Value
            ((Label)GetTemplateChild("WelcomeMessage")).Text = "Hi " + await SELDEVEX.SecureStorageHelper.GetUserForenames() + "!";

            ((Frame)GetTemplateChild("FrameLogin")).IsVisible = false;
            ((Button)GetTemplateChild("btnLogin")).IsVisible = false;


            // A stored academic year takes priority over the computed current one.
            string AcademicYearCode = await SELDEVEX.SecureStorageHelper.GetAcademicYearCode();
            // Both null and empty count as no stored year.
            if (string.IsNullOrEmpty(AcademicYearCode))
            {
                AcademicYearCode = SELDEVEX.CodeLibrary.GetCurrentAcademicYearCode();
            }
            ((Button)GetTemplateChild("btnAcademicYear")).Text = AcademicYearCode;
        }
        else
        {
            ((Label)GetTemplateChild("WelcomeMessage")).IsVisible = false;

            ((Frame)GetTemplateChild("FrameLogout")).IsVisible = false;
            ((ImageButton)GetTemplateChild("btnLogout")).IsVisible = false;

            ((Frame)GetTemplateChild("FrameLogin")).IsVisible = ShowLoginButton;
            ((Button)GetTemplateChild("btnLogin")).IsVisible = ShowLoginButton;

            ((Frame)GetTemplateChild("FrameAcademicYear")).IsVisible = false;
            ((Button)GetTemplateChild("btnAcademicYear")).IsVisible = false;

            ((Frame)GetTemplateChild("FrameNotification")).IsVisible = false;
            ((Image)GetTemplateChild("btnNotification")).IsVisible = false;
        }

        ((ImageButton)GetTemplateChild("btnMainMenu")).Clicked += btnMainMenu_Clicked;
        ((Button)GetTemplateChild("btnAcademicYear")).Clicked += BtnAcademicYear_Clicked;
        ((Button)GetTemplateChild("btnLogin")).Clicked += BtnLogin_Clicked;

        ((ImageButton)GetTemplateChild("btnLogout")).Clicked += Logout_Clicked;

        ((ImageButton)GetTemplateChild("btnInfo")).Clicked += BtnInfo_Clicked;
        ((TapGestureRecognizer)GetTemplateChild("BtnNotificationTapGestureRecognizer")).Tapped += BtnNotification_Clicked;

        // The count label is passed in because SetNotificationUnopened is static and has no access
        // to this page's template.
        SetNotificationUnopened(((Label)GetTemplateChild("lblNotificationCount")));
    }

    /// <summary>
    /// Zero hides the label. Any other value is shown as its text, so 3 shows "3".
    /// </summary>
    public static async void SetNotificationUnopened(Label lblNotificationCount)
    {
        int unopened = await SELDEVEX.SecureStorageHelper.GetNotificationUnopened();
        if (unopened == 0)
        {
            lblNotificationCount.IsVisible = false;
        }
        else
        {
            lblNotificationCount.Text = unopened.ToString();
            lblNotificationCount.IsVisible = true;
        }
    }



    /// <summary>
    /// The constant 0 return only gives OnApplyTemplate a Task to await, so that SetColours reads
    /// the updated setters. Each style's first setter (index 0) is the one that gets overwritten.
    /// </summary>
    public async Task<int> SetTheme()
    {
        ThemePrimaryColourNL.Setters[0].Value = await SELDEVEX.SecureStorageHelper.GetThemePrimaryColourNL();
        ThemeSecondaryColourNL.Setters[0].Value = await SELDEVEX.SecureStorageHelper.GetThemeSecondaryColourNL();
        // The tertiary colour goes into two styles, one of them for image buttons.
        ThemeTertiaryColourNLImageButton.Setters[0].Value = await SELDEVEX.SecureStorageHelper.GetThemeTertiaryColourNL();
        ThemeTertiaryColourNL.Setters[0].Value = await SELDEVEX.SecureStorageHelper.GetThemeTertiaryColourNL();

        // The factory below runs each time the image source is loaded. Each run wraps the same
        // captured byte array in a new MemoryStream.
        byte[] byteLogo = await SELDEVEX.SecureStorageHelper.GetThemeNotificationLiveLogo();
        ((Image)GetTemplateChild("NotificationLiveLogo")).Source = ImageSource.FromStream(
        () =>
        {
            return new MemoryStream(byteLogo);
        });

        // Menu background and menu text colour are stored only in setters here. SetColours later
        // applies them to the bars and labels.
        ThemeMenuBackGround.Setters[0].Value = await SELDEVEX.SecureStorageHelper.GetThemeMenuBackground();
        ThemeMainMenuTextColour.Setters[0].Value = await SELDEVEX.SecureStorageHelper.GetThemeMainMenuTextColour();

        return 0;
    }

    /// <summary>
    /// FromArgb parses each setter's value as a colour string such as "#1A2B3C". The two grids are
    /// made visible only at the end, after they have their colours.
    /// </summary>
    public void SetColours()
    {
        ((Grid)GetTemplateChild("GridTopBar")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeMenuBackGround.Setters[0].Value.ToString());
        ((Label)GetTemplateChild("ThemeNotificationLiveName")).TextColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeMainMenuTextColour.Setters[0].Value.ToString());
        ((Label)GetTemplateChild("WelcomeMessage")).TextColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeMainMenuTextColour.Setters[0].Value.ToString());

        ((Grid)GetTemplateChild("GridMenuBar")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeMenuBackGround.Setters[0].Value.ToString());
        ((Frame)GetTemplateChild("FrameMainMenu")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());
        ((ImageButton)GetTemplateChild("btnMainMenu")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());

        ((Frame)GetTemplateChild("FrameNotification")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());
        ((Frame)GetTemplateChild("FrameAcademicYear")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());
        ((Frame)GetTemplateChild("FrameLogout")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());
        ((ImageButton)GetTemplateChild("btnLogout")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());

        ((Frame)GetTemplateChild("FrameLogin")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());
        ((Frame)GetTemplateChild("FrameInfo")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());
        ((ImageButton)GetTemplateChild("btnInfo")).BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(ThemeSecondaryColourNL.Setters[0].Value.ToString());

        ((Grid)GetTemplateChild("GridTopBar")).IsVisible = true;
        ((Grid)GetTemplateChild("GridMenuBar")).IsVisible = true;
    }

    /// <summary>
    /// Choosing "No" in the dialog leaves all stored values and the current page unchanged.
    /// </summary>
    private async void Logout_Clicked(object sender, EventArgs e)
    {
        if (await DisplayAlert("Log Out", "Are you sure you wish to log out of the App?", "Yes", "No"))
        {
            // Delete the Firebase Token record
            SELDEVEX.Firebase Firebase = new SELDEVEX.Firebase();
            // The token is read and posted before the stored values below are cleared, so the
            // request still runs with the current stored settings.
            Firebase.NewFirebaseToken = await SELDEVEX.SecureStorageHelper.GetFirebaseToken();
            await SELDEVEX.WebAPIRequestHelper.PostRequestAsync("Account", "DeleteFirebaseToken", Firebase, true);
            
            // Some setters are awaited and others are not. Clearing ends by setting the
            // notification count to zero and the logo to null.
            SELDEVEX.SecureStorageHelper.SetPermanentProblem(string.Empty);
            await SELDEVEX.SecureStorageHelper.SetAuthenticatonToken(string.Empty);
            SELDEVEX.SecureStorageHelper.SetUserForenames(string.Empty);
            SELDEVEX.SecureStorageHelper.SetStudentRef(string.Empty);
            SELDEVEX.SecureStorageHelper.SetStudentFullName(string.Empty);
            SELDEVEX.SecureStorageHelper.SetOrganisationName(string.Empty);
            await SELDEVEX.SecureStorageHelper.SetWebAPIURL(string.Empty);
            SELDEVEX.SecureStorageHelper.SetThemeNotificationLiveName(string.Empty);
            SELDEVEX.SecureStorageHelper.SetThemeNotificationLiveLogo(null);
            SELDEVEX.SecureStorageHelper.SetThemeMenuBackground(string.Empty);
            SELDEVEX.SecureStorageHelper.SetThemeMainMenuTextColour(string.Empty);
            SELDEVEX.SecureStorageHelper.SetNotificationUnopened(0);
            // Replacing MainPage with LoginPage drops the current page rather than stacking the
            // new one on top.
            Application.Current.MainPage = new LoginPage();
        }
    }

    /// <summary>
    /// Each problem frame is shown only when its stored message is non-empty. An empty message
    /// leaves the frame as the template defines it rather than hiding it.
    /// </summary>
    public async void SetErrorLabels()
    {
        string PermanentProblem = await SELDEVEX.SecureStorageHelper.GetPermanentProblem();
        if(!string.IsNullOrEmpty(PermanentProblem))
        {
            ((Label)GetTemplateChild("lblPermanentProblem")).Text = PermanentProblem;
            ((Frame)GetTemplateChild("FramePermanentProblem")).IsVisible = true;
        }

        // The connection problem is checked on its own, so both frames can be visible at once.
        string ConnectionProblem = await SELDEVEX.SecureStorageHelper.GetConnectionProblem();
        if (!string.IsNullOrEmpty(ConnectionProblem))
        {
            ((Label)GetTemplateChild("lblConnectionProblem")).Text = ConnectionProblem;
            ((Frame)GetTemplateChild("FrameConnectionProblem")).IsVisible = true;
        }
    }

    private void btnMainMenu_Clicked(object sender, EventArgs e)
    {
        // Like the other handlers, this swaps the whole main page instead of pushing a page.
        Application.Current.MainPage = new MenuPage();
    }
    #region Button Events

    private void BtnAcademicYear_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage = new AcademicYearPage();
    }

    private void BtnLogin_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage = new LoginPage();
    }

    private void BtnNotification_Clicked(object sender, EventArgs e)
    {
        // Notifications open on MainPage, constructed with an empty string.
        Application.Current.MainPage = new MainPage(string.Empty);
    }

    private void BtnInfo_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage = new AboutPage();
    }
    #endregion

    /// <summary>
    /// Template children can be looked up only once the template is applied, which is why the setup
    /// runs here and not in the constructor.
    /// </summary>
    protected override async void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Not awaited: its template lookups and handler wiring may still be pending while SetTheme
        // runs.
        SetMenuBar();
        await SetTheme();
        SetErrorLabels();
        // Runs only after SetTheme has finished, so it reads the freshly stored colours.
        SetColours();
    }


    /// <summary>
    /// Looks up the style by key and takes its first BackgroundColor setter, parsing that value as
    /// a colour string. The style must exist in the dictionary and contain such a setter, otherwise
    /// the lookup or the Value read throws.
    /// </summary>
    public static Microsoft.Maui.Graphics.Color GetBackgroundColourTheme(ResourceDictionary Resource, string ThemeName)
    {
        return Microsoft.Maui.Graphics.Color.FromArgb(((Style)Resource[ThemeName]).Setters.Where(a => a.Property == VisualElement.BackgroundColorProperty).FirstOrDefault().Value.ToString());
    }

    public static Microsoft.Maui.Graphics.Color GetTextColourTheme(ResourceDictionary Resource, string ThemeName)
    {
        // Same lookup as GetBackgroundColourTheme, but it matches setters on
        // Button.TextColorProperty.
        return Microsoft.Maui.Graphics.Color.FromArgb(((Style)Resource[ThemeName]).Setters.Where(a => a.Property == Button.TextColorProperty).FirstOrDefault().Value.ToString());
    }
}
