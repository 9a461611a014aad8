/*
 * Sizes a MAUI CustomWebView to its page: after each load, waits for the Android WebView to report
 * a content height and copies it into HeightRequest.
 */
using Android.Webkit;

namespace CollegeLiveApp.Droid
{
    public class AndroidCustomWebViewClient : WebViewClient
    {
        public CustomWebView? CustomWebView
        {
            get;
            set;
        }

        public override async void OnPageFinished(Android.Webkit.WebView view, string? url)
        {
            if (this.CustomWebView is not null)
            {
                int PollsLeft = 10;
                // Polls at most 10 times at 100 ms, about one second; if the height is still 0,
                // HeightRequest becomes 0.
                while (view.ContentHeight == 0 && PollsLeft-- > 0)
                {
                    await Task.Delay(100);
                }

                this.CustomWebView.HeightRequest = view.ContentHeight;
            }
            base.OnPageFinished(view, url!);
        }
    }
}
