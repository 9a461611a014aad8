/*
 * A .NET MAUI page that lists notifications, can filter them by a search term, and handles each
 * row's buttons. The list itself is built by MainViewModel, which is given the page and the
 * controls it fills. The row handlers send "opened" and "reply" records to the NotificationLive
 * web API, reveal a row's content after it is opened, swap the row's text label for an HTML web
 * view, and build attachment links on demand. Search and pull-to-refresh both replace the app's
 * whole main page with a new instance that carries the current search text. Handlers find a row's
 * controls by name from the sender, and they reach the list or cell by climbing a fixed number of
 * Parent links, so they depend on how deeply the row template is nested.
 */
using CollegeLiveApp.PartialMethods;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using SELDEVEX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace CollegeLiveApp
{
    public partial class MainPage : PageLayout
    {
        /// <summary>
        /// Set from secure storage in SetExtraTheme. BtnShowDownload_Clicked declares its own local
        /// of the same name, read from page resources, so this property does not colour the
        /// attachment buttons.
        /// </summary>
        public Color TertiaryColour { get; set; }
        public List<vNotificationView> Notifications { get; set; } = new List<vNotificationView>();
        public List<vAttachmentView> Attachments { get; set; } = new List<vAttachmentView>();

        /// <summary>
        /// InitializeComponent has to run first, because SearchText and btnSearch are null until it
        /// does. The search term is passed in so that a rebuilt page keeps the text the user typed.
        /// </summary>
        public MainPage(string SearchTerm)
        {
            InitializeComponent();
            SearchText.Text = SearchTerm;
            SetExtraTheme();
            LoadNotificationList();
        }

        private void SetExtraTheme()
        {
            // Task.Run moves the async read onto a pool thread, and .Result blocks the constructor
            // until the stored colour string arrives. Color.FromArgb parses it as a hex colour
            // string.
            TertiaryColour = Color.FromArgb(Task.Run(async () => await SecureStorageHelper.GetThemeTertiaryColourNL()).Result);
            btnSearch.BackgroundColor = TertiaryColour;
        }

        public void LoadNotificationList()
        {
            // The badge label is taken from the page's control template, not from the page's own
            // XAML.
            Label lblNotificationCount = (Label)GetTemplateChild("lblNotificationCount");
            // Converts pixels to device-independent units; for example, 1080 px at density 2.625
            // gives about 411.
            double width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
            // The view model is not stored in a field. It is handed the page and every control it
            // works with.
            MainViewModel viewModel = new MainViewModel(this, NotificationList, SearchText, LoadingIndicator, lblNoData, lblNotificationCount, width);
            // Pull-to-refresh does not reload rows in place. It replaces the main page with a new
            // one built from the current search text.
            NotificationList.RefreshCommand = new Command(() =>
            {
                Application.Current.MainPage = new MainPage(SearchText.Text);
            });
        }

        public void LoadBackgroundNotifications()
        {
            DependencyService.Get<IBackgroundService>().StartBackGroundService();
        }

        /// <summary>
        /// The button is disabled after success and after failure alike, so each row can send one
        /// reply until the page is rebuilt.
        /// </summary>
        private async void SendReply_Clicked(object sender, EventArgs e)
        {
            Button ReplyButton = (Button)sender;
            HttpResponseMessage Response = await NotificationReply(ReplyButton);
            if (Response.IsSuccessStatusCode)
            {
                ReplyButton.Text = "Reply Successful";
            }
            else
            {
                ReplyButton.Text = "Reply Unsuccessful"; 
            }
            ReplyButton.IsEnabled = false;
        }

        private async Task<HttpResponseMessage> NotificationReply(Button ReplyButton)
        {
            vNotificationView vNotificationView = new vNotificationView();
            // The reply button's BindingContext must be the notification ID as a boxed int; any
            // other value makes this cast throw.
            vNotificationView.NotificationID = (int)ReplyButton.BindingContext;
            // FindByName searches the name scope the button belongs to, which is the row
            // template's, so each row finds its own editor and picker.
            vNotificationView.ReplyText = ((Editor)ReplyButton.FindByName("ReplyText")).Text;
            // The "is { }" pattern matches only a non-null selection. If nothing is picked, the
            // option ID keeps its default value.
            if (((Picker)ReplyButton.FindByName("PickerNotificationReplyOption")).SelectedItem is { } PickedValue)
            {
                vNotificationView.NotificationReplyOptionValueID = ((vNotificationReplyOptionValueView)PickedValue).NotificationReplyOptionValueID;
            }
            return await WebAPIRequestHelper.PostRequestAsync("NotificationLive", "SaveNotificationReply", vNotificationView, true);
        }

        private async void BtnNewNotification_Clicked(object sender, EventArgs e)
        {
            Button BtnNewNotification = (Button)sender;
            HttpResponseMessage Response = await NotificationOpened(BtnNewNotification);
            // On a failed response nothing changes: the row stays collapsed and the unopened count
            // is left as it was.
            if (Response.IsSuccessStatusCode)
            {
                Frame FrameNewNotification = (Frame)BtnNewNotification.FindByName("FrameNewNotification");
                Frame FramePhoto = (Frame)BtnNewNotification.FindByName("FramePhoto");
                Image Photo = (Image)BtnNewNotification.FindByName("Photo");
                Label NotificationText = (Label)BtnNewNotification.FindByName("NotificationText");
                Frame FrameShowMore = (Frame)BtnNewNotification.FindByName("FrameShowMore");
                Button btnShowMore = (Button)BtnNewNotification.FindByName("btnShowMore");
                Frame FrameShowDownload = (Frame)BtnNewNotification.FindByName("FrameShowDownload");
                Button btnShowDownload = (Button)BtnNewNotification.FindByName("btnShowDownload");
                Label PleaseReply = (Label)BtnNewNotification.FindByName("PleaseReply");
                Frame FrameReplyText = (Frame)BtnNewNotification.FindByName("FrameReplyText");
                Editor ReplyText = (Editor)BtnNewNotification.FindByName("ReplyText");
                Frame FramePickerNotificationReplyOption = (Frame)BtnNewNotification.FindByName("FramePickerNotificationReplyOption");
                Picker PickerNotificationReplyOption = (Picker)BtnNewNotification.FindByName("PickerNotificationReplyOption");
                Frame FrameSendReply = (Frame)BtnNewNotification.FindByName("FrameSendReply");
                Button SendReply = (Button)BtnNewNotification.FindByName("SendReply");
                // The "new" button and its frame are hidden, and the row's content is shown. Each
                // optional part's IsEnabled works as a flag for whether this row has that part,
                // and only enabled parts are made visible.
                BtnNewNotification.IsVisible = false;
                FrameNewNotification.IsVisible = false;
                FramePhoto.IsVisible = true;
                Photo.IsVisible = true;
                NotificationText.IsVisible = true;
                if (btnShowMore.IsEnabled)
                {
                    FrameShowMore.IsVisible = true;
                    btnShowMore.IsVisible = true;
                }
                if (btnShowDownload.IsEnabled)
                {
                    FrameShowDownload.IsVisible = true;
                    btnShowDownload.IsVisible = true;
                }
                if (PleaseReply.IsEnabled)
                {
                    PleaseReply.IsVisible = true;
                }
                if (FrameReplyText.IsEnabled)
                {
                    FrameReplyText.IsVisible = true;
                    ReplyText.IsVisible = true;
                }
                if (FramePickerNotificationReplyOption.IsEnabled)
                {
                    FramePickerNotificationReplyOption.IsVisible = true;
                    PickerNotificationReplyOption.IsVisible = true;
                }
                if (FrameSendReply.IsEnabled)
                {
                    FrameSendReply.IsVisible = true;
                    SendReply.IsVisible = true;
                }
                Label lblNotificationCount = (Label)GetTemplateChild("lblNotificationCount");
                // The stored count never drops below zero. For example, a stored 3 becomes 2,
                // while a stored 0 is left untouched.
                int NotificationUnopened = await SecureStorageHelper.GetNotificationUnopened();
                if (NotificationUnopened > 0)
                {
                    NotificationUnopened = NotificationUnopened - 1;
                    SecureStorageHelper.SetNotificationUnopened(NotificationUnopened);
                    // The badge label is passed on after the stored count has been lowered.
                    SetNotificationUnopened(lblNotificationCount);
                }
                ((CustomListView)BtnNewNotification.Parent.Parent.Parent.Parent.Parent.Parent).ForceNativeTableUpdate();
            }
        }

        /// <summary>
        /// Sends only the notification ID, which is taken from the button's BindingContext as an
        /// int.
        /// </summary>
        private async Task<HttpResponseMessage> NotificationOpened(Button NewNotification)
        {
            vNotificationView vNotificationView = new vNotificationView();
            vNotificationView.NotificationID = (int)NewNotification.BindingContext;
            return await WebAPIRequestHelper.PostRequestAsync("NotificationLive", "SaveNotificationOpened", vNotificationView, true);
        }

        private void BtnShowMore_Clicked(object sender, EventArgs e)
        {
            Button btnShowMore = (Button)sender;
            Label NotificationText = (Label)btnShowMore.FindByName("NotificationText");
            Frame FramePhoto = (Frame)btnShowMore.FindByName("FramePhoto");
            // Six Parent links up from the button reach the list that holds the row.
            CustomListView NotificationList = (CustomListView)btnShowMore.Parent.Parent.Parent.Parent.Parent.Parent;
            // The label's visibility serves as the toggle state. If it is visible, the row is
            // collapsed, so this branch expands it into a web view.
            if (NotificationText.IsVisible)
            {
                NotificationText.IsVisible = false;
                AddWebView(NotificationText, FramePhoto);
                btnShowMore.Text = "Show Less";
                // In both branches the list is forced to update after the row's layout changes.
                NotificationList.ForceNativeTableUpdate();
            }
            else
            {
                NotificationText.IsVisible = true;
                RemoveWebView(NotificationText, FramePhoto);
                btnShowMore.Text = "Show More";
                NotificationList.ForceNativeTableUpdate();
            }
        }

        /// <summary>
        /// Shows the notification's HTML in a web view with a fixed height of 400. The view goes
        /// into a new grid row at column 1, row 1, spanning three columns. The label and photo
        /// frame are hidden while it is shown.
        /// </summary>
        public void AddWebView(Label NotificationText, Frame FramePhoto)
        {
            var Notification = (vNotificationView)NotificationText.BindingContext;
            string content = Notification.NotificationText;
            NotificationText.IsVisible = false;
            FramePhoto.IsVisible = false;
            var showmorewebview = new CustomWebView
            {
                IsInListView = true,
                ExtraPaddingAtEnd = false,
                ScrollToTopOnPostBack = false
            };
            var htmlSource = new HtmlWebViewSource();
            // The viewport meta tag fixes the scale at 1.0 and turns off user zoom, so the HTML is
            // laid out to the web view's width.
            var head = "<header><meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'></header>";
            htmlSource.Html = head + content;
            showmorewebview.Source = htmlSource;
            showmorewebview.BackgroundColor = Colors.Transparent;
            showmorewebview.HeightRequest = 400;
            // The native client can only be attached once the handler exists, which is why this is
            // done in Loaded.
            showmorewebview.Loaded += WebView_Loaded;
            Grid GridNotification = (Grid)NotificationText.Parent;
            GridNotification.RowDefinitions.Add(new RowDefinition());
            GridNotification.Add(showmorewebview, 1, 1);
            GridNotification.SetColumnSpan(showmorewebview, 3);
        }

        /// <summary>
        /// Casts the handler's PlatformView to an Android WebView, so it only works on Android. The
        /// new client keeps a reference back to the custom web view that raised the event.
        /// </summary>
        public static void WebView_Loaded(object sender, EventArgs e)
        {
            var WebViewClient = new Droid.AndroidCustomWebViewClient();
            WebViewClient.CustomWebView = (CustomWebView)sender;
            ((Android.Webkit.WebView)((WebView)sender).Handler.PlatformView).SetWebViewClient(WebViewClient);
        }

        /// <summary>
        /// Runs only when the text contains "&lt;". For plain text, the web view stays in the grid
        /// and the photo frame stays hidden. The caller has already made the label visible again.
        /// </summary>
        public void RemoveWebView(Label NotificationText, Frame FramePhoto)
        {
            var Notification = (vNotificationView)NotificationText.BindingContext;
            string content = Notification.NotificationText;
            if (content.Contains("<"))
            {
                NotificationText.IsVisible = true;
                FramePhoto.IsVisible = true;
                Grid GridNotification = (Grid)NotificationText.Parent;
                // Enumerable.Reverse buffers the children before yielding them, so removing
                // children inside the loop does not change the sequence being walked. Children are
                // matched by type name, so every CustomWebView in the row is removed.
                foreach (var child in GridNotification.Children.Reverse())
                {
                    if (child.GetType().Name == "CustomWebView")
                    {
                        GridNotification.Children.Remove(child);
                    }
                }
            }
        }

        private async void BtnShowDownload_Clicked(object sender, EventArgs e)
        {
            Downloader Downloader = new Downloader();
            Downloader.CheckStoragePermissions();
            Button BtnShowDownload = (Button)sender;
            var vNotificationView = (vNotificationView)BtnShowDownload.BindingContext;
            int NotificationID = vNotificationView.NotificationID;
            Grid AttachmentList = (Grid)BtnShowDownload.FindByName("AttachmentList");
            // Attachments are built only on the first click for a row. After that, the visible
            // grid makes every later click return at once.
            if (AttachmentList.IsVisible)
            {
                return;
            }
            Color TertiaryColour = GetBackgroundColourTheme(Resources, "ThemeTertiaryColourNL");
            List<vAttachmentView> Attachments = await MainViewModel.GetAttachmentList(NotificationID);
            int RowCounter = 0;
            foreach (var Attachment in Attachments)
            {
                Attachment.IsFile = !string.IsNullOrEmpty(Attachment.FileName);
                // For example, FileName "a.pdf" gives "Download". No file name with a description
                // starting "http" gives "URL". Anything else gets a hidden button and shows only
                // the label.
                if (Attachment.IsFile)
                {
                    Attachment.DownloadAttachmentVisible = true;
                    Attachment.DownloadAttachmentName = "Download";
                }
                else if (Attachment.AttachmentDescription.StartsWith("http"))
                {
                    Attachment.DownloadAttachmentVisible = true;
                    Attachment.DownloadAttachmentName = "URL";
                }
                else
                {
                    Attachment.DownloadAttachmentVisible = false;
                    Attachment.DownloadAttachmentName = string.Empty;
                }
                Frame FrameDownloadAttachment = new Frame
                {
                    IsVisible = Attachment.DownloadAttachmentVisible,
                    Padding = 0,
                    HasShadow = false,
                    CornerRadius = 5,
                    HeightRequest = 40
                };
                ImageButton btnDownloadAttachment = new ImageButton
                {
                    Source = "download_icon.jpg",
                    BindingContext = Attachment,
                    HeightRequest = 40
                };
                btnDownloadAttachment.Clicked += BtnDownloadAttachment_Clicked;
                btnDownloadAttachment.BackgroundColor = TertiaryColour;
                FrameDownloadAttachment.Content = btnDownloadAttachment;
                // Each attachment takes one grid row: the button goes in column 0 and the label in
                // column 2, leaving column 1 empty.
                AttachmentList.Add(FrameDownloadAttachment, 0, RowCounter);
                Label lblAttachment = new Label
                {
                    Text = Attachment.DescriptionWithFileName,
                    TextType = TextType.Html,
                    HeightRequest = 40
                };
                AttachmentList.Add(lblAttachment, 2, RowCounter);
                RowCounter++;
            }
            // Visibility and height are applied on the main thread. Each row takes 42 units plus 4
            // in total, so three attachments give 130.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AttachmentList.IsVisible = true;
                AttachmentList.HeightRequest = (Attachments.Count * 42) + 4;
            });
            // Five Parent links up from the button reach the row's ViewCell. Its size is forced to
            // update so it can grow to fit the new grid.
            Cell DownloadAttachmentCell = (ViewCell)BtnShowDownload.Parent.Parent.Parent.Parent.Parent;
            DownloadAttachmentCell.ForceUpdateSize();
        }

        private async void BtnDownloadAttachment_Clicked(object sender, EventArgs e)
        {
            vAttachmentView Attachment = (vAttachmentView)((ImageButton)sender).BindingContext;
            LoadingIndicator.IsVisible = true;
            // IsFile was set when the attachment list was built. Files are fetched by Downloader
            // with AttachmentID as a parameter, and all other attachments pass their description
            // to Launcher.OpenAsync as a URI.
            if (Attachment.IsFile)
            {
                string AttachmentID = Attachment.AttachmentID.ToString();
                List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();
                Params.Add(new KeyValuePair<string, string>("AttachmentID", AttachmentID));
                Downloader Downloader = new Downloader();
                await Downloader.DownloadFile("NotificationLive", "DownloadNotificationAttachment", Params);
            }
            else
            {
                await Launcher.OpenAsync(Attachment.AttachmentDescription);
            }
            LoadingIndicator.IsVisible = false;
        }

        /// <summary>
        /// Searching rebuilds the whole page, and the new constructor puts the typed text back into
        /// the search box.
        /// </summary>
        private void BtnSearch_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new MainPage(SearchText.Text);
        }

        private async void Photo_Loaded(object sender, EventArgs e)
        {
            // The image's BindingContext is its row's notification.
            var notificationView = (vNotificationView)((Image)sender).BindingContext;
            // Staff-created notifications show the sender's photo bytes when there are any.
            // Otherwise the stored theme logo is shown, fitted and not cropped, on the menu
            // background colour.
            if (notificationView.CreatedByUserID != null && notificationView.CreatedByStaffPhoto != null)
            {
                ((Image)sender).Source = ImageSource.FromStream(() => new System.IO.MemoryStream(notificationView.CreatedByStaffPhoto));
            }
            else
            {
                // The logo bytes are read once. The stream factory wraps the same array in a new
                // MemoryStream each time the image asks for a stream.
                byte[] byteLogo = await SecureStorageHelper.GetThemeNotificationLiveLogo();
                ((Image)sender).Source = ImageSource.FromStream(() => new System.IO.MemoryStream(byteLogo));
                ((Image)sender).Aspect = Aspect.AspectFit;
                ((Frame)((Image)sender).Parent).BackgroundColor = GetBackgroundColourTheme(Resources, "ThemeMenuBackGround");
            }
        }
    }
}
