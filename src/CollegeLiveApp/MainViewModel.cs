/*
 * Loads a user's notifications from a web API and drives a list page's controls with them. The
 * constructor shows a loading state, then on a background task fetches staff photos, reply option
 * values and notifications, in that order, because the per-notification display step reads the
 * first two. It then filters by the search box and stores the unopened count. Back on the main
 * thread it binds at most 50 results and shows the no-data label when nothing is left.
 * PreLoadNotificationList repeats the fetch and filter without the display step, and
 * GetAttachmentList fetches one notification's attachments on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Globalization;
using System.Net.Http;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;

namespace CollegeLiveApp
{
    /// <summary>
    /// Carries a title and a message with an event.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    class MainViewModel
    {
        public List<vNotificationView> Notifications { get; set; }

        public List<vNotificationView> NotificationStaffPhotos { get; set; }

        bool _isRefreshing;

        public List<vNotificationReplyOptionValueView> NotificationReplyOptionValues { get; set; }

        public double ScreenWidth { get; set; }
        
        /// <summary>
        /// A plain backing field; the class raises no property-change events, so a binding does not
        /// see changes made here.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
            }
        }
        
        public ICommand SelectStudentComment => new Command<object>(item =>
        {

        });

        public MainPage MainPage { get; set; }

        /// <summary>
        /// Takes the page's controls directly and sets them itself, so it must be built where those
        /// controls exist; it returns before any data has arrived.
        /// </summary>
        public MainViewModel(MainPage MainPage, ListView NotificationList, Entry SearchText, ActivityIndicator LoadingIndicator, Label lblNoData, Label lblNotificationCount, double ScreenWidth) 
        {
            Notifications = new List<vNotificationView>();
            // Shows the spinner and hides the list until the background task finishes.
            LoadingIndicator.IsVisible = true;
            NotificationList.IsVisible = false;
            NotificationList.IsRefreshing = true;
            this.ScreenWidth = ScreenWidth;
            this.MainPage = MainPage;

            // The fetches run off the UI thread; every control update after them is marshalled
            // back through MainThread.
            Task.Run(async () =>
            {
                try
                {
                    NotificationStaffPhotos = await GetNotificationStaffPhoto();
                    NotificationReplyOptionValues = await GetNotificationReplyOptionValues();
                    Notifications = await GetNotifications();
                    if (Notifications != null)
                    {
                        // Counted before the search filter, so it covers every fetched
                        // notification: for 10 fetched with 3 unopened and a search matching 2,
                        // the stored count is still 3.
                        int UnOpened = Notifications.Where(a => a.HasOpened == false).Count();
                        await SetNotificationDisplayValues();
                        if (!string.IsNullOrEmpty(SearchText.Text))
                        {
                            string Text = SearchText.Text;
                            // Keeps a notification when the search text appears,
                            // case-insensitively under the current culture, in its body, title or
                            // sender's full name.
                            Notifications = Notifications.Where(a => CultureInfo.CurrentCulture.CompareInfo.IndexOf(a.NotificationText, Text, CompareOptions.IgnoreCase) >= 0 || CultureInfo.CurrentCulture.CompareInfo.IndexOf(a.NotificationTitle, Text, CompareOptions.IgnoreCase) >= 0 || CultureInfo.CurrentCulture.CompareInfo.IndexOf(a.CreatedByUserFullName, Text, CompareOptions.IgnoreCase) >= 0).ToList();
                        }
                        SELDEVEX.SecureStorageHelper.SetNotificationUnopened(UnOpened);
                    }
                }
                catch (Exception)
                {
                    // A fetch or filter that throws shows as no data, as a failed fetch does.
                    Notifications = null;
                }

				// Control properties must be set on the UI thread.
				MainThread.BeginInvokeOnMainThread(() =>
                {
                    NotificationList.ItemsSource = null;
                    // Binds at most the first 50 notifications, and nothing when the fetch failed
                    // or threw.
                    NotificationList.ItemsSource = Notifications?.Take(50);
                    NotificationList.IsRefreshing = false;
                    LoadingIndicator.IsVisible = false;
                    NotificationList.IsVisible = true;
                    // The label and its parent frame show both for a failed fetch (null) and for
                    // an empty result after filtering.
                    lblNoData.IsVisible = Notifications == null || !Notifications.Any();
                    ((Frame)lblNoData.Parent).IsVisible = Notifications == null || !Notifications.Any();
                    // Refreshes the count label after the background step has stored the unopened
                    // count, which happens only when the fetch succeeded.
                    PageLayout.SetNotificationUnopened(lblNotificationCount);
				});
			});
		}

        /// <summary>
        /// Hands the staff photos, reply options, theme colours and screen width on to each
        /// notification, and sets what its card shows now: each part it allows once it has been
        /// opened, and only the open button while it has not.
        /// </summary>
        async Task SetNotificationDisplayValues()
        {
            // Both theme colours are read once and shared by every notification in the loop.
            Color PrimaryColour = Color.FromArgb(await SELDEVEX.SecureStorageHelper.GetThemePrimaryColourNL());
            Color TertiaryColour = Color.FromArgb(await SELDEVEX.SecureStorageHelper.GetThemeTertiaryColourNL());
            foreach (var Notification in Notifications)
            {
                // Takes the photo from the first staff-photo row with the same creator ID; it
                // stays null when that fetch failed or no row matches.
                Notification.CreatedByStaffPhoto = NotificationStaffPhotos?.Where(a => a.CreatedByUserID == Notification.CreatedByUserID).FirstOrDefault()?.CreatedByStaffPhoto;
                // Only enabled values of the notification's own reply option are offered. This
                // list is never null because its fetch returns an empty list on failure.
                Notification.NotificationReplyOptionValues = NotificationReplyOptionValues.Where(a => a.NotificationReplyOptionID == Notification.NotificationReplyOptionID && a.NotificationReplyOptionValueEnabled).ToList();
                // The earlier chosen value is looked up among the enabled ones, so it is null when
                // none was chosen or that value is now disabled.
                Notification.SelectedNotificationReplyOptionValue = Notification.NotificationReplyOptionValues.Where(a => a.NotificationReplyOptionValueID == Notification.NotificationReplyOptionValueID).FirstOrDefault();
                Notification.NotificationAge = SELDEVEX.CodeLibrary.DateAge(Notification.SentDate.Value, false, false);
                Notification.NotificationTextPlain = SELDEVEX.CodeLibrary.RemoveHTML(Notification.NotificationText);
                Notification.PrimaryColour = PrimaryColour;
                Notification.TertiaryColour = TertiaryColour;
                // The three title columns share the card between its two 0.1* edge columns.
                Notification.NotificationTitleWidth = ScreenWidth * 0.8 / 3;
                Notification.HasNotOpened = !Notification.HasOpened;
                // Any "<" in the text counts as markup worth a show-more link.
                Notification.HasShowMore = Notification.NotificationText.Contains("<");
                Notification.HasDownloads = Notification.CountOfAttachment > 0;
                Notification.DownloadText = "Attachments (" + Notification.CountOfAttachment + ")";
                Notification.CanSendReply = Notification.CanSendReplyText || Notification.CanSendReplyOption;
                // Each Show flag needs the notification opened as well as its capability, so an
                // unopened notification with two attachments has HasDownloads true but
                // DownloadShow false.
                Notification.ShowMoreShow = Notification.HasOpened && Notification.HasShowMore;
                Notification.DownloadShow = Notification.HasOpened && Notification.HasDownloads;
                Notification.ReplyTextShow = Notification.HasOpened && Notification.CanSendReplyText;
                Notification.ReplyOptionShow = Notification.HasOpened && Notification.CanSendReplyOption;
                Notification.ReplyShow = Notification.HasOpened && Notification.CanSendReply;
            }
        }

        /// <summary>
        /// Fetches and filters like the constructor's background step but does not fill display
        /// values, and it lets fetch errors propagate instead of catching them.
        /// </summary>
        async Task<bool> PreLoadNotificationList(string SearchText)
        {
            NotificationStaffPhotos = await GetNotificationStaffPhoto();
            NotificationReplyOptionValues = await GetNotificationReplyOptionValues();
            Notifications = await GetNotifications();
            if (Notifications != null)
			{
                int UnOpened = Notifications.Where(a => a.HasOpened == false).Count();
                if (!string.IsNullOrEmpty(SearchText))
                {
                    string Text = SearchText;
                    Notifications = Notifications.Where(a => CultureInfo.CurrentCulture.CompareInfo.IndexOf(a.NotificationText, Text, CompareOptions.IgnoreCase) >= 0 || CultureInfo.CurrentCulture.CompareInfo.IndexOf(a.NotificationTitle, Text, CompareOptions.IgnoreCase) >= 0 || CultureInfo.CurrentCulture.CompareInfo.IndexOf(a.CreatedByUserFullName, Text, CompareOptions.IgnoreCase) >= 0).ToList();
                }
                SELDEVEX.SecureStorageHelper.SetNotificationUnopened(UnOpened);
            }
            // True even when the notification fetch failed and Notifications is null.
            return true;
        }

        /// <summary>
        /// Returns null on a non-success status, which the constructor shows as no data.
        /// </summary>
        public async Task<List<vNotificationView>> GetNotifications()
        {
			HttpResponseMessage response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("NotificationLive", "GetNotificationList", null, true);
			if (response.IsSuccessStatusCode)
			{
				return JsonConvert.DeserializeObject<List<vNotificationView>>(await response.Content.ReadAsStringAsync());
			}
            return null;
		}

        /// <summary>
        /// Returns null on failure; SetNotificationDisplayValues guards this list with a
        /// null-conditional read.
        /// </summary>
        public async Task<List<vNotificationView>> GetNotificationStaffPhoto()
        {
            HttpResponseMessage response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("NotificationLive", "GetAllNotificationStaffPhoto", null, true);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<vNotificationView>>(await response.Content.ReadAsStringAsync());
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list rather than null on failure, so every notification then gets no
        /// reply values.
        /// </summary>
        public async Task<List<vNotificationReplyOptionValueView>> GetNotificationReplyOptionValues()
        {
            HttpResponseMessage response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("NotificationLive", "GetNotificationReplyOptionValue", null, true);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<vNotificationReplyOptionValueView>>(await response.Content.ReadAsStringAsync());
            }
            return new List<vNotificationReplyOptionValueView>();
        }

        /// <summary>
        /// Static, so it can be called without a view model; the notification ID is sent as its
        /// only request key, and a failed status yields an empty list.
        /// </summary>
        public async static Task<List<vAttachmentView>> GetAttachmentList(int NotificationID)
        {
            List<KeyValuePair<string, string>> keys = new()
            {
                new KeyValuePair<string, string>("NotificationID", NotificationID.ToString())
            };
            HttpResponseMessage response = await SELDEVEX.WebAPIRequestHelper.GetRequestAsync("NotificationLive", "GetAttachmentList", keys, true);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<vAttachmentView>>(await response.Content.ReadAsStringAsync());
            }
            return new List<vAttachmentView>();
        }
    }
}
