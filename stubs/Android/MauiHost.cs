// Stand-in for MAUI's Android-only host classes (MauiApplication, MauiAppCompatActivity) and for
// UseMauiCompatibility(), whose package is not served. On this device there are no renderers, so
// the compatibility call only returns the builder. Not MAUI's real Android host.
using DeviceStandIn;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) { }

        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Installs the device's Essentials and services, builds the app and resolves its Application.</summary>
        public override void OnCreate()
        {
            Current = this;
            Context = this;
            Phone.InstallEssentials();
            Services = CreateMauiApp().Services;
            Application = (IApplication)Services.GetService(typeof(IApplication));
        }
    }

    public abstract class MauiAppCompatActivity : Android.App.Activity
    {
        /// <summary>Android's Instrumentation.callActivityOnCreate: lets the launcher run OnCreate.</summary>
        public void PerformCreate(Android.OS.Bundle bundle) => OnCreate(bundle);

        /// <summary>Creates the app's Window and gives it and its page the device's handlers.</summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var application = MauiApplication.Current;
            var context = new MauiContext(new DeviceStandIn.AlertServices(application.Services));
            Phone.Window = (Microsoft.Maui.Controls.Window)application.Application.CreateWindow(new ActivationState(context));
            DeviceStandIn.Handlers.Attach(Phone.Window, context);
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCompatibility(this MauiAppBuilder builder) => builder;
    }
}
