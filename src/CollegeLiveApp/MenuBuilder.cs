/*
 * Builds a tile menu inside MAUI grids from page-menu records fetched from a web API. CreateMenu
 * picks the signed-in or anonymous endpoint, deserializes the list, sets the header and student
 * label, then lays tiles into a two-column grid through AddPageToGrid, which also wires each
 * tile's tap to BorderMenu_Clicked. Which controls exist depends on the constructor used, and
 * PageMenuID must be set before CreateMenu to show a submenu with a back tile. Tapping a tile
 * either replaces the main page or opens an external link.
 */
using SELDEVEX.Builders;
using Newtonsoft.Json;

namespace CollegeLiveApp
{
    public class MenuBuilder
    {
        #region Properties
        public Grid GridMenuPage { get; set; }
        public Grid GridMenuBack { get; set; }
        public Frame FrameNoData { get; set; }
        public string SearchText { get; set; }
        public ActivityIndicator LoadingIndicator { get; set; }
        /// <summary>
        /// When set, CreateMenu shows only the descendants of this menu item and SetPageHeader adds
        /// a title and a back tile; null means the top-level menu.
        /// </summary>
        public int? PageMenuID { get; set; }
        #endregion

        public Label lblPageName { get; set; }
        public Label lblStudentName { get; set; }
        /// <summary>
        /// Sets the controls for a submenu view, with a back-tile grid and a page-name label;
        /// FrameNoData and lblStudentName stay null, so SetStudentName does nothing.
        /// </summary>
        public MenuBuilder(Grid GridMenuPage, ActivityIndicator LoadingIndicator, Grid GridMenuBack, Label lblPageName)
        {
            this.GridMenuPage = GridMenuPage;
            this.GridMenuBack = GridMenuBack;
            this.lblPageName = lblPageName;
            this.LoadingIndicator = LoadingIndicator;
        }

        
        /// <summary>
        /// Sets the controls for the top-level or search view; GridMenuBack and lblPageName stay
        /// null, and SetPageHeader writes to both whenever PageMenuID is set, so PageMenuID must
        /// stay null with this form.
        /// </summary>
        public MenuBuilder(Grid GridMenuPage, ActivityIndicator LoadingIndicator, Frame FrameNoData, string SearchText, Label lblStudentName)
        {
            this.GridMenuPage = GridMenuPage;
            this.FrameNoData = FrameNoData;
            this.LoadingIndicator = LoadingIndicator;
            this.SearchText = SearchText;
            this.lblStudentName = lblStudentName;
        }

        /// <summary>
        /// Reads PageMenuID and SearchText when it runs, so set them first; being async void, it
        /// cannot be awaited and returns to the caller at its first await.
        /// </summary>
        public async void CreateMenu()
        {
            String WebAPIMethod = string.Empty;
            if (await SELDEVEX.CodeLibrary.IsLoggedIn())
            {
                WebAPIMethod = "GetPageMenu";
            }
            else
            {
                WebAPIMethod = "GetPageMenuAnonymous";
            }

            List<KeyValuePair<string, string>> parameters = new();
            parameters.Add(new("SearchText", SearchText));
           
            var response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", WebAPIMethod, parameters, true);

            if (response.IsSuccessStatusCode)
            {
                // data fine
                string jsonString = await response.Content.ReadAsStringAsync();
                // Parse the response
                List<PageMenuView> PageMenus = JsonConvert.DeserializeObject<List<PageMenuView>>(jsonString);

                int PageMenuLevel = 1;
                // Called before the submenu filter below, because SetPageHeader needs the current
                // item and its parent, and the filter drops both from the list.
                SetPageHeader(PageMenus);
                SetStudentName();


                // The filter keeps the children and grandchildren of the selected item, so level
                // and level + 1 can be drawn as tiles and sub-tiles.
                if (PageMenuID != null)
                {
                    // this is a submenu
                    PageMenus = PageMenus.Where(a => a.PageMenuParentID == PageMenuID || a.PageMenuGrandParentID == PageMenuID).ToList();

                    if (PageMenus.Count > 0)
                    {
                        // The top tile level comes from the first kept item in the order the API
                        // returned it.
                        PageMenuLevel = PageMenus.FirstOrDefault().PageMenuLevel;
                    }
                }
                else
                {
                    // The no-data frame is shown only for the top-level view; an empty submenu
                    // leaves the grid empty with no message.
                    if (PageMenus.Count == 0)
                    {
                        FrameNoData.IsVisible = true;
                        FrameNoData.Content.IsVisible = true;
                    }
                }

                // i counts grid slots in a two-column grid: slot n sits at column n % 2 and row n
                // / 2.
                decimal i = 0;
                int ColumnCount = 2;
                // If no search text, loop through for any folders.
                if (String.IsNullOrEmpty(SearchText))
                {
                    // Each top-level tile takes a whole row (two slots), followed by its child
                    // tiles at one slot each. Example: a parent at slot 0 fills row 0 and i
                    // becomes 2; three children go to slots 2, 3 and 4 (both columns of row 1,
                    // then column 0 of row 2); i is then 5, odd, so it is padded to 6 and the next
                    // parent starts row 3.
                    foreach (var PageLevel1 in PageMenus.Where(a => a.PageMenuLevel == PageMenuLevel).OrderBy(a => a.PageMenuOrder))
                    {
                        AddPageToGrid(GridMenuPage, PageLevel1, ColumnCount, i).SetColumnSpan(2);
                        i += 2;
                        // check for submenu items
                        foreach (var PageLevel2 in PageMenus.Where(a => a.PageMenuLevel == PageMenuLevel + 1 && a.PageMenuParentID == PageLevel1.PageMenuID).OrderBy(a => a.PageMenuOrder))
                        {
                            // Children with DisplayUnderParent false are skipped and take no slot.
                            if (PageLevel2.DisplayUnderParent)
                            {
                                AddPageToGrid(GridMenuPage, PageLevel2, ColumnCount, i);
                                i++;
                            }
                        }

                        // Pads to an even slot so the next full-width tile starts a new row
                        // instead of sharing one with a lone child.
                        if (i % 2 == 1)
                        {
                            i += 1;
                        }
                    }
                }
                else
                {
                    // With search text, every returned item at any level is listed alphabetically
                    // by name as a full-width tile, with no nesting.
                    foreach (var PageLevel1 in PageMenus.OrderBy(a => a.PageMenuName))
                    {
                        AddPageToGrid(GridMenuPage, PageLevel1, ColumnCount, i).SetColumnSpan(2);
                        i += 2;
                    }
                }
            }

            // Also reached when the status code shows failure, which leaves the grid empty.
            LoadingIndicator.IsVisible = false;

        }

