/*
 * Android application entry point that hands MAUI startup to MauiProgram.CreateMauiApp; the IntPtr
 * constructor lets the Android runtime build the managed object for its Java peer.
 */
using System;
using Android.App;
using Android.Runtime;
using Microsoft.Maui.Hosting;
using Microsoft.Maui;

namespace CollegeLiveApp
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        protected override MauiApp CreateMauiApp()
        { 
            return MauiProgram.CreateMauiApp(); 
        }
    }
}
