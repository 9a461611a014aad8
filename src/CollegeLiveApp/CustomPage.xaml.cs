/*
 * Builds a dashboard page by asking a PageBuilder web API for the sections of DashboardID and
 * turning each one into controls inside CustomPageStackLayout. GenerateCustomControls fetches the
 * section list and awaits LoadDashboardSection for each section in turn. That method picks a
 * builder by section type: an HTML or plain-text web view, a filterable grid of cards, an action
 * submission form, or editable records. The result goes in at the section's child index. Sections
 * hidden on load get a Show button, and Show and Search clicks empty the slot and rebuild only
 * that section. Logged-out users call the Anonymous variant of most endpoints.
 */
using System.Collections.Generic;
using SELDEVEX;
using System.Net.Http;
using System.Text;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using static CollegeLiveApp.MainPage;
using static System.Net.WebRequestMethods;
using Microsoft.Maui.Storage;
using System.Linq;
namespace CollegeLiveApp;

public partial class CustomPage : PageLayout
{
    /// <summary>
    /// Backing field for the ID property near the end of the class, whose setter raises
    /// PropertyChanged.
    /// </summary>
    private string _ID;
    /// <summary>
    /// Dashboard whose sections GenerateCustomControls requests; it is sent as the DashboardID URL
    /// parameter.
    /// </summary>
    public int DashboardID { get; set; }

    /// <summary>
    /// One command shared by every link label in the grids. A tap passes the cell's value to
    /// Launcher.OpenAsync, which asks the system to open that address outside the app.
    /// </summary>
    private ICommand _navigationCommand = new Command<string>(async (url) =>
    {
        // Awaited inside the command's lambda, so the tap handler itself returns at once while the
        // system opens the address.
        await Launcher.OpenAsync(url);
    });

    public CustomPage(int DashboardID, int PageMenuID)
    {
        // Must be set before GenerateCustomControls runs below, because that method reads it to
        // build its request.
        this.DashboardID = DashboardID;
        // Creates the XAML controls that the rest of the constructor uses, such as
        // CustomPageStackLayout and RefreshView.
        InitializeComponent();
      
        // MenuBuilder receives the menu grid, loading indicator, back grid and page-name label
        // from the XAML and builds the menu for PageMenuID. It needs InitializeComponent to have
        // run so that those controls exist.
        new MenuBuilder(GridMenuPage, LoadingIndicator, GridMenuBack, lblPageName)
        {
            PageMenuID = PageMenuID
        }.CreateMenu();

        // Not awaited, because GenerateCustomControls is async void. The constructor returns as
        // soon as the first request starts, so the page appears first and fills in as each section
        // arrives.
        GenerateCustomControls();

        // Pull-to-refresh rebuilds the whole page. A new CustomPage with the same dashboard and
        // menu IDs replaces the application's main page, which repeats every request instead of
        // reloading sections in place.
        RefreshView.Command = new Command(() =>
        {
            // The new page's constructor runs its own GenerateCustomControls, so the section list
            // is fetched again from the start.
            Application.Current.MainPage = new CustomPage(DashboardID, PageMenuID);
            // Stops the spinner on this page's RefreshView after the replacement page has been
            // set.
            RefreshView.IsRefreshing = false;
        });

    }

    /// <summary>
    /// async void, so callers cannot await it or observe its failures. If the section list request
    /// fails, nothing is added and the page keeps only its XAML content.
    /// </summary>
    public async void GenerateCustomControls()
    {

        List<KeyValuePair<string, string>> URLParameters = new List<KeyValuePair<string, string>>();
        // The dashboard ID is the only parameter the section list request takes.
        URLParameters.Add(new KeyValuePair<string, string>("DashboardID", DashboardID.ToString()));
        // The login state picks the endpoint: "GetDashboardSections" when logged in,
        // "GetDashboardSectionsAnonymous" otherwise. The same suffix pattern recurs for most
        // requests on this page.
        var IsLoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
        var Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetDashboardSections" + (IsLoggedIn ? string.Empty : "Anonymous"), URLParameters, true);

        if (Response.IsSuccessStatusCode)
        {
            // The body is a JSON array of sections, handled in the order the server lists them.
            var ResData = await Response.Content.ReadAsStringAsync();
            var ControlList = JsonConvert.DeserializeObject<List<DashboardSectionView>>(ResData);

            // Counts the sections handled so far and so gives each one its child index.
            int DashboardCount = 0;

            foreach (var DashboardSection in ControlList)
            {
                // Section 0 gets child index 2, section 1 gets index 3, and so on. The sections
                // therefore sit after the first two children of CustomPageStackLayout, in server
                // order.
                DashboardSection.DashboardSectionOrder = DashboardCount + 2;

                // Awaited one at a time. Every branch of LoadDashboardSection leaves exactly one
                // child at its index, so when section k starts, indices 2 to k+1 are filled and
                // k+2 is a valid insert position. Loading in parallel could insert past the end of
                // the children or out of order.
                await LoadDashboardSection(DashboardSection);

                DashboardCount++;

            }

        }
    }

    /// <summary>
    /// Builds one section into the child slot at DashboardSectionOrder. Within a slot, content is
    /// always inserted at that index, so the loading indicator moves down one place and is removed
    /// at the end. Type 4 is a grid, 5 is HTML text, 10 is text with HTML removed, 11 is an action
    /// form and 12 is an editable record section; any other type holds its slot empty.
    /// </summary>
    public async Task LoadDashboardSection(DashboardSectionView DashboardSection)
    {
        // The section ID is the only parameter for the label and grid requests. Action and
        // editable sections clear this list and send their own key instead.
        List<KeyValuePair<string, string>> URLParameters = new List<KeyValuePair<string, string>>();
        URLParameters.Add(new KeyValuePair<string, string>("DashboardSectionID", DashboardSection.DashboardSectionID.ToString()));
        // A new HttpResponseMessage has status 200. Branches that make no request therefore keep a
        // success status and skip the error label at the end.
        HttpResponseMessage Response = new HttpResponseMessage();

        // Placeholder shown at the section's slot while its content loads. Content inserted at the
        // same index pushes it one place down, and it is removed once the section is done.
        var LoadingActivity = new ActivityIndicator();
        LoadingActivity.IsRunning = true;
        // The insert needs DashboardSectionOrder to be no greater than the child count. Sequential
        // loading guarantees this on the first load, and on reloads the slot has already been
        // emptied by RemoveAt.
        CustomPageStackLayout.Children.Insert(DashboardSection.DashboardSectionOrder, LoadingActivity);



        // Type 5: the server returns HTML as a JSON string, which is shown in a web view.
        if (DashboardSection.DashboardSectionTypeID == 5) //Label
        {
            var IsLoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
            // Same login-based suffix as the section list; this endpoint serves both type 5 and
            // type 10 sections.
            Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetDashboardSectionLabel" + (IsLoggedIn ? string.Empty : "Anonymous"), URLParameters, true);
            if (Response.IsSuccessStatusCode)
            {
                var ResData = await Response.Content.ReadAsStringAsync();
                // The body is a JSON-encoded string, so it is deserialised to get the raw HTML
                // back.
                var SectionContent = JsonConvert.DeserializeObject<string>(ResData);


                StringBuilder sbHTML = new StringBuilder();
                // The viewport tag pins the page scale to the device width and stops zooming. The
                // zero margin and padding on the body keep the HTML flush with the frame.
                sbHTML.Append("<header><meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'></header>");
                sbHTML.Append("<body style='margin:0; padding:0'>");
                // The server's HTML goes in unchanged between the opening and closing body tags.
                sbHTML.Append(SectionContent);
                sbHTML.Append("</body>");

                // HtmlWebViewSource renders the assembled string as the page's HTML rather than
                // loading an address.
                var webView = new CustomWebView
                {
                    Source = new HtmlWebViewSource()
                    {
                        Html = sbHTML.ToString()
                    }
                };
                webView.Loaded += WebView_Loaded;
                // Only the top has padding, 5 units, which gives a small gap above the section.
                var SectionFrame = new Frame
                {
                    Padding = new Thickness(0, 5, 0, 0),
                    HasShadow = false,
                    Content = webView
                };
                // Inserted at the slot, ahead of the loading indicator, which is removed at the
                // end of this method.
                PageAdder(DashboardSection, SectionFrame);
            }
        }
        else if (DashboardSection.DashboardSectionTypeID == 4) //Grid
        {


            // Grids not marked ShowOnPageLoad skip their data request and show a Show button
            // instead. Response stays the default success, so no error appears.
            if (!DashboardSection.ShowOnPageLoad)
            {

                ShowOnPageLoadButton(DashboardSection);

            }
            else
            {

                // Sends the search text typed into this grid's entry, so a Search click asks the
                // server for filtered rows. GenerateGrid also applies the same text locally to the
                // rows returned.
                URLParameters.Add(new KeyValuePair<string, string>("GridFilterText", DashboardSection.GridFilterText));

                var IsLoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
                 // Uses the login suffix like the other grid requests; the response carries both
                 // the column definitions and the rows.
                 Response = await WebAPIRequestHelper.GetRequestAsync("PageBuilder","GetDashboardSectionGrid" + (IsLoggedIn ? string.Empty : "Anonymous"), URLParameters, true);
                if (Response.IsSuccessStatusCode)
                {
                    var ResData = await Response.Content.ReadAsStringAsync();
                    // PageBuilderGrid holds GridColumns and the row list DashboardSectionGridView
                    // that GenerateGrid filters and draws.
                    var PageBuilderGrid = JsonConvert.DeserializeObject<PageBuilderGrid>(ResData);

                    // GenerateGrid swaps out whatever sits at the slot, which is the loading
                    // indicator, for the grid itself. The later removal of LoadingActivity then
                    // finds nothing left to remove.
                    GenerateGrid(PageBuilderGrid, DashboardSection);
                }

            }
        }
        else if (DashboardSection.DashboardSectionTypeID == 10) //Label without HTML
        {
            // Type 10 uses the same label endpoint as type 5, but shows the text with its HTML
            // removed.
            var IsLoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
            Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetDashboardSectionLabel" + (IsLoggedIn ? string.Empty : "Anonymous"), URLParameters, true);

            if (Response.IsSuccessStatusCode)
            {
                var ResData = await Response.Content.ReadAsStringAsync();
                var SectionContent = JsonConvert.DeserializeObject<string>(ResData);

                // The text stripped of tags by CodeLibrary.RemoveHTML becomes the web view's
                // source directly, instead of being wrapped in an HTML page as type 5 does.
                var webView = new CustomWebView
                {
                    Source = CodeLibrary.RemoveHTML(SectionContent)
                };
                webView.Loaded += WebView_Loaded;

                // The height comes from the stack layout's height at the moment this line runs,
                // less 80. For a 700-unit stack, the web view asks for 620.
                webView.HeightRequest = CustomPageStackLayout.Height - 80;

                // The frame's minimum height matches the web view's request so the frame does not
                // collapse below it.
                var SectionFrame = new Frame
                {
                    Padding = new Thickness(0, 5, 0, 0),
                    HasShadow = false,
                    MinimumHeightRequest = CustomPageStackLayout.Height - 80,
                    Content = webView
                };
                PageAdder(DashboardSection, SectionFrame);
            }
        }
        else if (DashboardSection.DashboardSectionTypeID == 11) //Action
        {

            // Without an ActionTypeID nothing is requested. Response then stays a default message,
            // which counts as a success, so no error label is shown and an empty stack holds the
            // slot.
            if (DashboardSection.ActionTypeID != null)
            {
                // Action templates are keyed by action type, not by section, so the section ID
                // parameter is dropped.
                URLParameters.Clear();
                URLParameters.Add(new KeyValuePair<string, string>("ActionTypeID", DashboardSection.ActionTypeID.ToString()));
                var IsLoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
                // This response holds the action template, and LoadActionSection reads its body.
                // It is fetched even when the section will only show a Show button.
                Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetActionTemplate" + (IsLoggedIn ? string.Empty : "Anonymous"), URLParameters, true);
                if (Response.IsSuccessStatusCode)
                {

                    if (!DashboardSection.ShowOnPageLoad)
                    {

                        // Shown only after a successful template request; a failed request leads
                        // to the error label instead.
                        ShowOnPageLoadButton(DashboardSection);

                    }
                    else
                    {

                        // LoadActionSection adds the finished form with PageAdder, which inserts
                        // it ahead of the loading indicator.
                        await LoadActionSection(Response, DashboardSection);
                    }

                }
            }
            else
            {
                // Holds the slot with an empty stack so that later sections keep their indices.
                PageAdder(DashboardSection);
            }


        }
        else if (DashboardSection.DashboardSectionTypeID == 12) //EditableField
        {
            // Editable sections are requested by TemplateID alone.
            URLParameters.Clear();
            URLParameters.Add(new KeyValuePair<string, string>("TemplateID", DashboardSection.TemplateID.ToString()));
            // Unlike the other section types, this request uses the same endpoint whether or not
            // the user is logged in.
            Response = await WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetDashboardSectionEditableSection", URLParameters, true);
            if (Response.IsSuccessStatusCode)
            {

                if (!DashboardSection.ShowOnPageLoad)
                {

                    ShowOnPageLoadButton(DashboardSection);

                }
                else
                {

                    // The response body carries the editable-section model that
                    // LoadEditableSectionSection parses.
                    await LoadEditableSectionSection(Response, DashboardSection);

                }

            }

        }
        else
        {
            // Unknown types still take one child, so the index pattern in GenerateCustomControls
            // holds.
            PageAdder(DashboardSection);
        }

        // A failed request in any branch above ends up here, and the error label takes the slot in
        // place of content.
        if (Response.IsSuccessStatusCode == false)
        {
            GenerateErrorMessage(Response, DashboardSection);
        }

        // Removes the placeholder, or does nothing if GenerateGrid has already replaced it. The
        // parent layout is then asked to measure again so the new content gets its size.
        CustomPageStackLayout.Children.Remove(LoadingActivity);
        (CustomPageStackLayout.Parent as Microsoft.Maui.IView).InvalidateMeasure();
    }