        /// <summary>
        /// Builds one tile and places it at slot MenuCount, returning the Border so that callers
        /// can widen it with SetColumnSpan.
        /// </summary>
        private Border AddPageToGrid(Grid GridMenu, PageMenuView PageMenu, int ColumnCount, decimal MenuCount)
        {
            // Colours are hex strings parsed by Color.FromArgb; PageMenuColour is parsed with no
            // empty check, while corner radii and border width are used as given.
            var MenuBorder = new Border
            {
                HeightRequest = 60,
                BindingContext = PageMenu,
                Padding = 0,
                Background = Color.FromArgb(PageMenu.PageMenuColour),
                StrokeThickness = PageMenu.BorderWidth,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = new CornerRadius(PageMenu.CornerRadiusTopLeft, PageMenu.CornerRadiusTopRight, PageMenu.CornerRadiusBottomLeft, PageMenu.CornerRadiusBottomRight)
                }
            };

            // Without a BorderColour, the stroke brush is left unset.
            if (!String.IsNullOrEmpty(PageMenu.BorderColour))
            {
                MenuBorder.Stroke = Color.FromArgb(PageMenu.BorderColour);
            }


            var TapGestureRecognizer = new TapGestureRecognizer();
            // The tapped Border arrives as sender, and BorderMenu_Clicked reads the menu record
            // from its BindingContext.
            TapGestureRecognizer.Tapped += (s, e) => BorderMenu_Clicked(s, e);
            MenuBorder.GestureRecognizers.Add(TapGestureRecognizer);

            var MenuStackLayout = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
            };

            var lblPageMenu = new Label
            {
                Text = PageMenu.PageMenuName,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BindingContext = PageMenu.DashboardID
            };

            // An empty text colour falls back to black.
            if (String.IsNullOrEmpty(PageMenu.TextColour))
            {
                lblPageMenu.TextColor = Colors.Black;
            }
            else
            {
                lblPageMenu.TextColor = Color.FromArgb(PageMenu.TextColour);
            }

            MenuStackLayout.Children.Add(lblPageMenu);

            // The icon is image bytes; the factory builds a new MemoryStream each time the source
            // is read.
            if (PageMenu.PageMenuIcon is not null)
            {
                var imgIcon = new Image
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BindingContext = PageMenu.DashboardID,
                    Source = ImageSource.FromStream(() => new MemoryStream(PageMenu.PageMenuIcon))
                };

