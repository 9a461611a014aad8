using DeviceStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CollegeLiveApp.Tests;

/// <summary>
/// One job's run: the Web API stand-in started fresh on the app's live and test addresses, and the
/// app booted on a new device folder, as a user installs and opens it.
/// </summary>
public sealed class Session : IDisposable
{
    readonly WebApplication live, test;
    public string Folder { get; } = Directory.CreateTempSubdirectory("device").FullName;

    /// <summary>Every line the device printed: the screens, notifications, alerts, logs.</summary>
    public List<string> Printed { get; } = new();

    /// <summary>The live server's state, to see what it holds after a job.</summary>
    public State Server => live.Services.GetRequiredService<State>();

    public Session(bool boot = true, params string[] serverOptions)
    {
        live = Start("http://localhost:5080", serverOptions);
        test = Start("http://localhost:5081", serverOptions);
        if (boot) Boot();
    }

    static WebApplication Start(string url, string[] options)
    {
        var app = WebApiServer.Build(new[] { "--urls", url }.Concat(options).ToArray());
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>Launches the app on this device folder: a new folder is a fresh install, the same one a relaunch.</summary>
    public string Boot()
    {
        Phone.Output = line => { lock (Printed) Printed.Add(line); };
        Phone.Boot(typeof(App).Assembly, Folder);
        return Do("show");
    }

    public string Do(string command) => Phone.Do(command);

    public string SignIn(string user = "anna", string password = "apple")
    {
        Do("type UserName " + user);
        Do("type Password " + password);
        return Do("tap Login");
    }

    /// <summary>The screen number of the nth element on the last screen whose line holds the text.</summary>
    public string Number(string text, int nth = 0) =>
        Phone.Screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith('[') && l.Contains(text)).Select(l => l[1..l.IndexOf(']')]).ElementAt(nth);

    /// <summary>The element on the current screen with that x:Name.</summary>
    public Microsoft.Maui.Controls.Element Named(string name) => Phone.Named(name);

    public string Stored(string key) => Microsoft.Maui.Storage.SecureStorage.GetAsync(key).GetAwaiter().GetResult();

    public void Dispose()
    {
        live.StopAsync().GetAwaiter().GetResult();
        test.StopAsync().GetAwaiter().GetResult();
        live.DisposeAsync().AsTask().GetAwaiter().GetResult();
        test.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
