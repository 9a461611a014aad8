// Stand-in for MAUI's Android handlers: there is no native UI here, so pages, web views and the
// Window get handlers with empty mappers (web views a stand-in Android WebView as platform view),
// and alerts are routed to the device's screen, where the user answers them. Not MAUI's handlers.
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace DeviceStandIn
{
    public static class Handlers
    {
        static IMauiContext context;

        class WindowStandIn : ElementHandler<IElement, object>
        {
            public WindowStandIn() : base(new PropertyMapper<IElement>()) { }
            protected override object CreatePlatformElement() => new object();
        }

        class ViewStandIn : ViewHandler<IView, object>
        {
            readonly Func<object> platformView;
            public ViewStandIn(Func<object> platformView) : base(new PropertyMapper<IView>()) { this.platformView = platformView; }
            protected override object CreatePlatformView() => platformView();
        }

        /// <summary>Gives the Window and each page it shows a handler, and web views theirs before they load.</summary>
        public static void Attach(Window window, IMauiContext mauiContext)
        {
            context = mauiContext;
            var handler = new WindowStandIn();
            handler.SetMauiContext(context);
            window.Handler = handler;
            var webViews = new Style(typeof(WebView)) { ApplyToDerivedTypes = true };
            webViews.Behaviors.Add(new WebViewHandlerBehavior());
            Application.Current.Resources.Add(webViews);
            window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Window.Page)) AttachPage(window.Page); };
            AttachPage(window.Page);
        }

        static void AttachPage(Page page) => Give(page, () => new object());

        static void Give(VisualElement element, Func<object> platformView)
        {
            if (element == null || element.Handler != null) return;
            var handler = new ViewStandIn(platformView);
            handler.SetMauiContext(context);
            element.Handler = handler;
        }

        class WebViewHandlerBehavior : Behavior<WebView>
        {
            protected override void OnAttachedTo(WebView view) => Give(view, () => new Android.Webkit.WebView());
        }
    }

    /// <summary>The app's services plus the alert subscription MAUI's Window asks its MauiContext for.</summary>
    class AlertServices : IServiceProvider
    {
        static readonly Type SubscriptionType = typeof(Application).Assembly.GetTypes().First(t => t.Name == "IAlertManagerSubscription");
        readonly IServiceProvider services;
        readonly object subscription;

        public AlertServices(IServiceProvider services)
        {
            this.services = services;
            subscription = DispatchProxy.Create(SubscriptionType, typeof(AlertProxy));
        }

        public object GetService(Type serviceType) => serviceType == SubscriptionType ? subscription : services.GetService(serviceType);
    }

    public class AlertProxy : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "OnAlertRequested") Phone.ShowAlert((AlertArguments)args[1]);
            return null;
        }
    }
}