                MenuStackLayout.Children.Add(imgIcon);
            }

            MenuBorder.Content = MenuStackLayout;

            // A row is added only when a tile lands in column 0; CreateMenu's padding keeps every
            // full-width tile on an even slot, so its row is added first.
            if (MenuCount % ColumnCount == 0)
            {
                GridMenu.RowDefinitions.Add(new RowDefinition { Height = 50 });
            }

            // The cast truncates the decimal quotient: slot 3 gives column 1 and row 1 (3 / 2 =
            // 1.5, cast to 1).
            GridMenu.Add(MenuBorder, (int)(MenuCount % ColumnCount), (int)(MenuCount / ColumnCount));

            return MenuBorder;

        }

        /// <summary>
        /// Chooses the target from the tile's record: a positive PageMenuID with no URL opens a
        /// CustomPage for that dashboard and item, one with a URL opens the link outside the app,
        /// and ID 0 (the Back to Main Menu tile from SetPageHeader) returns to MenuPage.
        /// </summary>
        private async void BorderMenu_Clicked(object sender, EventArgs e)
        {
            Border SelectedBorder = (Border)sender;
            // A tile with no DashboardID, such as a link tile, gives 0.
            int DashboardID = ((PageMenuView)SelectedBorder.BindingContext).DashboardID ?? 0;
            string MenuURL = ((PageMenuView)SelectedBorder.BindingContext).PageMenuURL;
            int PageMenuID = ((PageMenuView)SelectedBorder.BindingContext).PageMenuID;

            if (PageMenuID > 0)
            {
                if (String.IsNullOrEmpty(MenuURL))
                {

                    // Assigning MainPage swaps the whole page rather than pushing it onto a
                    // navigation stack.
                    Application.Current.MainPage = new CustomPage(DashboardID, PageMenuID);
                }
                else
                {
                    // Lower-cases the scheme and host, leaving the path and query as they are, before
                    // launching.
                    MenuURL = new Uri(MenuURL).AbsoluteUri;
                    await Launcher.OpenAsync(MenuURL);
                }
            }
            else
            {
                Application.Current.MainPage = new MenuPage();

            }


        }

        /// <summary>
        /// Acts only for a submenu: it finds the current item in the unfiltered list, titles the
        /// page with its name plus the stored student name, and adds one full-width back tile at
        /// slot 0 of GridMenuBack.
        /// </summary>
        private void SetPageHeader(List<PageMenuView> PageMenus)
        {
            string StudentFullName = string.Empty;

            if (PageMenuID != null)
            {
                // The fetched list must contain the selected item, because the next line reads its
                // name from the result.
                var CurrentPage = PageMenus.Where(a => a.PageMenuID == PageMenuID).FirstOrDefault();

                lblPageName.Text = CurrentPage.PageMenuName;

                StudentFullName = string.Empty;
                // Reads the stored name on a thread-pool task and blocks until it finishes, which
                // keeps this method synchronous.
                Task.Run(async () =>
                        {
                            return StudentFullName = await SELDEVEX.SecureStorageHelper.GetStudentFullName();
                        }).Wait();

                if (!string.IsNullOrEmpty(StudentFullName))
                {
                    lblPageName.Text += " for " + StudentFullName;
                }

                PageMenuView BackPage = new();

                // A top-level item gets a grey back tile with ID 0, which BorderMenu_Clicked
                // treats as a return to MenuPage; its corners match the current tile.
                if (CurrentPage.PageMenuLevel == 1)
                {
                    BackPage.PageMenuName = "Back to Main Menu";
                    BackPage.PageMenuID = 0;
                    BackPage.DashboardID = 0;
                    BackPage.PageMenuColour = "#808080";
                    BackPage.CornerRadiusBottomLeft = CurrentPage.CornerRadiusBottomLeft;
                    BackPage.CornerRadiusTopLeft = CurrentPage.CornerRadiusTopLeft;
                    BackPage.CornerRadiusBottomRight = CurrentPage.CornerRadiusBottomRight;
                    BackPage.CornerRadiusTopRight = CurrentPage.CornerRadiusTopRight;
                }
                else
                {
                    // Deeper items point back to their parent. Clone is a shallow copy, so
                    // renaming it leaves the parent record in the list unchanged, while the copied
                    // ID still opens the parent's page on tap.
                    BackPage = (PageMenuView)PageMenus.Where(a => a.PageMenuID == CurrentPage.PageMenuParentID).FirstOrDefault().Clone();
                    BackPage.PageMenuName = "Back to " + BackPage.PageMenuName + " Menu";
                }

                AddPageToGrid(GridMenuBack, BackPage, 2, 0).SetColumnSpan(2);


            }
        }

        /// <summary>
        /// Acts only for the view built with lblStudentName; with no stored name, the label's
        /// visibility is left as it was.
        /// </summary>
        public void SetStudentName()
        {
            if (lblStudentName is not null)
                {
                    string StudentFullName = string.Empty;

                    Task.Run(async () =>
                        {
                            return StudentFullName = await SELDEVEX.SecureStorageHelper.GetStudentFullName();
                        }).Wait();

                    if (!string.IsNullOrEmpty(StudentFullName))
                    {
                        lblStudentName.IsVisible = true;
                        lblStudentName.Text = "Student: " + StudentFullName;
                    }
                }
        }
    }
}