    /// <summary>
    /// Wraps any number of controls in one new StackLayout and inserts it at the section's index,
    /// so each section occupies exactly one child. With no controls, the empty stack still holds
    /// the slot.
    /// </summary>
    public void PageAdder(DashboardSectionView DashboardSection, params View[] Controls)
    {
        var SectionStackLayout = new StackLayout();
        foreach (View item in Controls)
        {
            SectionStackLayout.Children.Add(item);
        }

        // Insert rather than Add: this places the section ahead of its own loading indicator and
        // keeps server order while other children come after it.
        CustomPageStackLayout.Children.Insert(DashboardSection.DashboardSectionOrder, SectionStackLayout);
    }

    /// <summary>
    /// Handles the Show button made by ShowOnPageLoadButton, which grid, action and editable
    /// sections all use, not only grids.
    /// </summary>
    private async void ButtonShowGrid_Clicked(object sender, EventArgs e)
    {
        Button ButtonShowGrid = (Button)sender;

        // The button's parent is the frame built in ShowOnPageLoadButton. Both are hidden and
        // given zero height so the button vanishes at once while the section reloads.
        var DashboardSectionFrame = ButtonShowGrid.Parent as Microsoft.Maui.Controls.Frame;
        DashboardSectionFrame.IsVisible = false;
        DashboardSectionFrame.HeightRequest = 0;
        ButtonShowGrid.IsVisible = false;
        ButtonShowGrid.HeightRequest = 0;

        // The button carries its section as BindingContext, which tells the handler which slot to
        // rebuild.
        var DashboardSection = (DashboardSectionView)ButtonShowGrid.BindingContext;
        // Set before reloading so that LoadDashboardSection builds the content this time instead
        // of another Show button. The flag stays set on the section, so a later Search reload also
        // shows content.
        DashboardSection.ShowOnPageLoad = true;

        // Removes the stack PageAdder put at the slot, which holds the button's frame. The reload
        // can then insert into the freed index without shifting the sections after it.
        CustomPageStackLayout.Children.RemoveAt(DashboardSection.DashboardSectionOrder);
        await LoadDashboardSection(DashboardSection);


    }

