// Stand-in for the Android device the app runs on: its folder (what Android keeps for an installed
// app), its API level, the app package's identity and manifest, its UI thread, and what it prints.
// Not a real device.
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public static partial class Phone
    {
        public static string DataFolder { get; private set; }
        public static int ApiLevel { get; private set; } = 34;
        public static Assembly AppAssembly { get; private set; }
        public static string PackageName => Metadata("ApplicationId");
        public static string AppName => Metadata("ApplicationTitle");
        public static string VersionName => Metadata("ApplicationDisplayVersion");
        public static int VersionCode => int.Parse(Metadata("ApplicationVersion"));
        public static string RawFolder => Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "Resources", "Raw");
        public static AppManifest Manifest { get; private set; }
        public static bool Online { get; set; } = true;
        public static Microsoft.Maui.Controls.Window Window { get; internal set; }
        public static Android.App.NotificationManager NotificationManager { get; private set; }
        public static UiThread UI { get; private set; }

        /// <summary>Where printed lines go; the console by default.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        public static void Print(string line) => Output(line);

        static string Metadata(string key) =>
            AppAssembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;

        internal static string FilePath(string name) => Path.Combine(DataFolder, name);

        /// <summary>Installs the app package into the device folder (made if new) and starts the UI thread.</summary>
        public static void Install(Assembly appAssembly, string dataFolder, int apiLevel = 34)
        {
            AppAssembly = appAssembly;
            DataFolder = Path.GetFullPath(dataFolder);
            ApiLevel = apiLevel;
            Directory.CreateDirectory(Path.Combine(DataFolder, "files"));
            Manifest = new AppManifest(Path.Combine(Path.GetDirectoryName(appAssembly.Location), "Platforms", "Android"), PackageName);
            NotificationManager = new Android.App.NotificationManager();
            Online = true;
            UI = new UiThread();
        }

        /// <summary>An exception the UI thread did not catch reaches the app's AppDomain handlers, as on Android.</summary>
        internal static void RaiseUnhandled(Exception exception) =>
            (typeof(AppContext).GetField("UnhandledException", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as UnhandledExceptionEventHandler)
                ?.Invoke(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(exception, true));

        public static HashSet<string> GrantedPermissions() =>
            File.Exists(FilePath("permissions.json")) ? JsonSerializer.Deserialize<HashSet<string>>(File.ReadAllText(FilePath("permissions.json"))) : new();

        public static void GrantPermission(string permission)
        {
            var granted = GrantedPermissions();
            granted.Add(permission);
            File.WriteAllText(FilePath("permissions.json"), JsonSerializer.Serialize(granted));
        }

        /// <summary>The device's Firebase registration token: made on first use, kept until a new one is given.</summary>
        public static string FirebaseToken()
        {
            if (!File.Exists(FilePath("firebase_token.txt"))) NewFirebaseToken();
            return File.ReadAllText(FilePath("firebase_token.txt"));
        }

        internal static string NewFirebaseToken()
        {
            string token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
            File.WriteAllText(FilePath("firebase_token.txt"), token);
            return token;
        }
    }

    /// <summary>The app's AndroidManifest.xml and the file-provider paths it names.</summary>
    public class AppManifest
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        readonly XDocument document;
        readonly string folder, packageName;

        public AppManifest(string folder, string packageName)
        {
            this.folder = folder;
            this.packageName = packageName;
            document = XDocument.Load(Path.Combine(folder, "AndroidManifest.xml"));
        }

        public bool DeclaresPermission(string permission) =>
            document.Root.Elements("uses-permission").Any(e => (string)e.Attribute(A + "name") == permission);

        /// <summary>Each (name, root folder) of the provider whose authority is given; none if undeclared.</summary>
        public IEnumerable<(string Name, string Root)> FileProviderPaths(string authority)
        {
            var provider = document.Descendants("provider")
                .FirstOrDefault(p => ((string)p.Attribute(A + "authorities"))?.Replace("${applicationId}", packageName) == authority);
            if (provider == null) yield break;
            string resource = (string)provider.Descendants("meta-data").First().Attribute(A + "resource");
            var paths = XDocument.Load(Path.Combine(folder, "Resources", resource.TrimStart('@') + ".xml"));
            foreach (var path in paths.Root.Elements())
            {
                string root = path.Name.LocalName switch
                {
                    "files-path" => Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                    "external-path" => Path.Combine(Phone.DataFolder, "storage", "emulated", "0"),
                    _ => null,
                };
                if (root != null)
                    yield return ((string)path.Attribute("name"), Path.GetFullPath(Path.Combine(root, (string)path.Attribute("path") ?? ".")));
            }
        }
    }
}
