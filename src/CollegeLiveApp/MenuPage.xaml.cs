/*
 * Shows a menu built by MenuBuilder, filtered by any given search text, and reveals a label when
 * the user isn't logged in. Searching or pulling to refresh swaps the app's main page for a fresh
 * MenuPage.
 */
namespace CollegeLiveApp;

public partial class MenuPage : PageLayout
{
    public string SearchText { get; set; }
    public MenuPage(string SearchText)
	{
        this.SearchText = SearchText;
        this.LoadPage();
        // Set after LoadPage, because InitializeComponent inside it creates SearchMenu.
        SearchMenu.Text = SearchText;
    }

	public MenuPage()
	{
        this.LoadPage();
    }

    public void LoadPage()
    {
        InitializeComponent();
        MenuBuilder menuBuilder = new MenuBuilder(GridMenuPage, LoadingIndicator, FrameNoData, this.SearchText, lblStudentName);
        menuBuilder.CreateMenu();
        SetNotLoggedIn();
        // Blocks until the stored colour is fetched.
        btnSearch.BackgroundColor = Color.FromArgb(Task.Run(async () => await SELDEVEX.SecureStorageHelper.GetThemeTertiaryColourNL()).Result);
        RefreshView.Command = new Command(delegate ()
        {
            // Passes no search text, so a refresh drops any active filter.
            Application.Current.MainPage = new MenuPage();
            RefreshView.IsRefreshing = false;
        }); 



    }


    /// <summary>
    /// Runs without being awaited, so the label updates after the constructor returns.
    /// </summary>
    public async void SetNotLoggedIn()
    {
        bool LoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
        lblNotLoggedIn.IsVisible = !LoggedIn;
    }

    private void btnSearch_Clicked(object sender, EventArgs e)
    {
        Application.Current.MainPage =  new MenuPage(SearchMenu.Text);
    }
}
