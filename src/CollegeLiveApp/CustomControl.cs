using System;
using Microsoft.Maui.Controls;

namespace CollegeLiveApp;

public class DownloadEventArgs : EventArgs
{
    public bool FileSaved;
    public DownloadEventArgs(bool fileSaved)
    {
        FileSaved = fileSaved;
    }
}

/// <summary>
/// Implementation of a custom listview so it will display proper height
/// when nested inside other scroll/stack layout
/// https://github.com/xamarin/Xamarin.Forms/issues/2503
/// </summary>
public class CustomListView : ListView
{
    /// <summary>
    /// So when a viewcell size changed, it will force all list to re render again
    /// </summary>
    public event Action ViewCellSizeChangedEvent;

    /// <summary>
    /// ListView takes its caching strategy only through the constructor, so this overload is the
    /// way to choose one.
    /// </summary>
    public CustomListView(ListViewCachingStrategy strategy) : base(strategy)
    {
    }

    /// <summary>
    /// Keeps the default caching strategy, as when the list is created from XAML without arguments.
    /// </summary>
    public CustomListView()
    {
    }

    /// <summary>
    /// Call after a cell's size changes so subscribers re-render the whole list.
    /// </summary>
    public void ForceNativeTableUpdate()
    {
        // No-op when nothing has subscribed, so a call made before any handler attaches is lost.
        ViewCellSizeChangedEvent?.Invoke();
    }
}

/// <summary>
/// Custom web view class
/// </summary>
public class CustomWebView : WebView
{
    /// <summary>
    /// To know whether if this HTML is inside a ListView, this is really important
    /// in resizing and also rendering proper height for the HTML
    /// </summary>
    public bool IsInListView { get; set; } = false;

    /// <summary>
    /// Extra padding at the webview end
    /// </summary>
    public bool ExtraPaddingAtEnd { get; set; } = true;

    /// <summary>
    /// Scroll the page to top when there is posted back call (when there is some data that has been submitted by the user, like creating a new log)
    /// </summary>
    public bool ScrollToTopOnPostBack { get; set; } = true;
}
