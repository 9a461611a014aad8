// Stand-in for the device's implementations of the MAUI Essentials the app uses, each kept in the
// device folder where Android keeps it. Not MAUI's Android implementations.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace DeviceStandIn
{
    public static partial class Phone
    {
        /// <summary>Gives each Essentials static the device's implementation (their setters are internal).</summary>
        internal static void InstallEssentials()
        {
            var versionTracking = new VersionTrackingImpl();
            Install(typeof(Preferences), "SetDefault", new PreferencesImpl());
            Install(typeof(SecureStorage), "SetDefault", new SecureStorageImpl());
            Install(typeof(FileSystem), "SetCurrent", new FileSystemImpl());
            Install(typeof(Connectivity), "SetCurrent", new ConnectivityImpl());
            Install(typeof(VersionTracking), "SetDefault", versionTracking);
            Install(typeof(Launcher), "SetDefault", new LauncherImpl());
            Install(typeof(DeviceDisplay), "SetCurrent", new DeviceDisplayImpl());
            Install(typeof(AppInfo), "SetCurrent", new AppInfoImpl());
            versionTracking.Track();
            Microsoft.Maui.Controls.DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, FontNamedSizes>();
        }

        static void Install(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { implementation });
    }

    /// <summary>A JSON file of string values, replaced whole on each write as Android's shared preferences are.</summary>
    class Store
    {
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> locks = new();
        readonly string path;
        public Store(string path) { this.path = path; }
        object Gate => locks.GetOrAdd(path, _ => new object());

        public Dictionary<string, string> Read()
        {
            lock (Gate) return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();
        }

        public void Write(Dictionary<string, string> values)
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path + ".new", JsonSerializer.Serialize(values));
                File.Move(path + ".new", path, true);
            }
        }

        public void Update(Action<Dictionary<string, string>> change) { lock (Gate) { var v = Read(); change(v); Write(v); } }
    }

    class PreferencesImpl : IPreferences
    {
        readonly Dictionary<string, Store> stores = new();

        Store For(string sharedName)
        {
            string name = string.IsNullOrEmpty(sharedName) ? Phone.PackageName + "_preferences" : sharedName;
            lock (stores)
            {
                if (!stores.TryGetValue(name, out var store))
                    stores[name] = store = new Store(Phone.FilePath(Path.Combine("shared_prefs", name + ".json")));
                return store;
            }
        }

        public bool ContainsKey(string key, string sharedName = null) => For(sharedName).Read().ContainsKey(key);
        public void Remove(string key, string sharedName = null) => For(sharedName).Update(v => v.Remove(key));
        public void Clear(string sharedName = null) => For(sharedName).Update(v => v.Clear());

        public void Set<T>(string key, T value, string sharedName = null) =>
            For(sharedName).Update(v => { if (value == null) v.Remove(key); else v[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); });

        public T Get<T>(string key, T defaultValue, string sharedName = null) =>
            For(sharedName).Read().TryGetValue(key, out var text) ? (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
    }

    class SecureStorageImpl : ISecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON text, unlike MAUI's Android secure storage, which encrypts
        /// them.
        /// </summary>
        readonly Store store = new(Phone.FilePath(Path.Combine("shared_prefs", Phone.PackageName + ".microsoft.maui.essentials.preferences.json")));

        public Task<string> GetAsync(string key) => Task.FromResult(store.Read().GetValueOrDefault(key));

        public Task SetAsync(string key, string value)
        {
            ArgumentNullException.ThrowIfNull(value);
            store.Update(v => v[key] = value);
            return Task.CompletedTask;
        }

        public bool Remove(string key) { bool removed = false; store.Update(v => removed = v.Remove(key)); return removed; }
        public void RemoveAll() => store.Update(v => v.Clear());
    }

    class FileSystemImpl : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Phone.FilePath("cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Phone.FilePath("files")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(Phone.RawFolder, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(Phone.RawFolder, filename)));
    }

    class ConnectivityImpl : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => Phone.Online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
        public NetworkAccess NetworkAccess => Phone.Online ? NetworkAccess.Internet : NetworkAccess.None;
        /// <summary>
        /// Adding or removing a handler does nothing, so changing Phone.Online raises no event,
        /// unlike MAUI, which reports network changes.
        /// </summary>
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    /// <summary>Version history kept in the device folder: a new folder is a first launch ever.</summary>
    class VersionTrackingImpl : IVersionTracking
    {
        readonly Store store = new(Phone.FilePath(Path.Combine("shared_prefs", "versiontracking.json")));
        List<string> versions = new(), builds = new();
        string[] previous;

        public void Track()
        {
            var saved = store.Read();
            versions = saved.TryGetValue("versions", out var v) ? v.Split('|').ToList() : new();
            builds = saved.TryGetValue("builds", out var b) ? b.Split('|').ToList() : new();
            IsFirstLaunchEver = versions.Count == 0;
            IsFirstLaunchForCurrentVersion = !versions.Contains(CurrentVersion);
            IsFirstLaunchForCurrentBuild = !builds.Contains(CurrentBuild);
            previous = saved.TryGetValue("last", out var last) ? last.Split('|') : null;
            if (IsFirstLaunchForCurrentVersion) versions.Add(CurrentVersion);
            if (IsFirstLaunchForCurrentBuild) builds.Add(CurrentBuild);
            store.Write(new() { ["versions"] = string.Join('|', versions), ["builds"] = string.Join('|', builds), ["last"] = CurrentVersion + "|" + CurrentBuild });
        }

        public bool IsFirstLaunchEver { get; private set; }
        public bool IsFirstLaunchForCurrentVersion { get; private set; }
        public bool IsFirstLaunchForCurrentBuild { get; private set; }
        public string CurrentVersion => Phone.VersionName;
        public string CurrentBuild => Phone.VersionCode.ToString();
        public string PreviousVersion => previous?[0];
        public string PreviousBuild => previous?[1];
        public string FirstInstalledVersion => versions.FirstOrDefault();
        public string FirstInstalledBuild => builds.FirstOrDefault();
        public IReadOnlyList<string> VersionHistory => versions;
        public IReadOnlyList<string> BuildHistory => builds;
        public bool IsFirstLaunchForVersion(string version) => CurrentVersion == version && IsFirstLaunchForCurrentVersion;
        public bool IsFirstLaunchForBuild(string build) => CurrentBuild == build && IsFirstLaunchForCurrentBuild;
    }

    class LauncherImpl : ILauncher
    {
        /// <summary>
        /// Every URI can open here and opening only prints it, unlike MAUI, which asks Android for
        /// an app to handle the URI and starts that app.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { Phone.Print("OPEN " + uri); return Task.FromResult(true); }
        public Task<bool> OpenAsync(OpenFileRequest request) { Phone.Print("OPEN " + request.File.FullPath); return Task.FromResult(true); }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    class DeviceDisplayImpl : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        /// <summary>
        /// A fixed portrait display whatever the device does, and MainDisplayInfoChanged is never
        /// raised. KeepScreenOn only stores its value, unlike MAUI, which holds the screen on.
        /// </summary>
        public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    /// <summary>Android's named font sizes (FontSize="Large" and the like), in device-independent units.</summary>
    class FontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(Microsoft.Maui.Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            Microsoft.Maui.Controls.NamedSize.Micro => 10,
            Microsoft.Maui.Controls.NamedSize.Small => 14,
            Microsoft.Maui.Controls.NamedSize.Medium => 17,
            Microsoft.Maui.Controls.NamedSize.Large => 22,
            Microsoft.Maui.Controls.NamedSize.Title => 24,
            Microsoft.Maui.Controls.NamedSize.Caption => 12,
            _ => 14,
        };
    }

    class AppInfoImpl : IAppInfo
    {
        public string PackageName => Phone.PackageName;
        public string Name => Phone.AppName;
        public string VersionString => Phone.VersionName;
        public Version Version => Version.Parse(Phone.VersionName);
        public string BuildString => Phone.VersionCode.ToString();
        /// <summary>
        /// Prints instead of opening the app's settings screen as MAUI does.
        /// </summary>
        public void ShowSettingsUI() => Phone.Print("OPEN app settings");
        /// <summary>
        /// Always Light, unlike MAUI, which follows the device's dark-mode setting.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }
}