    /// <summary>
    /// Builds the placeholder for a section the server marks as not shown on load. It is one button
    /// inside a bordered frame, placed by PageAdder.
    /// </summary>
    private void ShowOnPageLoadButton(DashboardSectionView DashboardSection)
    {
        var ButtonShowGrid = new Microsoft.Maui.Controls.Button();
        // The label is "Show " plus the section name; a section named "Timetable" gives "Show
        // Timetable".
        ButtonShowGrid.Text = "Show " + DashboardSection.DashboardSectionName;
        ButtonShowGrid.Margin = 0;
        ButtonShowGrid.Clicked += ButtonShowGrid_Clicked;
        // ButtonShowGrid_Clicked reads the section back from here.
        ButtonShowGrid.BindingContext = DashboardSection;
        // Background and text colours come from the "ThemeTertiaryColourNL" theme resource through
        // helpers imported from MainPage. The Search, Submit, Save, Add and Delete buttons use the
        // same key.
        ButtonShowGrid.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
        ButtonShowGrid.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");

        Microsoft.Maui.Controls.Frame SectionFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = 0,
            Margin = 5,
            CornerRadius = 5,
            BorderColor = Colors.Black,
            Content = ButtonShowGrid
        };

     
        PageAdder(DashboardSection, SectionFrame);

    }

    /// <summary>
    /// Puts a label with the response's reason phrase at the section's slot, taking the place the
    /// content would have had.
    /// </summary>
    public void GenerateErrorMessage(HttpResponseMessage Response, DashboardSectionView DashboardSection)
    {
        var lblError = new Label();

        // A 500 response with its standard phrase gives "Error Loading: Internal Server Error".
        lblError.Text = "Error Loading: " + Response.ReasonPhrase;
        var SectionFrame = new Frame
        {
            Margin = 5,
            CornerRadius = 5,
            BorderColor = Colors.Black,
            Content = lblError
        };
        CustomPageStackLayout.Children.Insert(DashboardSection.DashboardSectionOrder, lblError);
    }

    /// <summary>
    /// Builds the grid section in this order: an optional student banner, the section title, filter
    /// pickers and a search box when the grid has filters, an optional description, then one card
    /// per row with each visible column as a label and value line. The finished stack replaces
    /// whatever sits at the section's slot.
    /// </summary>
    public void GenerateGrid(PageBuilderGrid PageBuilderGrid, DashboardSectionView DashboardSection)
    {
        var StudentFullName = string.Empty;

        // Task.Run with Wait reads the stored student name synchronously, blocking until the value
        // arrives, because this method is not async.
        Task.Run(async () => StudentFullName = await SELDEVEX.SecureStorageHelper.GetStudentFullName()).Wait();

        var StackLayout = new StackLayout();

        // The banner is considered only when the server reports several students in the filter or
        // a stored student name exists. It is shown only for sections with a student reference
        // filter.
        if(PageBuilderGrid.HasMultipleStudentsInFilter || !string.IsNullOrEmpty(StudentFullName))
        {
            if (DashboardSection.ContainStudentRefFilter)
            {
                var AcademicYearCode = string.Empty;

                // Read the same blocking way. An empty stored code falls back to the current
                // academic year from CodeLibrary, and the code is quoted in the message as the
                // name of a button.
                Task.Run(async () => AcademicYearCode = await SELDEVEX.SecureStorageHelper.GetAcademicYearCode()).Wait();

                if(string.IsNullOrEmpty(AcademicYearCode))
                {
                    AcademicYearCode = SELDEVEX.CodeLibrary.GetCurrentAcademicYearCode();
                }

                var lblMorethanOne = new Label();
               
                
                if(PageBuilderGrid.HasMultipleStudentsInFilter)
                {
                    lblMorethanOne.Text = "Your user has more than one student. Please click the '" + AcademicYearCode + "' button below to select a specific student.";
                }
              

                // Checked after the multiple-students case, so when a stored student name exists,
                // its message replaces the other one.
                if (!string.IsNullOrEmpty(StudentFullName))
                {
                    lblMorethanOne.Text = "You are viewing student '" + StudentFullName + "'. Please click the '" + AcademicYearCode + "' button below to change the student.";
                }
               
                if (!string.IsNullOrEmpty(lblMorethanOne.Text))
                {
                    var frameViewContainer = new Frame
                    {
                        Margin = new Thickness(0, 5, 0, 0),
                        CornerRadius = 5,
                        BorderColor = Colors.Black,
                        Content = lblMorethanOne
                    };

                    StackLayout.Children.Add(frameViewContainer);
                }
            }
        }



        // The section title sits above the filters and the cards.
        Label lblHeader = new Label
        {
            Text = DashboardSection.DashboardSectionName
        };

        StackLayout.Children.Add(lblHeader);


        //Start Generating the Filters
        if (DashboardSection.GridHasFilter)
        {

            // When the section was built before, as after a Search click, its filters still hold
            // the pickers' earlier selections. They are copied here and the list is rebuilt so the
            // selections survive the reload.
            var HasExistingModelFilters = false;
            var ExistingModelFilters = new List<GridFilter>();

            // A null list means there is no earlier picker state, so fresh filters are created for
            // every filter column.
            if (DashboardSection.GridFilters == null)
            {
                DashboardSection.GridFilters = new List<GridFilter>();
            }
            else
            {
                // ToList takes a copy before the section's list is replaced with an empty one.
                ExistingModelFilters = DashboardSection.GridFilters.ToList();
                DashboardSection.GridFilters = new List<GridFilter>();
                HasExistingModelFilters = true;
            }


            // Only columns flagged ShowElevatedFilter get a picker: one framed picker per column,
            // in GridColumns order.
            foreach (var Column in PageBuilderGrid.GridColumns.Where(a => a.ShowElevatedFilter))
            {
                var frameViewContainer = new Frame
                {
                    Margin = new Thickness(5, 5, 0, 0),
                    Padding = 1,
                    CornerRadius = 5,
                    BorderColor = Colors.Black,
                    BackgroundColor = Colors.White,
                    HasShadow = false
                };

                // The title, such as "Year Search...", shows while no item is selected.
                var Picker = new Picker
                {
                    Style = (Style)Resources["PickerResponsiveColour"],
                    Title = Column.ColumnName + " Search..."
                };

                // Holds the picker's items. Each item is a group of rows that share one display
                // text.
                List<IGrouping<string, DashboardSectionGridView>> SelectedItemFilters = new List<IGrouping<string, DashboardSectionGridView>>();

                if (!HasExistingModelFilters)
                {
                    // First build: a blank filter per column, bound to its picker so that the
                    // picker's choice is stored on the section.
                    var ModelFilter = new GridFilter
                    {
                        ColumnID = Column.ColumnID
                    };
                    DashboardSection.GridFilters.Add(ModelFilter);
                    Picker.BindingContext = ModelFilter;
                }
                else
                {
                    // Matches the old filter by column ID. The new object keeps the chosen index
                    // and group, so the picker reopens on the same value.
                    var FilteredModel = ExistingModelFilters.Where(a => a.ColumnID == Column.ColumnID).FirstOrDefault();

                    var NewModelFilter = new GridFilter
                    {
                        ColumnID = FilteredModel.ColumnID,
                        SelectedIndex = FilteredModel.SelectedIndex,
                        FilterGrouping = FilteredModel.FilterGrouping
                    };

                    // Index 0 is the "Clear Filter" entry, so a filter cleared last time is reset
                    // to -1. That leaves the picker with no selection, showing its title.
                    if(NewModelFilter.SelectedIndex == 0)
                    {
                        NewModelFilter.SelectedIndex = -1;
                    }

                    DashboardSection.GridFilters.Add(NewModelFilter);
                    Picker.BindingContext = NewModelFilter;

                }


                // Both picker bindings are two-way by default, so a user's choice writes the group
                // and index back to the GridFilter. The loop near the end then filters rows using
                // GridFilter.Filter and SelectedIndex.
                Picker.SetBinding(Picker.SelectedItemProperty, "FilterGrouping");
                Picker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex");


                // A one-row group keyed "Clear Filter" becomes item 0. It has the same group type
                // as the value groups, so both fit one list.
                List<DashboardSectionGridView> ClearFilter = new List<DashboardSectionGridView>();
                ClearFilter.Add(new DashboardSectionGridView { String1 = "Clear Filter" });
                SelectedItemFilters.AddRange(ClearFilter.GroupBy(a => a.String1).ToList());



                // Items are built from every row the server returned, before the local search text
                // and the other filters narrow them. Every value therefore stays selectable.
                if (String.IsNullOrEmpty(Column.Format))
                {
                    // Rows are sorted by the column's raw value, rows where that value is null are
                    // dropped, and the rest are grouped by the value's text. ColumnID is used as
                    // the property name for reflection. For values "B", "A", "B" and null, the
                    // items become "Clear Filter", "A", "B".
                    SelectedItemFilters.AddRange(PageBuilderGrid.DashboardSectionGridView.OrderBy(a => a.GetType().GetProperty(Column.ColumnID).GetValue(a)).Where(a => a.GetType().GetProperty(Column.ColumnID).GetValue(a) != null).GroupBy(a => a.GetType().GetProperty(Column.ColumnID).GetValue(a).ToString()).ToList());
                }
                else
                {
                    // Same as above, but grouped by the formatted text. Values that format alike
                    // share one item, and items follow the order of the raw values rather than the
                    // order of the formatted text.
                    SelectedItemFilters.AddRange(PageBuilderGrid.DashboardSectionGridView.OrderBy(a => a.GetType().GetProperty(Column.ColumnID).GetValue(a)).Where(a => a.GetType().GetProperty(Column.ColumnID).GetValue(a) != null).GroupBy(a => string.Format(Column.Format, a.GetType().GetProperty(Column.ColumnID).GetValue(a))).ToList());
                }


                Picker.ItemsSource = SelectedItemFilters;
                // Each group's Key is its display text, so the picker lists the texts.
                Picker.ItemDisplayBinding = new Binding("Key");


                frameViewContainer.Content = Picker;
                StackLayout.Children.Add(frameViewContainer);
            }

            var FrameViewFilterContainer = new Frame
            {
                Padding = 0,
                CornerRadius = 5,
                HasShadow = false
            };

            // Search row: the entry takes 0.7 of the width and the button 0.3, as star units, 5
            // units apart.
            var GridFilterLayout = new Microsoft.Maui.Controls.Grid { ColumnSpacing = 5, RowSpacing = 0, BackgroundColor = Colors.White, Padding = 5 };
            GridFilterLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            GridFilterLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            FrameViewFilterContainer.Content = GridFilterLayout;

            var FrameSearchEntry = new Frame
            {
                Padding = 0,
                CornerRadius = 5,
                BorderColor = Colors.Black,
                Style = (Style)Resources["FrameEntryResponsiveColour"],
                HasShadow = false
            };

            var SearchEntry = new Entry
            {
                Placeholder = " Search All Data... ",
                BindingContext = DashboardSection
            };
            // The entry's text is bound to the section's GridFilterText, two-way by default for
            // Entry. The typed text is therefore already on the section when Search reloads it and
            // is sent to the server then.
            SearchEntry.SetBinding(Entry.TextProperty, "GridFilterText");

            FrameSearchEntry.Content = SearchEntry;



            var FrameSearchButton = new Frame
            {
                Padding = 0,
                CornerRadius = 5,
                BorderColor = Colors.Black,
                HasShadow = false
            };
            var SearchButton = new Button
            {
                Text = "Search",
                TextColor = Colors.White,
                BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL"),
                BindingContext = DashboardSection
            };

            // ButtonSearch_Clicked finds the section through the button's BindingContext.
            SearchButton.Clicked += ButtonSearch_Clicked;

            FrameSearchButton.Content = SearchButton;


            GridFilterLayout.Add(FrameSearchEntry, 0, 0);
            GridFilterLayout.Add(FrameSearchButton, 1, 0);

            StackLayout.Children.Add(FrameViewFilterContainer);
            //End Generating the Filters


            if (!string.IsNullOrEmpty(DashboardSection.GridFilterText))
            {
                var GridFilterText = DashboardSection.GridFilterText.ToLower();

                PageBuilderGrid.DashboardSectionGridView = PageBuilderGrid.DashboardSectionGridView.Where(a => (a.GetType().GetProperty("String1").GetValue(a) != null && a.GetType().GetProperty("String1").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String2").GetValue(a) != null && a.GetType().GetProperty("String2").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String3").GetValue(a) != null && a.GetType().GetProperty("String3").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String4").GetValue(a) != null && a.GetType().GetProperty("String4").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String5").GetValue(a) != null && a.GetType().GetProperty("String5").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String6").GetValue(a) != null && a.GetType().GetProperty("String6").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String7").GetValue(a) != null && a.GetType().GetProperty("String7").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String8").GetValue(a) != null && a.GetType().GetProperty("String8").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String9").GetValue(a) != null && a.GetType().GetProperty("String9").GetValue(a).ToString().ToLower().Contains(GridFilterText)) ||
                                                                                                (a.GetType().GetProperty("String10").GetValue(a) != null && a.GetType().GetProperty("String10").GetValue(a).ToString().ToLower().Contains(GridFilterText))).ToList();

            }

            // Only filters with a real choice apply: SelectedIndex -1 means none and 0 means
            // "Clear Filter". Each filter narrows the rows further, so several filters combine as
            // AND.
            foreach (var GridFilter in DashboardSection.GridFilters.Where(a => a.SelectedIndex > 0))
            {
                var GridColumn = PageBuilderGrid.GridColumns.Where(a => a.ColumnID == GridFilter.ColumnID).FirstOrDefault();

                // The comparison uses the same text the picker items were grouped by: the raw
                // value's text, or the value passed through the column's Format.
                if (String.IsNullOrEmpty(GridColumn.Format))
                {
                    PageBuilderGrid.DashboardSectionGridView = PageBuilderGrid.DashboardSectionGridView.Where(a => a.GetType().GetProperty(GridFilter.ColumnID).GetValue(a)?.ToString() == GridFilter.Filter).ToList();
                }
                else
                {
                    PageBuilderGrid.DashboardSectionGridView = PageBuilderGrid.DashboardSectionGridView.Where(a => (string.Format(GridColumn.Format, a.GetType().GetProperty(GridFilter.ColumnID).GetValue(a)) == GridFilter.Filter)).ToList();
                }
            }


           
        }

        // The description appears as HTML in a 12-point label below the filters.
        if (!string.IsNullOrEmpty(DashboardSection.DashboardSectionDescription))
        {

            var lblDescription = new Label();
            lblDescription.TextType = TextType.Html;
            lblDescription.Margin = new Thickness(0, 5, 0, 0);
            lblDescription.Text = DashboardSection.DashboardSectionDescription;
            lblDescription.FontSize = 12;

            if (lblDescription.Text.StartsWith("<"))
            {
                lblDescription.TextType = TextType.Html;
            }

            StackLayout.Children.Add(lblDescription);
        }

        // Checked after all filtering, so a search that matches nothing also shows this message.
        if (PageBuilderGrid.DashboardSectionGridView.Count == 0)
        {
            var lblNoData = new Label();
            lblNoData.TextColor = Colors.Black;
            lblNoData.BackgroundColor = Colors.White;
            lblNoData.Text = "The Section Contains no Data";
            var FrameNoData = new Frame
            {
                Margin = 0,
                CornerRadius = 5,
                BorderColor = Colors.Black,
                Content = lblNoData,
                HasShadow = false

            };

            StackLayout.Children.Add(FrameNoData);

        }

        // Only the first GridPagerRowsPerPage rows that survive filtering become cards. With 25
        // matching rows and a value of 10, ten cards are drawn.
        foreach (var Row in PageBuilderGrid.DashboardSectionGridView.Take(DashboardSection.GridPagerRowsPerPage.Value))
        {
            // The column spacing of 10 also enters the width calculation below through
            // grid.ColumnSpacing.
            var Grid = new Microsoft.Maui.Controls.Grid { ColumnSpacing = 10, RowSpacing = 0 };
            var FrameGrid = new Frame
            {
                Margin = new Thickness(0, 5, 0, 0),
                CornerRadius = 5,
                BorderColor = Colors.Black,
                BackgroundColor = Colors.White,
                HasShadow = false
            };

            // Absolute widths in a 1:2 split of the usable screen width. The static
            // LabelWidthRequest overload ignores the grid's column definitions, which is why it
            // can be called before any are added.
            var LabelColumnWidth = LabelWidthRequest(Grid, FrameGrid, 1, 3);
            var ValueColumnWidth = LabelWidthRequest(Grid, FrameGrid, 2, 3);

            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = LabelColumnWidth });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = ValueColumnWidth });

            // Each visible column takes one grid row inside the card, so RowNumber counts columns,
            // not data rows.
            var RowNumber = 0;

            // Columns with width 0 are left out of the cards, even though their filter pickers do
            // not depend on width.
            foreach (var Column in PageBuilderGrid.GridColumns.Where(a => a.Width != 0))
            {

                var ColumnLabel = new Label();
                ColumnLabel.Text = Column.ColumnName;
                ColumnLabel.TextColor = Colors.Black;
                Grid.Add(ColumnLabel, 0, RowNumber);

                // Columns whose ID starts with "Boolean" show a check box instead of text.
                if (Column.ColumnID.StartsWith("Boolean"))
                {
                    var BooleanCheckBox = new CheckBox { HorizontalOptions = LayoutOptions.Start };

                    // A null value leaves the box unchecked and enabled. Only a real value is
                    // shown as checked or not and made read-only.
                    if (Row.GetType().GetProperty(Column.ColumnID).GetValue(Row) != null)
                    {

                        BooleanCheckBox.IsChecked = (bool)Row.GetType().GetProperty(Column.ColumnID).GetValue(Row);
                        BooleanCheckBox.IsEnabled = false;
                    }

                    // An unreadable colour, or a missing colour column, makes GetGridRowColour
                    // throw. The empty catch keeps the default colour.
                    try
                    {
                        BooleanCheckBox.BackgroundColor = GetGridRowColour(Row, Column.BackgroundColour, Column.BackgroundColourColumnID);
                    }
                    catch
                    {

                    }
                    Grid.Add(BooleanCheckBox, 1, RowNumber);
                }
                else
                {
                    // Read by reflection, using the column ID as the property name on the row.
                    var ColumnValue = Row.GetType().GetProperty(Column.ColumnID).GetValue(Row);

                    var ColumnContent = new Label();
                    ColumnContent.TextColor = Colors.Black;

                    if (ColumnValue != null)
                    {
                        if (String.IsNullOrEmpty(Column.Format))
                        {
                            ColumnContent.Text = ColumnValue.ToString();
                        }
                        else
                        {
                            // The column's Format is a composite format string applied to the
                            // value as its only argument.
                            ColumnContent.Text = String.Format(Column.Format, ColumnValue);
                        }


                        // The link test uses the raw value, not the formatted text, and is
                        // case-insensitive through ToLower. A value beginning "HTTP" in any case
                        // becomes a blue, underlined, tappable label whose tap passes the raw
                        // value to the navigation command.
                        if (ColumnValue.ToString().ToLower().StartsWith("http"))
                        {
                            ColumnContent.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = _navigationCommand,
                                CommandParameter = ColumnValue
                            });
                           
                            ColumnContent.TextColor = Colors.Blue;
                            ColumnContent.TextDecorations = TextDecorations.Underline;
                        }
                        else if (ColumnValue.ToString().StartsWith("<"))
                        {
                             ColumnContent.TextType = TextType.Html;

                        }
                    }

                    // A mapped colour column on the row takes precedence over the column's fixed
                    // colour, as GetGridRowColour works it out.
                    if (!String.IsNullOrEmpty(Column.BackgroundColour))
                    {
                        try
                        {
                            ColumnContent.BackgroundColor = GetGridRowColour(Row, Column.BackgroundColour, Column.BackgroundColourColumnID);
                        }
                        catch
                        {

                        }
                    }

                    if (!String.IsNullOrEmpty(Column.TextColour))
                    {
                        try
                        {
                            ColumnContent.TextColor = GetGridRowColour(Row, Column.TextColour, Column.TextColourColumnID);
                        }
                        catch
                        {

                        }
                    }

                    // Bold is a nullable flag, so null counts as not bold.
                    if (Column.Bold == true)
                    {
                        ColumnContent.FontAttributes = FontAttributes.Bold;
                    }

                   
                    Grid.Add(ColumnContent, 1, RowNumber);

                }                

                // Auto height lets each line grow to fit wrapped text.
                Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                RowNumber++;
            }

            FrameGrid.Content = Grid;

            // Each row card is appended after the title, filters, description and any earlier
            // cards.
            StackLayout.Children.Add(FrameGrid);

        }

        // Whatever sits at the slot is replaced. During a load this is the loading indicator that
        // LoadDashboardSection just inserted, so the grid takes its place directly.
        CustomPageStackLayout.Children.RemoveAt(DashboardSection.DashboardSectionOrder);
        CustomPageStackLayout.Children.Insert(DashboardSection.DashboardSectionOrder, StackLayout);

        
    }

    /// <summary>
    /// Splits the usable screen width by the column's share of all existing column width values.
    /// With columns of 1* and 2*, column 1 gets 2/3.
    /// </summary>
    private double LabelWidthRequest(Microsoft.Maui.Controls.Grid grid, Frame frame, int ColumnNumber)
    {
        var ThisWidth = grid.ColumnDefinitions[ColumnNumber].Width.Value;
        var TotalAmount = grid.ColumnDefinitions.Select(definition => definition.Width).Sum(width => width.Value);
        // The usable width is the screen width in pixels divided by density, giving
        // device-independent units. From that come off the grid's column spacing, the frame's left
        // and right padding, and a further 30 units.
        return    ((DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) - grid.ColumnSpacing - frame.Padding.Right - frame.Padding.Left - 30) * ThisWidth / TotalAmount;
    }

    /// <summary>
    /// Same usable-width sum as above, but the share is given directly as parts. For a 360-unit
    /// screen, spacing 10 and frame padding totalling 40, the usable width is 280, so 1 of 3 parts
    /// gives about 93.3 and 2 of 3 about 186.7.
    /// </summary>
    public static double LabelWidthRequest(Microsoft.Maui.Controls.Grid grid, Frame frame, double labelColumnWidthPart, double allColumnsWidthParts)
    {
        return ((DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) - grid.ColumnSpacing - frame.Padding.Right - frame.Padding.Left - 30) * labelColumnWidthPart / allColumnsWidthParts;
    }

    /// <summary>
    /// Search reloads only this grid. The grid's stack at the slot is removed, then
    /// LoadDashboardSection fetches again with the section's GridFilterText, and GenerateGrid
    /// reapplies the saved GridFilters.
    /// </summary>
    private async void ButtonSearch_Clicked(object sender, EventArgs e)
    {
        var DashboardSection = (DashboardSectionView)((Button)sender).BindingContext;
        // Makes sure the reload builds the grid rather than a Show button.
        DashboardSection.ShowOnPageLoad = true;

        CustomPageStackLayout.Children.RemoveAt(DashboardSection.DashboardSectionOrder);
        await LoadDashboardSection(DashboardSection);
    }

    /// <summary>
    /// Picks a colour in this order: the hex text held in the row property named by
    /// MappedColumnColour, if given; else the fixed ColumnColour; else white. A mapped property
    /// holding "#FF0000" colours only that row red. It throws when the text is not a colour or the
    /// property is missing or null, and every caller catches this.
    /// </summary>
    private Color GetGridRowColour(DashboardSectionGridView row, string ColumnColour, string MappedColumnColour)
    {
        if (!string.IsNullOrEmpty(MappedColumnColour))
        {
            return Color.FromArgb(row.GetType().GetProperty(MappedColumnColour).GetValue(row).ToString());
        }
        else
        {
            if (string.IsNullOrEmpty(ColumnColour))
            {
                return Colors.White;
            }
            else
            {
                return Color.FromArgb(ColumnColour);
            }

        }
    }

    /// <summary>
    /// Builds an action section from the template fields, the option lists for drop-downs and the
    /// user's existing actions of this type. It then shows either a blank form for a new action or
    /// a notice that the limit is reached. A heading with the count and one card per existing
    /// action follow.
    /// </summary>
    private async Task LoadActionSection(HttpResponseMessage Response, DashboardSectionView DashboardSection)
    {
        var ResData = await Response.Content.ReadAsStringAsync();
        // The template rows decide which fields appear and how. The body comes from the response
        // LoadDashboardSection already fetched.
        var CacheTemplateView = JsonConvert.DeserializeObject<List<CacheTemplateView>>(ResData);

        List<KeyValuePair<string, string>> URLParameters = new List<KeyValuePair<string, string>>();
        URLParameters.Add(new KeyValuePair<string, string>("ActionTypeID", DashboardSection.ActionTypeID.ToString()));
        var IsLoggedIn = await SELDEVEX.CodeLibrary.IsLoggedIn();
        // The response variable is reused for each later request; the template body has already
        // been read.
        Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetTemplateListValue" + (IsLoggedIn ? string.Empty : "Anonymous"), URLParameters, true);

        List<TemplateListValueView> TemplateListValues = new List<TemplateListValueView>();

        if(Response.IsSuccessStatusCode) //This can fail if the action does not have a list attached
        {
            ResData = await Response.Content.ReadAsStringAsync();
            TemplateListValues = JsonConvert.DeserializeObject<List<TemplateListValueView>>(ResData);
        }
 

        var OverallStackLayout = new StackLayout();

        List<vActionView> ExistingActions = new List<vActionView>();

        // Logged-in users get their actions from the server. Logged-out users get those saved on
        // the device by ActionSave_Clicked.
        if (await SELDEVEX.CodeLibrary.IsLoggedIn())
        {
            Response = await WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetActionList", URLParameters, true);
            if (Response.IsSuccessStatusCode)
            {
                ResData = await Response.Content.ReadAsStringAsync();
                ExistingActions = JsonConvert.DeserializeObject<List<vActionView>>(ResData);
            }
        }
        else
        {
            ExistingActions = await SELDEVEX.SecureStorageHelper.GetAnonymousActionList();
            // The device list holds actions of every type, so it is narrowed to this section's
            // type.
            ExistingActions = ExistingActions.Where(a => a.ActionTypeID == DashboardSection.ActionTypeID).ToList();
        }


        // The limit applies only when ActionNumber is set. Without ActionDays, every existing
        // action counts; otherwise only those created within the last ActionDays days. With
        // ActionNumber 2, ActionDays 7, and actions made 1 and 10 days ago, the count is 1, so
        // another can be added.
        var ActionCanBeAdded = true;

        if (DashboardSection.ActionNumber != null)
        { 
            var ActionCount = 0;

            if (DashboardSection.ActionDays != null)
            {
                ActionCount = ExistingActions.Where(a => (DateTime.Now.Subtract((DateTime)a.CreatedDate)) <= new TimeSpan((int)DashboardSection.ActionDays, 0, 0, 0)).Count();
            }
            else
            {
                ActionCount = ExistingActions.Count();
            }

            // Reaching the maximum blocks the form, but not the list of existing actions.
            if(ActionCount >= DashboardSection.ActionNumber)
            {
                ActionCanBeAdded = false;
            }
        }



        if (ActionCanBeAdded)
        {
            Label lblTitleCreateActionType = new Label
            {
                Text = "Add New " + DashboardSection.ActionTypeName,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Resources["LabelResponsiveColour"]
            };
            OverallStackLayout.Children.Add(lblTitleCreateActionType);

            // The new form is a one-item list holding an empty action with ActionID 0, which
            // LoadAction treats as new.
            LoadAction(DashboardSection, OverallStackLayout, CacheTemplateView, TemplateListValues, new List<vActionView> { new vActionView() });

        }
        else
        {
            // The notice states the limit, for example "You cannot add another Request - The
            // maximum is 2 Per 7 Day(s)". The "Per ..." part is dropped when ActionDays is null.
            Label lblTooManyRecords = new Label
            {
                Text = "You cannot add another " + DashboardSection.ActionTypeName + " - The maximum is " + DashboardSection.ActionNumber + (DashboardSection.ActionDays == null ? string.Empty : (" Per " + DashboardSection.ActionDays + " Day(s)")),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Resources["LabelResponsiveColour"]
            };
            OverallStackLayout.Children.Add(lblTooManyRecords);
        }

        // The count covers every existing action found, including ones older than the ActionDays
        // window.
        var lblTitleExisting = new Label
        {
            Text = "Existing " + DashboardSection.ActionTypeName + " - " + ExistingActions.Count().ToString(),
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            Style = (Style)Resources["LabelResponsiveColour"]
        };
        OverallStackLayout.Children.Add(lblTitleExisting);



        // Existing actions go through the same builder. LoadAction turns their drop-downs into
        // text areas and gives them no Submit button.
        LoadAction(DashboardSection, OverallStackLayout, CacheTemplateView, TemplateListValues, ExistingActions);


        // One PageAdder call puts the whole section into the slot.
        PageAdder(DashboardSection, OverallStackLayout);
    }

    /// <summary>
    /// Builds one card per action into OverallStackLayout, newest first. A card shows the creation
    /// date and stage for saved actions, tab headings and guide text, and one input per editable
    /// template field, bound to the action property named by SQLColumnName. New actions, with
    /// ActionID 0, get a gold border and a Submit button.
    /// </summary>
    public void LoadAction(DashboardSectionView DashboardSection, StackLayout OverallStackLayout, List<CacheTemplateView> CacheTemplateView, List<TemplateListValueView> TemplateListValues, List<vActionView> Actions)
    {
         foreach (var Action in Actions.OrderByDescending(a => a.CreatedDate))
        {
            var IsNew = (Action.ActionID == 0);

            var frameViewContainer = new Frame
            {
                Margin = 5,
                CornerRadius = 5,
                BorderColor = IsNew ? Colors.Gold : Colors.Black,
                BackgroundColor = Colors.White,
                HasShadow = false
            };

            // The stage colour is hex text. An invalid value throws, and the card keeps its white
            // background.
            try
            {
                if(!string.IsNullOrEmpty(Action.ActionStageColour))
                {
                    frameViewContainer.BackgroundColor = Color.FromArgb(Action.ActionStageColour);
                }
            }
            catch
            {

            }

           
            var StackLayout = new StackLayout();
       

            // Copies the section's action type onto each action so that a save sends the type with
            // it. The cast relies on ActionTypeID being set, which the calling branch in
            // LoadDashboardSection checks before it calls LoadActionSection.
            Action.ActionTypeID = (int)DashboardSection.ActionTypeID;
            Action.ActionTypeName = DashboardSection.ActionTypeName;


            if (!IsNew)
            {
                var lbl = new Label();
                // Shown as day/month/year with 24-hour time, followed by " - " and the stage name
                // when there is one.
                lbl.Text = "Created on " + Action.CreatedDate.Value.ToString("dd/MM/yyyy HH:mm");

                if(!string.IsNullOrEmpty(Action.ActionStageName))
                {
                    lbl.Text = lbl.Text + " - " + Action.ActionStageName;
                }

    

                StackLayout.Children.Add(lbl);
            }

            // Counts the tab headings the user may view. Headings are printed only when more than
            // one is visible, while guide text is printed either way.
            var TemplateCount = CacheTemplateView.Where(a => (a.ItemCode == "ActionTypeDetailTabA" || a.ItemCode == "ActionTypeDetailTabB" || a.ItemCode == "ActionTypeDetailTabC") && a.TemplateCanViewAction() == true).Count();

            // Only template items whose ItemCode has at most 22 characters are used, in ItemCode
            // order. Fields therefore appear in code order rather than server order.
            foreach (var item in CacheTemplateView.Where(a => a.ItemCode.Length <= 22).OrderBy(a => a.ItemCode))
            {
                // The three tab codes are headings with optional guide text, never inputs.
                if (item.ItemCode == "ActionTypeDetailTabA" || item.ItemCode == "ActionTypeDetailTabB" || item.ItemCode == "ActionTypeDetailTabC")
                {
                    if (item.TemplateCanViewAction())
                    {
                        if (TemplateCount > 1)
                        {
                            var lbl = new Label();
                            lbl.Text = item.TemplateLabel();
                            lbl.TextType = TextType.Html;
                            lbl.FontSize = 16;
                            lbl.FontAttributes = FontAttributes.Bold;
                            lbl.Style = (Style)Resources["LabelResponsiveColour"];
                            StackLayout.Children.Add(lbl);
                        }

                        var GuideText = item.TemplateGuideText();

                        if (!string.IsNullOrEmpty(GuideText))
                        {
                         
                            var lbl = new Label();
                            lbl.Text = GuideText;
                            lbl.TextType = TextType.Html;
                            StackLayout.Children.Add(lbl);
                        }
                    }

                }
                else
                {
                    // Other items become inputs only when the user may edit them. Items the user
                    // can only view are skipped entirely here.
                    if (item.TemplateCanEditAction())
                    {
                        var lblQuestion = new Label();
                        lblQuestion.Text = item.TemplateLabel();
                        lblQuestion.TextType = TextType.Html;
                        lblQuestion.FontAttributes = FontAttributes.Bold;
                        lblQuestion.TextColor = Colors.Black;
                        StackLayout.Children.Add(lblQuestion);


                        var GuideText = item.TemplateGuideText();

                        if (!string.IsNullOrEmpty(GuideText))
                        {
                            var lbl = new Label();
                            lbl.Text = GuideText;
                            lbl.TextType = TextType.Html;
                            StackLayout.Children.Add(lbl);
                        }


                        var ControlType = item.TemplateControlType();

                        // Saved actions hold the chosen option as text, so their drop-downs are
                        // shown as text areas holding that stored text.
                        if (IsNew == false)
                        {
                            if (ControlType == SELDEVEX.PageBuilderEnum.PageControlType.DropDownListSingleSelect || ControlType == SELDEVEX.PageBuilderEnum.PageControlType.DropDownListMultiSelect)
                            {
                                ControlType = SELDEVEX.PageBuilderEnum.PageControlType.TextArea;
                            }
                        }


                        // Light grey frame around each input, with 10 units of space below.
                        var SaveFrame = new Frame
                        {
                            Padding = 2,
                            Margin = new Thickness(0, 0, 0, 10),
                            CornerRadius = 0,
                            BorderColor = Colors.LightGray,
                            HasShadow = false
                        };

                        switch (ControlType)
                        {
                            // These three control types add no input; only the question label and
                            // guide text appear for them.
                            case SELDEVEX.PageBuilderEnum.PageControlType.PreviousAction:
                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.CompletionBar:
                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.Number:
                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.TextArea:
                            case SELDEVEX.PageBuilderEnum.PageControlType.RichTextArea:


                                // Editor.Text binds two-way by default, so typing writes straight
                                // into the action's property, which ActionSave_Clicked posts.
                                var ControlTextArea = new Editor();
                                ControlTextArea.SetBinding(Editor.TextProperty, new Binding
                                {
                                    Source = Action,
                                    Path = item.SQLColumnName()
                                    
                                });



                                // TemplateHeight sets the editor's requested height for this
                                // field.
                                ControlTextArea.HeightRequest = item.TemplateHeight();

                                ControlTextArea.Style = (Style)Resources["EditorResponsiveColour"];

                                // Setting Text on a new action's editor also goes through the
                                // binding, so the default text lands in the action too.
                                if (IsNew)
                                {
                                    if (!String.IsNullOrEmpty(item.TemplateDefaultText()))
                                    {
                                        ControlTextArea.Text = item.TemplateDefaultText();
                                    }

                                }

                                SaveFrame.Content = ControlTextArea;
                                StackLayout.Children.Add(SaveFrame);

                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.DropDownListSingleSelect:
                                var DropDown = new Picker();
                                // Only list values belonging to this field's template list are
                                // offered, in server order.
                                DropDown.ItemsSource = TemplateListValues.Where(a => a.TemplateListID == item.TemplateListID()).ToList();
                                DropDown.ItemDisplayBinding = new Binding("TemplateListValue");
                                // A two-way binding through TemplateListValueToStringConverter,
                                // which is given the offered items as its parameter, links the
                                // picked item to the action property.
                                DropDown.SetBinding(Picker.SelectedItemProperty, new Binding
                                {
                                    Source = Action,
                                    Path = item.SQLColumnName(),                                  
                                    Mode = BindingMode.TwoWay,
                                    Converter = new TemplateListValueToStringConverter(),
                                    ConverterParameter = DropDown.ItemsSource

                                });


                                DropDown.Title = "Select An Option...";

                                
                                DropDown.Style = (Style)Resources["PickerResponsiveColour"];

                                if (IsNew)
                                {
                                    if (!String.IsNullOrEmpty(item.TemplateDefaultText()))
                                    {
                                        // Preselects the item whose text equals the default text.
                                        // Nothing is chosen when no item matches.
                                        DropDown.SelectedItem = TemplateListValues.Where(a => a.TemplateListID == item.TemplateListID() && a.TemplateListValue == item.TemplateDefaultText()).FirstOrDefault();
                                    }

                                }

                                SaveFrame.Content = DropDown;
                                StackLayout.Children.Add(SaveFrame);

                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.DropDownListMultiSelect:
                                // Multi-select lists use a CollectionView for the choices and a
                                // hidden Editor bound to the field. The editor holds the picks as
                                // one pipe-separated string.
                                var ColectionView = new CollectionView();
                                ColectionView.SelectionMode = SelectionMode.Multiple;
                                // Unlike the single-select picker, the choices are sorted
                                // alphabetically.
                                ColectionView.ItemsSource = TemplateListValues.Where(a => a.TemplateListID == item.TemplateListID()).OrderBy(a => a.TemplateListValue).ToList();


                                var SaveEditor = new Editor();
                                SaveEditor.SetBinding(Editor.TextProperty, new Binding
                                {
                                    Source = Action,
                                    Path = item.SQLColumnName()

                                });

                                SaveEditor.IsVisible = false;
                                
                                // Read now, before the view loads, so that
                                // CollectionViewMultiSelect_Loaded can preselect the stored picks.
                                var FieldValue = Action.GetType().GetProperty(item.SQLColumnName()).GetValue(Action);



                                // Preselection happens in the Loaded handler. The lambda captures
                                // this field's value, hidden editor and template item.
                                ColectionView.Loaded += (sender, e) => CollectionViewMultiSelect_Loaded(sender, e, FieldValue, TemplateListValues, SaveEditor, IsNew, item);
                                // Each choice is drawn as a padded one-cell grid holding a label
                                // bound to TemplateListValue.
                                ColectionView.ItemTemplate = new DataTemplate(() =>
                                {
                                    var grid = new Grid { Padding = 10 };
                                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                                    var Text = new Label();
                                    Text.SetBinding(Label.TextProperty, "TemplateListValue");
                                    grid.Add(Text);
                                    return grid;
                                });

                                SaveFrame.Content = ColectionView;
                                StackLayout.Children.Add(SaveFrame);

                                // The hidden editor is added to the card so that its binding is
                                // live, even though it is never shown.
                                StackLayout.Children.Add(SaveEditor);

                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.DateField:
                                var DatePicker = new DatePicker();
                                DatePicker.Style = (Style)Resources["EditorResponsiveColour"];

                                DatePicker.SetBinding(DatePicker.DateProperty, new Binding
                                {
                                    Source = Action,
                                    Path = item.SQLColumnName(),
                                    Mode = BindingMode.TwoWay,
                                    Converter = new DateTimeToStringConverter()

                                });

                                // A new action takes a parseable default date. Otherwise the field
                                // is set directly to today's date as "yyyy-MM-dd", while the
                                // picker keeps its own default date.
                                if (IsNew)
                                {
                                    if (CodeLibrary.IsDate(item.TemplateDefaultText()))
                                    {
                                        DatePicker.Date = DateTime.Parse(item.TemplateDefaultText());
                                    }
                                    else
                                    {
                                        Action.GetType().GetProperty(item.SQLColumnName()).SetValue(Action, DateTime.Now.ToString("yyyy-MM-dd"));
                                    }
                                }

                                SaveFrame.Content = DatePicker;
                                StackLayout.Children.Add(SaveFrame);

                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.TimeField:
                                var TimePicker = new TimePicker();
                                TimePicker.Style = (Style)Resources["EditorResponsiveColour"];

                                TimePicker.SetBinding(TimePicker.TimeProperty, new Binding
                                {
                                    Source = Action,
                                    Path = item.SQLColumnName(),
                                    Mode = BindingMode.TwoWay,
                                    Converter = new TimeSpanToStringConverter()
                                });

                                // A new action takes a parseable default time, or 12:00 otherwise.
                                // Setting Time goes through the two-way binding into the field.
                                if (IsNew)
                                {
                                    if (SELDEVEX.CodeLibrary.IsTime(item.TemplateDefaultText()))
                                    {
                                        TimePicker.Time = TimeSpan.Parse(item.TemplateDefaultText());
                                    }
                                    else
                                    {
                                        TimePicker.Time = new TimeSpan(12, 0, 0);
                                    }
                                }

                                SaveFrame.Content = TimePicker;
                                StackLayout.Children.Add(SaveFrame);

                                break;

                            case SELDEVEX.PageBuilderEnum.PageControlType.CheckBox:
                                // Check boxes are not bound. ClassId carries the property name,
                                // and Checkbox_CheckedChanged writes "true" or "false" into that
                                // property by reflection.
                                var ControlCheckBox = new CheckBox
                                {
                                    BindingContext = Action,
                                    ClassId = item.SQLColumnName(),
                                    HorizontalOptions = LayoutOptions.Start
                                };

                                // Attached before the initial value is set, so setting IsChecked
                                // here also runs the handler whenever it changes the box.
                                ControlCheckBox.CheckedChanged += Checkbox_CheckedChanged;

                                if (IsNew)
                                {
                                    if(CodeLibrary.IsBoolean(item.TemplateDefaultText()))
                                    { 
                                        ControlCheckBox.IsChecked = bool.Parse(item.TemplateDefaultText());
                                        // New actions store the default as lower-case text, such
                                        // as "true". The else branch stores "false" when there is
                                        // no valid boolean default.
                                        Action.GetType().GetProperty(item.SQLColumnName()).SetValue(Action, ControlCheckBox.IsChecked.ToString().ToLower());


                                    }
                                    else
                                    {
                                        Action.GetType().GetProperty(item.SQLColumnName()).SetValue(Action, "false");
                                    }

                                }
                                else
                                {
                                    // Saved values are parsed only when they read as a boolean;
                                    // anything else leaves the box unchecked.
                                    var CheckBoxValue = Action.GetType().GetProperty(item.SQLColumnName()).GetValue(Action);

                                    if(CheckBoxValue != null)
                                    {
                                        if (CodeLibrary.IsBoolean(CheckBoxValue.ToString()))
                                        {
                                            ControlCheckBox.IsChecked = bool.Parse(CheckBoxValue.ToString());
                                        }
                                    }

                                   
                                }



                                StackLayout.Children.Add(ControlCheckBox);


                                break;
                        }
                    }
                }
            }

            // Only the new-action card gets a Submit button, which carries the action as
            // BindingContext for ActionSave_Clicked.
            if (IsNew)
            {
                var SaveFrame = new Frame
                {
                    Padding = 0,
                    CornerRadius = 5,
                    BorderColor = Colors.Black
                };

                var ButtonSave = new Button();
                ButtonSave.Text = "Submit";
                ButtonSave.BindingContext = Action;
                ButtonSave.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
                ButtonSave.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");


                SaveFrame.Content = ButtonSave;
                StackLayout.Children.Add(SaveFrame);

                // The label starts with zero height and is given room when it carries warning text
                // after a save attempt.
                Label lblWarningMessage = new Label();
                lblWarningMessage.TextColor = Colors.Red;
                lblWarningMessage.HeightRequest = 0;


                // The lambda passes this card's own warning label so that messages appear under
                // the right button.
                ButtonSave.Clicked += (sender, e) => ActionSave_Clicked(sender, e, lblWarningMessage);

                StackLayout.Children.Add(lblWarningMessage);

            }

            frameViewContainer.Content = StackLayout;

            OverallStackLayout.Children.Add(frameViewContainer);
        }
    }

    /// <summary>
    /// Submits a new action in two server steps, CheckActionRequiredFields and then SaveAction. The
    /// button shows progress and the outcome in its text.
    /// </summary>
    private async void ActionSave_Clicked(object sender, EventArgs e, Label LabelWarningMessage)
    {

        Button SaveButton = (Button)sender;
        // Disabled at once so that another tap cannot start a second request while this one runs.
        SaveButton.IsEnabled = false;
        SaveButton.Text = "Saving...";
        vActionView vActionView = (vActionView)SaveButton.BindingContext;
        var IsLoggedIn = await CodeLibrary.IsLoggedIn();

        // The whole action, with every value the inputs wrote into it, is posted for the
        // required-fields check.
        HttpResponseMessage Response = await SELDEVEX.WebAPIRequestHelper.PostRequestAsync("PageBuilder", "CheckActionRequiredFields" + (IsLoggedIn ? string.Empty : "Anonymous"), vActionView, true);

        if (Response.IsSuccessStatusCode)
        {
            var ResponseString = await Response.Content.ReadAsStringAsync();
            var TemplateRequiredCheck = JsonConvert.DeserializeObject<TemplateRequiredCheck>(ResponseString);

            // Strict means required fields are missing. The save is refused, the message is shown
            // in a label 60 units high with a red button, and the user can try again.
            if (TemplateRequiredCheck.TemplateRequired == SELDEVEX.PageBuilderEnum.TemplateRequired.Strict)
            {
                SaveButton.Text = "Submitted Unsuccessfully";
                LabelWarningMessage.Text = TemplateRequiredCheck.Message + Environment.NewLine + "Please fill in the required fields and click again to submit.";
                LabelWarningMessage.HeightRequest = 60;
                SaveButton.BackgroundColor = Colors.Red;
                SaveButton.IsEnabled = true;
                return;

            }
            else if (TemplateRequiredCheck.TemplateRequired == SELDEVEX.PageBuilderEnum.TemplateRequired.Warning)
            {
                // Warning lets the user save anyway on a second click. The first click shows the
                // message plus RetrySentence and stops. On the next click the label already
                // contains RetrySentence, so the code goes on to SaveAction.
                SaveButton.Text = "Submitted Unsuccessfully";
                // Read before the text is overwritten, because it tells whether the retry sentence
                // was already shown.
                var LabelText = LabelWarningMessage.Text;
                var RetrySentence = "If you still wish to save then press the button again.";
                LabelWarningMessage.Text = TemplateRequiredCheck.Message + Environment.NewLine + RetrySentence;
                LabelWarningMessage.HeightRequest = 60;
                SaveButton.BackgroundColor = Colors.Orange;

                if (string.IsNullOrEmpty(LabelText) || !LabelText.Contains(RetrySentence))
                {
                    SaveButton.IsEnabled = true;
                    return;
                }


            }
        }
        else
        {
            // A failed check request stops before any save.
            SaveButton.Text = "Submitted Unsuccessfully";
            SaveButton.IsEnabled = true;
            return;
        }

        // Reached when the check passed, or on the second click after a warning. The login state
        // is read again to pick the endpoint.
        Response = await SELDEVEX.WebAPIRequestHelper.PostRequestAsync("PageBuilder", "SaveAction" + (await CodeLibrary.IsLoggedIn() ? string.Empty : "Anonymous"), vActionView, true);

        if (Response.IsSuccessStatusCode)
        {
            // After success the button stays disabled, so this card cannot submit the same action
            // again.
            SaveButton.Text = "Submitted Successfully";
            LabelWarningMessage.Text = string.Empty;
            SaveButton.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
            SaveButton.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");
            // The chain runs button, then SaveFrame, then card stack, then card frame. The gold
            // border that marked a new action turns black.
            var Frame = (Microsoft.Maui.Controls.Frame)SaveButton.Parent.Parent.Parent;

            Frame.BorderColor = Colors.Black;

            // Logged-out users have no server list, so the saved action is kept in secure storage
            // with the current time as CreatedDate and ActionID 1. The non-zero ID makes
            // LoadAction show it as an existing action, and the date counts toward the ActionDays
            // limit.
            if (!IsLoggedIn)
            {
                List<vActionView> ExistingList = await SELDEVEX.SecureStorageHelper.GetAnonymousActionList();

                vActionView.CreatedDate = DateTime.Now;
                vActionView.ActionID = 1;
                ExistingList.Add(vActionView);

                SELDEVEX.SecureStorageHelper.SetAnonymousActionList(ExistingList);
            }

        }
        else
        {
            SaveButton.Text = "Submitted Unsuccessfully";
            SaveButton.IsEnabled = true;
        }

    }

    /// <summary>
    /// Shared by action and editable-section check boxes. It writes "true" or "false" into the
    /// property named in the box's ClassId, on the model in its BindingContext, which must derive
    /// from baseView.
    /// </summary>
    private void Checkbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        var Checkbox = (CheckBox)sender;

        var ReflectionModel = (baseView)Checkbox.BindingContext;


        ReflectionModel.GetType().GetProperty(Checkbox.ClassId).SetValue(ReflectionModel, Checkbox.IsChecked.ToString().ToLower());
    }

    /// <summary>
    /// Builds an editable-record section from the model in the response. It stops with a notice
    /// unless the user maps to exactly one student. Otherwise it shows the name, the description
    /// and one card per record, plus an Add button and a no-data notice when several records are
    /// allowed.
    /// </summary>
    private async Task LoadEditableSectionSection(HttpResponseMessage Response, DashboardSectionView DashboardSection)
    {
        var ResData = await Response.Content.ReadAsStringAsync();
        var EditableSectionViewModel = JsonConvert.DeserializeObject<EditableSectionViewModel>(ResData);

        // The model keeps its section, and saves and deletes post the whole model.
        EditableSectionViewModel.DashboardSectionView = DashboardSection;

        var SectionStackLayout = new StackLayout();

        // Both zero students and more than one block editing; the message tells the two cases
        // apart.
        if (EditableSectionViewModel.StudentCount != 1)
        {
            var AcademicYearCode = string.Empty;

            // A blocking read as in GenerateGrid, with the same fallback to the current academic
            // year.
            Task.Run(async () => AcademicYearCode = await SELDEVEX.SecureStorageHelper.GetAcademicYearCode()).Wait();

            if (string.IsNullOrEmpty(AcademicYearCode))
            {
                AcademicYearCode = SELDEVEX.CodeLibrary.GetCurrentAcademicYearCode();
            }

            var lblMorethanOne = new Label();
            lblMorethanOne.TextColor = Colors.Black;
            lblMorethanOne.BackgroundColor = Colors.White;

            if(EditableSectionViewModel.StudentCount > 1)
            {
                lblMorethanOne.Text = "Your user has more than one student. Please click the '" + AcademicYearCode + "' button below to select a specific student.";
            }
            else
            {
                lblMorethanOne.Text = "Your user is not associated with a student in the academic year.";
            }
  

            var FrameMorethanOne = new Frame
            {
                Margin = 0,
                CornerRadius = 5,
                BorderColor = Colors.Black,
                Content = lblMorethanOne,
                HasShadow = false

            };

            SectionStackLayout.Children.Add(FrameMorethanOne);

            // The notice takes the slot, and the method returns before any option lists are
            // fetched.
            PageAdder(DashboardSection, SectionStackLayout);

            return;
        }

        List<KeyValuePair<string, string>> URLParameters = new List<KeyValuePair<string, string>>();

        URLParameters.Add(new KeyValuePair<string, string>("TemplateID", DashboardSection.TemplateID.ToString()));

        // Option lists for the section's drop-downs are fetched by TemplateID.
        Response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("PageBuilder", "GetTemplateListValueEditableSection", URLParameters, true);

        List<TemplateListValueView> TemplateListValues = new List<TemplateListValueView>();

        if (Response.IsSuccessStatusCode) //This can fail if the section does not have a list attached
        {
            ResData = await Response.Content.ReadAsStringAsync();
            TemplateListValues = JsonConvert.DeserializeObject<List<TemplateListValueView>>(ResData);
        }


        Label lblEditableSectionName = new Label
        {
            FontSize = 14,
            Text = DashboardSection.DashboardSectionName,
            TextType = TextType.Html
        };
        SectionStackLayout.Children.Add(lblEditableSectionName);

        var lblEditableSectionDescription = new Label
        {
            Text = DashboardSection.DashboardSectionDescription,
            TextType = TextType.Html,

            FontSize = 12
        };
        SectionStackLayout.Children.Add(lblEditableSectionDescription);


        // In multi-record sections the stack holds the name, the description, the Add button
        // frame, and then either the no-data frame or the records. EditableSectionAdd_Clicked
        // relies on this order and inserts new cards right after the Add frame.
        if (EditableSectionViewModel.vTemplateView.AllowMultipleRecords)
        {

            if (EditableSectionViewModel.CanDeleteOrAddData)
            {
                var SaveFrame = new Frame
                {
                    Padding = 0,
                    CornerRadius = 5,
                    BorderColor = Colors.Black,
                    Margin = new Thickness(0, 0, 0, 10),
                    HasShadow = false

                };

                var ButtonAdd = new Button();
                ButtonAdd.Text = "Add New Record";
                ButtonAdd.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
                ButtonAdd.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");

                SaveFrame.Content = ButtonAdd;
                SectionStackLayout.Children.Add(SaveFrame);

                ButtonAdd.Clicked += (sender, e) => EditableSectionAdd_Clicked(sender, e, EditableSectionViewModel, TemplateListValues);
            }

            if (EditableSectionViewModel.EditableSections.Count == 0)
            {
                var lblNoData = new Label();
                lblNoData.TextColor = Colors.Black;
                lblNoData.BackgroundColor = Colors.White;
                lblNoData.Text = "The Section Contains no Data";
                var FrameNoData = new Frame
                {
                    Margin = 0,
                    CornerRadius = 5,
                    BorderColor = Colors.Black,
                    Content = lblNoData,
                    HasShadow = false

                };

                SectionStackLayout.Children.Add(FrameNoData);

            }
        }
        else
        {
            // Single-record sections show the model's one EditableSectionView as the only record,
            // with no Add or Delete buttons.
            EditableSectionViewModel.EditableSections = new List<EditableSectionView>();
            EditableSectionViewModel.EditableSections.Add(EditableSectionViewModel.EditableSectionView);
        }


        // Each record becomes a card appended in list order after the header controls.
        foreach (var EditableSection in EditableSectionViewModel.EditableSections)
        {
            var RecordFrame = CreateEditableSectionRecord(EditableSectionViewModel, EditableSection, TemplateListValues);

            SectionStackLayout.Children.Add(RecordFrame);

        }

        PageAdder(DashboardSection, SectionStackLayout);
    }

    /// <summary>
    /// Builds one record's card. Fields come from template items "EditableSectionInput1" to
    /// "EditableSectionInput60". Each viewable field is an input if editable, or otherwise a
    /// read-only HTML label. Save and Delete buttons follow according to the model's permissions.
    /// </summary>
    private Microsoft.Maui.Controls.Frame CreateEditableSectionRecord(EditableSectionViewModel EditableSectionViewModel, EditableSectionView EditableSectionRecord, List<TemplateListValueView> TemplateListValues)
    {

        // ID 0 marks a record not yet saved. Such cards get a gold border in multi-record sections
        // and take the template defaults.
        var IsNew = EditableSectionRecord.ID == 0;

        var frameViewContainer = new Microsoft.Maui.Controls.Frame
        {
            Margin = 5,
            CornerRadius = 5,
            BorderColor = EditableSectionViewModel.vTemplateView.AllowMultipleRecords && IsNew ? Colors.Gold : Colors.Black,
            BackgroundColor = Colors.White,
            HasShadow = false
        };

        var StackLayout = new StackLayout();


        for (int x = 1; x <= 60; x++)
        {

            // Looks up the template item for input x; x = 7 gives "EditableSectionInput7".
            var CacheTemplateView = EditableSectionViewModel.CacheTemplateView.Where(a => a.ItemCode == "EditableSectionInput" + x.ToString()).FirstOrDefault();

            // Visibility is checked with TemplateCanView, and editability with TemplateCanEdit,
            // rather than the action-form variants.
            if (CacheTemplateView.TemplateCanView())
            {

                var lblQuestion = new Label();
                lblQuestion.Text = CacheTemplateView.TemplateLabel();
                lblQuestion.TextType = TextType.Html;
                lblQuestion.FontAttributes = FontAttributes.Bold;
                lblQuestion.TextColor = Colors.Black;
                StackLayout.Children.Add(lblQuestion);

                var SaveFrame = new Microsoft.Maui.Controls.Frame
                {
                    Padding = 2,
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = 0,
                    BorderColor = Colors.LightGray,
                    HasShadow = false
                };

                if (CacheTemplateView.TemplateCanEdit())
                {
                    switch (CacheTemplateView.TemplateControlType())
                    {
                        case SELDEVEX.PageBuilderEnum.PageControlType.PreviousAction:
                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.CompletionBar:
                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.Number:
                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.TextArea:
                            var ControlTextArea = new Editor();

                            // Two-way by default, as in the action form, so edits go straight into
                            // the record.
                            ControlTextArea.SetBinding(Editor.TextProperty, new Binding
                            {
                                Source = EditableSectionRecord,
                                Path = CacheTemplateView.SQLColumnName(),
                            });


                            ControlTextArea.HeightRequest = CacheTemplateView.TemplateHeight();
                            ControlTextArea.Style = (Style)Resources["EditorResponsiveColour"];

                            if (IsNew)
                            {
                                if (!String.IsNullOrEmpty(CacheTemplateView.TemplateDefaultText()))
                                {
                                    ControlTextArea.Text = CacheTemplateView.TemplateDefaultText();
                                }
                            }

                            SaveFrame.Content = ControlTextArea;
                            StackLayout.Children.Add(SaveFrame);

                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.DropDownListSingleSelect:
                            var DropDown = new Picker();
                            DropDown.ItemsSource = TemplateListValues.Where(a => a.TemplateListID == CacheTemplateView.TemplateListID()).ToList();
                            // An extra item with empty text is appended so that a choice can be
                            // set back to empty. The action form's pickers do not offer it.
                            DropDown.ItemsSource.Add(new TemplateListValueView { TemplateListValue = string.Empty });
                            DropDown.ItemDisplayBinding = new Binding("TemplateListValue");
                            DropDown.SetBinding(Picker.SelectedItemProperty, new Binding
                            {
                                Source = EditableSectionRecord,
                                Path = CacheTemplateView.SQLColumnName(),
                                Mode = BindingMode.TwoWay,
                                Converter = new TemplateListValueToStringConverter(),
                                ConverterParameter = DropDown.ItemsSource
                            });

                            DropDown.Title = "Select An Option...";
                            DropDown.Style = (Style)Resources["PickerResponsiveColour"];

                            if (IsNew)
                            {
                                if (!String.IsNullOrEmpty(CacheTemplateView.TemplateDefaultText()))
                                {
                                    DropDown.SelectedItem = TemplateListValues.Where(a => a.TemplateListID == CacheTemplateView.TemplateListID() && a.TemplateListValue == CacheTemplateView.TemplateDefaultText()).FirstOrDefault();
                                }
                            }


                            SaveFrame.Content = DropDown;
                            StackLayout.Children.Add(SaveFrame);

                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.DropDownListMultiSelect:
                            var ColectionView = new CollectionView();
                            ColectionView.SelectionMode = SelectionMode.Multiple;
                            ColectionView.ItemsSource = TemplateListValues.Where(a => a.TemplateListID == CacheTemplateView.TemplateListID()).OrderBy(a => a.TemplateListValue).ToList();


                            var SaveEditor = new Editor();
                            SaveEditor.SetBinding(Editor.TextProperty, new Binding
                            {
                                Source = EditableSectionRecord,
                                Path = CacheTemplateView.SQLColumnName()
                            });

                            SaveEditor.IsVisible = false;
                            
                            // Read before loading for preselection, as in the action form.
                            var FieldValue = EditableSectionRecord.GetType().GetProperty(CacheTemplateView.SQLColumnName()).GetValue(EditableSectionRecord);
                            ColectionView.Loaded += (sender, e) => CollectionViewMultiSelect_Loaded(sender, e, FieldValue, TemplateListValues, SaveEditor, IsNew, CacheTemplateView);
                            ColectionView.ItemTemplate = new DataTemplate(() =>
                            {
                                var grid = new Grid { Padding = 10 };
                                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                                var Text = new Label();
                                Text.SetBinding(Label.TextProperty, "TemplateListValue");
                                grid.Add(Text);
                                return grid;
                            });

                            SaveFrame.Content = ColectionView;
                            StackLayout.Children.Add(SaveFrame);

                            StackLayout.Children.Add(SaveEditor);

                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.DateField:
                            var DatePicker = new DatePicker();
                            DatePicker.Style = (Style)Resources["EditorResponsiveColour"];
                            DatePicker.SetBinding(DatePicker.DateProperty, new Binding
                            {
                                Source = EditableSectionRecord,
                                Path = CacheTemplateView.SQLColumnName(),
                                Mode = BindingMode.TwoWay,
                                Converter = new DateTimeToStringConverter()
                            });

                            if (IsNew)
                            {
                                if (CodeLibrary.IsDate(CacheTemplateView.TemplateDefaultText()))
                                {
                                    DatePicker.Date = DateTime.Parse(CacheTemplateView.TemplateDefaultText());
                                }
                                else
                                {
                                    // Same date rule as the action form: today's date as
                                    // "yyyy-MM-dd" when there is no valid default.
                                    EditableSectionRecord.GetType().GetProperty(CacheTemplateView.SQLColumnName()).SetValue(EditableSectionRecord, DateTime.Now.ToString("yyyy-MM-dd"));
                                }
                            }

                            SaveFrame.Content = DatePicker;
                            StackLayout.Children.Add(SaveFrame);

                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.TimeField:
                            var TimePicker = new TimePicker();
                            TimePicker.Style = (Style)Resources["EditorResponsiveColour"];
                            TimePicker.SetBinding(TimePicker.TimeProperty, new Binding
                            {
                                Source = EditableSectionRecord,
                                Path = CacheTemplateView.SQLColumnName(),
                                Mode = BindingMode.TwoWay,
                                Converter = new TimeSpanToStringConverter()
                            });

                            if (IsNew)
                            {
                                if (SELDEVEX.CodeLibrary.IsTime(CacheTemplateView.TemplateDefaultText()))
                                {
                                    TimePicker.Time = TimeSpan.Parse(CacheTemplateView.TemplateDefaultText());
                                }
                                else
                                {
                                    TimePicker.Time = new TimeSpan(12, 0, 0);
                                }
                            }

                            SaveFrame.Content = TimePicker;
                            StackLayout.Children.Add(SaveFrame);

                            break;

                        case SELDEVEX.PageBuilderEnum.PageControlType.CheckBox:
                            // Unbound like the action form's check boxes: ClassId names the record
                            // property that Checkbox_CheckedChanged writes.
                            var ControlCheckBox = new CheckBox
                            {
                                BindingContext = EditableSectionRecord,
                                ClassId = CacheTemplateView.SQLColumnName(),
                                HorizontalOptions = LayoutOptions.Start
                            };

                            ControlCheckBox.CheckedChanged += Checkbox_CheckedChanged;

                            if (IsNew)
                            {
                                if (CodeLibrary.IsBoolean(CacheTemplateView.TemplateDefaultText()))
                                {
                                    ControlCheckBox.IsChecked = bool.Parse(CacheTemplateView.TemplateDefaultText());
                                    EditableSectionRecord.GetType().GetProperty(CacheTemplateView.SQLColumnName()).SetValue(EditableSectionRecord, ControlCheckBox.IsChecked.ToString().ToLower());


                                }
                                else
                                {
                                    EditableSectionRecord.GetType().GetProperty(CacheTemplateView.SQLColumnName()).SetValue(EditableSectionRecord, "false");
                                }

                            }
                            else
                            {
                                var CheckBoxValue = EditableSectionRecord.GetType().GetProperty(CacheTemplateView.SQLColumnName()).GetValue(EditableSectionRecord);

                                if (CheckBoxValue != null)
                                {
                                    if (CodeLibrary.IsBoolean(CheckBoxValue.ToString()))
                                    {
                                        ControlCheckBox.IsChecked = bool.Parse(CheckBoxValue.ToString());
                                    }
                                }


                            }

                            StackLayout.Children.Add(ControlCheckBox);
                            break;

                        // Here rich text is shown read-only, as an HTML label bound to the field,
                        // whereas the action form gives it an editor.
                        case SELDEVEX.PageBuilderEnum.PageControlType.RichTextArea:

                            var lbl = new Label();
                            lbl.TextType = TextType.Html;
                            lbl.TextColor = Colors.Black;

                            lbl.SetBinding(Label.TextProperty, new Binding
                            {
                                Source = EditableSectionRecord,
                                Path = CacheTemplateView.SQLColumnName()
                            });

                            SaveFrame.Content = lbl;
                            StackLayout.Children.Add(SaveFrame);

                            break;

                    }
                }
                else
                {

                    // View-only fields show the stored value as HTML text.
                    var FieldValue = new Label();

                    FieldValue.SetBinding(Label.TextProperty, new Binding
                    {
                        Source = EditableSectionRecord,
                        Path = CacheTemplateView.SQLColumnName()
                    });

                    FieldValue.TextType = TextType.Html;
                    FieldValue.FontSize = 14;
                    FieldValue.TextColor = Colors.Black;
                    StackLayout.Children.Add(FieldValue);
                }
            }
        }

        // The Save button appears only for users allowed to edit, and it carries its record.
        if (EditableSectionViewModel.CanEditData)
        {
            var SaveFrame = new Microsoft.Maui.Controls.Frame
            {
                Padding = 0,
                CornerRadius = 5,
                BorderColor = Colors.Black,
                Margin = new Thickness(0, 0, 0, 10),
                HasShadow = false

            };

            var ButtonSave = new Button();
            ButtonSave.Text = "Save";
            ButtonSave.BindingContext = EditableSectionRecord;
            ButtonSave.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
            ButtonSave.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");

            SaveFrame.Content = ButtonSave;
            StackLayout.Children.Add(SaveFrame);

            Label lblWarningMessage = new Label();
            lblWarningMessage.TextColor = Colors.Red;
            lblWarningMessage.HeightRequest = 0;

            ButtonSave.Clicked += (sender, e) => EditableSectionSave_Clicked(sender, e, lblWarningMessage, EditableSectionViewModel);

            StackLayout.Children.Add(lblWarningMessage);

        }


        // The Delete button appears only where records can be added or removed, which requires a
        // multi-record section.
        if (EditableSectionViewModel.vTemplateView.AllowMultipleRecords && EditableSectionViewModel.CanDeleteOrAddData)
        {
            var SaveFrame = new Microsoft.Maui.Controls.Frame
            {
                Padding = 0,
                CornerRadius = 5,
                BorderColor = Colors.Black,
                Margin = new Thickness(0, 0, 0, 10),
                HasShadow = false

            };

            var ButtonDelete = new Button();
            ButtonDelete.Text = "Delete";
            ButtonDelete.BindingContext = EditableSectionRecord;
            ButtonDelete.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
            ButtonDelete.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");

            SaveFrame.Content = ButtonDelete;
            StackLayout.Children.Add(SaveFrame);

            ButtonDelete.Clicked += (sender, e) => EditableSectionDelete_Clicked(sender, e, EditableSectionViewModel);
        }


        frameViewContainer.Content = StackLayout;
        return frameViewContainer;

    }

    

    /// <summary>
    /// Runs when a multi-select list loads and preselects the options named in the stored
    /// pipe-separated value. "Art|Music" selects "Art" and "Music" from this field's list, and
    /// names not found are ignored. A new record with a matching default also gets that default
    /// selected and written to the hidden editor.
    /// </summary>
    private void CollectionViewMultiSelect_Loaded(object sender, EventArgs e, object FieldValue, List<TemplateListValueView> TemplateListValues, Editor SaveEditor, bool IsNew, CacheTemplateView CacheTemplateView)
    {
        var ColectionView = (CollectionView)sender;
        if (FieldValue != null)
        {
            var Values = FieldValue.ToString().Split("|");

            foreach (var item in Values)
            {
                var ListValue = TemplateListValues.Where(a => a.TemplateListID == CacheTemplateView.TemplateListID() && a.TemplateListValue == item).FirstOrDefault();
                if (ListValue != null)
                {
                    ColectionView.SelectedItems.Add(ListValue);
                }
            }
        }

        if(IsNew && !string.IsNullOrEmpty(CacheTemplateView.TemplateDefaultText()))
        {
            if(TemplateListValues.Where(a => a.TemplateListID == CacheTemplateView.TemplateListID() && a.TemplateListValue == CacheTemplateView.TemplateDefaultText()).Any())
            {
                ColectionView.SelectedItems.Add(TemplateListValues.Where(a => a.TemplateListID == CacheTemplateView.TemplateListID() && a.TemplateListValue == CacheTemplateView.TemplateDefaultText()).FirstOrDefault());
                SaveEditor.Text = CacheTemplateView.TemplateDefaultText();
            }
            
        }

        // The selection handler is attached last, so the preselection above does not rebuild the
        // editor's text.
        ColectionView.SelectionChanged += (sender, e) => CollectionViewMultiSelect_SelectionChanged(sender, e, SaveEditor);
    }


    /// <summary>
    /// Rewrites the hidden editor from the whole current selection each time. Selecting "Art" and
    /// then "Music" builds "Art|Music|", and the trailing pipe is cut to give "Art|Music". An empty
    /// selection leaves empty text.
    /// </summary>
    private void CollectionViewMultiSelect_SelectionChanged(object sender, SelectionChangedEventArgs e, Editor SaveEditor)
    {
        var ColectionView = (CollectionView)sender;
        SaveEditor.Text = string.Empty;

        foreach (TemplateListValueView item in ColectionView.SelectedItems)
        {
            SaveEditor.Text += item.TemplateListValue + "|";
        }

        if (!string.IsNullOrEmpty(SaveEditor.Text))
        {
            // Only done when something was added, since Remove at index -1 on empty text would
            // throw.
            SaveEditor.Text = SaveEditor.Text.Remove(SaveEditor.Text.Length - 1, 1);
        }

    }

    /// <summary>
    /// Posts the whole model to SaveEditableSection with this record set as EditableSectionView,
    /// and shows the server's MessageViewer result on the button and warning label. The button is
    /// re-enabled at the end in every case, so the record can be saved again.
    /// </summary>
    private async void EditableSectionSave_Clicked(object sender, EventArgs e, Microsoft.Maui.Controls.Label LabelWarningMessage, EditableSectionViewModel EditableSectionViewModel)
    {

        Button SaveButton = (Button)sender;
        SaveButton.IsEnabled = false;
        SaveButton.Text = "Saving...";

        EditableSectionView EditableSectionView = (EditableSectionView)SaveButton.BindingContext;
        // The card's record is placed on the model, and the model is what gets posted.
        EditableSectionViewModel.EditableSectionView = EditableSectionView;
        HttpResponseMessage Response = await WebAPIRequestHelper.PostRequestAsync("PageBuilder", "SaveEditableSection", EditableSectionViewModel ,true);

        if (Response.IsSuccessStatusCode)
        {
            var ResponseString = await Response.Content.ReadAsStringAsync();
            var MessageViewer = JsonConvert.DeserializeObject<MessageViewer>(ResponseString);

            // danger is a refusal: the record keeps its ID, the message is shown, and the button
            // turns red.
            if (MessageViewer.MessageType == MessageViewer.messageType.danger)
            {
                SaveButton.Text = "Saved Unsuccessfully";
                LabelWarningMessage.Text = MessageViewer.MessageText;
                LabelWarningMessage.HeightRequest = 60;
                SaveButton.BackgroundColor = Colors.Red;
            }
            else if (MessageViewer.MessageType == MessageViewer.messageType.warning)
            {
                // warning still counts as saved. The record takes the server's RecordID, so a
                // later Delete goes to the server, but the message stays visible and the button
                // turns orange.
                SaveButton.Text = "Saved Successfully";
                LabelWarningMessage.Text = MessageViewer.MessageText;
                LabelWarningMessage.HeightRequest = 60;
                SaveButton.BackgroundColor = Colors.Orange;
                EditableSectionView.ID = MessageViewer.RecordID;
            }
            else
            {
                SaveButton.Text = "Saved Successfully";
                LabelWarningMessage.Text = string.Empty;
                LabelWarningMessage.HeightRequest = 0;
                SaveButton.BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
                SaveButton.TextColor = GetTextColourTheme(Resources, "ThemeTertiaryColourNL");
                // A new record becomes a saved one here. Its card loses the gold border through
                // the chain button, SaveFrame, record stack, card frame.
                EditableSectionView.ID = MessageViewer.RecordID;
                var Frame = (Microsoft.Maui.Controls.Frame)SaveButton.Parent.Parent.Parent;

                Frame.BorderColor = Colors.Black;
            }
        }
        else
        {
            // A failed request leaves the record's ID and the warning label unchanged.
            SaveButton.Text = "Saved Unsuccessfully";
        }

        SaveButton.IsEnabled = true;
    }

    /// <summary>
    /// Adds a blank record card right after the Add button's frame, so the newest blank card sits
    /// at the top of the records. Each click replaces the button's BindingContext with the new
    /// record.
    /// </summary>
    private void EditableSectionAdd_Clicked(object sender, EventArgs e, EditableSectionViewModel EditableSectionViewModel, List<TemplateListValueView> TemplateListValues)
    {
        var ButtonAdd = (Button)sender;
        var NewRecord = new EditableSectionView();
        ButtonAdd.BindingContext = NewRecord;
        var RecordFrame = CreateEditableSectionRecord(EditableSectionViewModel, (EditableSectionView)ButtonAdd.BindingContext, TemplateListValues);
        // The chain is button, then its frame, then the section stack built in
        // LoadEditableSectionSection.
        var StackLayout = (StackLayout)ButtonAdd.Parent.Parent;
        var FrameIndex = StackLayout.IndexOf((Microsoft.Maui.IView)ButtonAdd.Parent) + 1;

        // Checked before the new record joins the list, so only the first add into an empty
        // section removes the no-data frame. With the children name, description, Add frame and
        // no-data frame, FrameIndex is 3, the no-data frame goes, and the card takes index 3.
        if (EditableSectionViewModel.EditableSections.Count == 0)
        {
            StackLayout.Children.RemoveAt(FrameIndex);
        }
        StackLayout.Children.Insert(FrameIndex, RecordFrame);
        // Adding to the model's list keeps the count right for the check above on later clicks.
        EditableSectionViewModel.EditableSections.Add(NewRecord);
    }
    /// <summary>
    /// Bindable ID on this page; the setter raises PropertyChanged for ID through the caller member
    /// name.
    /// </summary>
    public string ID
    {
        get => _ID;
        set
        {
            _ID = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Records that have a server ID are deleted on the server. Unsaved records, with ID 0, are
    /// only removed from the screen. A card whose delete the server refuses stays.
    /// </summary>
    private async void EditableSectionDelete_Clicked(object sender, EventArgs e, EditableSectionViewModel EditableSectionViewModel)
    {

        Button ButtonDelete = (Button)sender;
        EditableSectionView EditableSectionView = (EditableSectionView)ButtonDelete.BindingContext;
        // Places the record on the model that DeleteEditableSection posts.
        EditableSectionViewModel.EditableSectionView = EditableSectionView;

        // Nothing happens unless the user picks "Yes".
        var DisplayOption = await DisplayAlert("Delete Record", "Are you sure you wish to delete this record?", "Yes", "No");

        if (DisplayOption == true)
        { 
            if (EditableSectionView.ID > 0)
            {
                HttpResponseMessage Response = await SELDEVEX.WebAPIRequestHelper.PostRequestAsync("PageBuilder", "DeleteEditableSection", EditableSectionViewModel, true);
                if (!Response.IsSuccessStatusCode)
                {
                    return;
                }
            }

            // The chain is button, SaveFrame, record stack, card frame, section stack. The card
            // frame is then removed from the section stack.
            var StackLayout = (StackLayout)ButtonDelete.Parent.Parent.Parent.Parent;

            var ChildrenIndex = StackLayout.IndexOf((Microsoft.Maui.IView)ButtonDelete.Parent.Parent.Parent);

            StackLayout.Children.RemoveAt(ChildrenIndex);

        }

    }

    
}
