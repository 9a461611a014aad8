using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

namespace CollegeLiveApp.Tests;

/// <summary>One short test a job, through the app's start on the device against the server.</summary>
public class JobTests
{
    [Fact]
    public void LaunchShowsThemedSignInThenRelaunchStaysSignedIn()
    {
        using var session = new Session();
        string screen = session.Do("show");
        Assert.Contains("== LoginPage ==", screen);
        Assert.Contains("\"City College Live\"", screen);
        Assert.Contains("Sign in with your college user name and password.", screen);
        Assert.Equal("City College", session.Stored("OrganisationName"));

        Assert.Contains("== MainPage ==", session.SignIn());
        Assert.Contains("== MainPage ==", session.Boot());
    }

    [Fact]
    public void FirstLaunchConvertsLegacySecureStorage()
    {
        using var session = new Session(boot: false);
        string token = session.Server.NewToken(session.Server.Items("Users").First());
        // What the older app left on the device: values encrypted under a keystore key.
        DeviceStandIn.Phone.Install(typeof(App).Assembly, session.Folder);
        string alias = "com.college.collegeliveapp.xamarinessentials";
        byte[] key = RandomNumberGenerator.GetBytes(32);
        var store = Java.Security.KeyStore.GetInstance("AndroidKeyStore");
        store.Load(null);
        store.SetEntry(alias, new Java.Security.KeyStore.SecretKeyEntry(new Javax.Crypto.Spec.SecretKeySpec(key, "AES")), null);
        string Encrypt(string value)
        {
            byte[] iv = RandomNumberGenerator.GetBytes(12);
            var cipher = Javax.Crypto.Cipher.GetInstance("AES/GCM/NoPadding");
            cipher.Init(Javax.Crypto.CipherMode.EncryptMode, new Javax.Crypto.Spec.SecretKeySpec(key, "AES"), new Javax.Crypto.Spec.GCMParameterSpec(128, iv));
            return Convert.ToBase64String(iv.Concat(cipher.DoFinal(Encoding.UTF8.GetBytes(value))).ToArray());
        }
        var legacy = new Dictionary<string, string>
        {
            ["AuthenticatonToken"] = token, ["WebAPIURL"] = "http://localhost:5080", ["OrganisationName"] = "City College", ["UserForenames"] = "Anna",
            ["ThemeNotificationLiveName"] = "City College Live", ["ThemePrimaryColourNL"] = "#1F4E79", ["ThemeSecondaryColourNL"] = "#2E75B6",
            ["ThemeTertiaryColourNL"] = "#C55A11", ["ThemeMenuBackground"] = "#DEEAF6", ["ThemeMainMenuTextColour"] = "#1F4E79",
        };
        string prefs = Path.Combine(session.Folder, "shared_prefs", alias + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(prefs));
        File.WriteAllText(prefs, JsonSerializer.Serialize(legacy.ToDictionary(p => p.Key, p => Encrypt(p.Value))));

        string screen = session.Boot();
        Assert.Contains("== MainPage ==", screen);
        Assert.Contains("Hi Anna!", screen);
        Assert.Equal(token, session.Stored("AuthenticatonToken"));
        Assert.Empty(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(prefs)));
    }

    [Fact]
    public void SignInShowsEachStatusMessage()
    {
        using var session = new Session();
        Assert.Contains("Please Enter a Username", session.Do("tap Login"));
        session.Do("type UserName anna");
        Assert.Contains("Please Enter a Password", session.Do("tap Login"));
        Assert.Contains("Unable to Login with the User Name and Password provided. Please contact City College who can help further.", session.SignIn("anna", "pear"));
        Assert.Contains("== MainPage ==", session.SignIn());
    }

    [Fact]
    public void SignInFromAnOutdatedAppIsRefused()
    {
        using var session = new Session(true, "--MinimumAppVersion", "9.0");
        Assert.Contains("A newer version of Notification Live is required. Please download the latest version.", session.SignIn());
    }

    [Fact]
    public void TestEnvironmentOptionSendsSignInToTheTestServer()
    {
        using var session = new Session();
        session.SignIn();
        session.Do("tap btnInfo");
        Assert.Contains("Test Environment Login Option is Activated", session.Do("tap btnTestEnvironment"));
        session.Do("tap btnLogout");
        session.Do("yes");
        session.Do("check chkUseTestEnviromnent");
        Assert.Contains("== MainPage ==", session.SignIn());
        Assert.Equal("http://localhost:5081", session.Stored("WebAPIURL"));
    }

    [Fact]
    public void ForgotPasswordSendsTheEmail()
    {
        using var session = new Session();
        Assert.DoesNotContain("txtForgotPassword", session.Do("show"));
        Assert.Contains("#txtForgotPassword", session.Do("tap btnForgotPassword"));
        session.Do("type txtForgotPassword anna.smith@example.org");
        Assert.Contains("Password sent. Please check your emails...", session.Do("tap btnForgotPasswordEmail"));
    }

    static System.Text.Json.Nodes.JsonObject Notification(Session session, int id) =>
        session.Server.Items("Notifications").First(n => (int)n["NotificationID"] == id);

    [Fact]
    public void NotificationsListBadgeSearchAndRefresh()
    {
        using var session = new Session();
        string screen = session.SignIn();
        Assert.Contains("\"Trip letter\"", screen);
        Assert.Contains("\"Parents evening\"", screen);
        Assert.DoesNotContain("Summer results", screen);
        Assert.Contains("#lblNotificationCount \"2\"", screen);

        session.Do("type SearchText TRIP");
        screen = session.Do("tap btnSearch");
        Assert.Contains("\"Trip letter\"", screen);
        Assert.DoesNotContain("Parents evening", screen);
        Assert.Contains("#lblNotificationCount \"2\"", screen);

        session.Do("type SearchText nothing like it");
        Assert.Contains("There are no Notifications to display", session.Do("tap btnSearch"));

        session.Do("type SearchText trip");
        screen = session.Do("refresh NotificationList");
        Assert.Contains("#SearchText = \"trip\"", screen);
        Assert.Contains("\"Trip letter\"", screen);
        Assert.DoesNotContain("no Notifications", screen);
    }

    [Fact]
    public void OpeningANewNotificationRecordsItAndShowsItsContent()
    {
        using var session = new Session();
        session.SignIn();
        string screen = session.Do("tap btnNewNotification");
        Assert.True((bool)Notification(session, 2)["HasOpened"]);
        Assert.Contains("The spring term starts on 5 January.", screen);
        Assert.Contains("#btnShowMore \"Show More\"", screen);
        Assert.Contains("#btnShowDownload \"Attachments (2)\"", screen);
        Assert.Contains("#lblNotificationCount \"1\"", screen);
        Assert.Single(screen.Split('\n'), line => line.Contains("New Notification Click to Open"));
    }

    [Fact]
    public void ShowMoreShowsTheHtmlAndShowLessHidesIt()
    {
        using var session = new Session();
        session.SignIn();
        session.Do("tap btnNewNotification");
        string screen = session.Do("tap btnShowMore");
        Assert.Contains("CustomWebView html", screen);
        Assert.Contains("<p>The <b>spring term</b> starts on 5 January.</p>", screen);
        Assert.Contains("#btnShowMore \"Show Less\"", screen);
        Assert.DoesNotContain("#NotificationText \"\\nThe spring term", screen);

        screen = session.Do("tap btnShowMore");
        Assert.DoesNotContain("CustomWebView", screen);
        Assert.Contains("#btnShowMore \"Show More\"", screen);
        Assert.Contains("#NotificationText \"\\nThe spring term", screen);
    }

    [Fact]
    public void ReplyWithTextAndOptionReachesTheServer()
    {
        using var session = new Session();
        session.SignIn();
        session.Do("type ReplyText Yes, Tom will come");
        session.Do("pick PickerNotificationReplyOption Not attending");
        Assert.Contains("#SendReply \"Reply Successful\" (disabled)", session.Do("tap SendReply"));
        var trip = Notification(session, 1);
        Assert.Equal("Yes, Tom will come", (string)trip["ReplyText"]);
        Assert.Equal(2, (int)trip["NotificationReplyOptionValueID"]);
    }

    [Fact]
    public void AttachmentsDownloadAFileAndOpenAUrl()
    {
        using var session = new Session();
        session.SignIn();
        session.Do("tap btnNewNotification");
        string screen = session.Do("tap btnShowDownload");
        Assert.Contains("\"Term dates (term-dates.txt)\"", screen);
        Assert.Contains("\"https://www.example.org/calendar\"", screen);

        var lines = screen.Split('\n');
        string Number(string text) => lines[Array.FindIndex(lines, l => l.Contains(text)) - 1].Trim().Split(']')[0].TrimStart('[');
        string urlButton = Number("\"https://www.example.org/calendar\"");
        screen = session.Do("tap " + Number("\"Term dates (term-dates.txt)\""));
        Assert.Contains("NOTIFICATION 0 [LowPriority] New File Download: Click to view term-dates.txt", screen);
        Assert.Equal("Spring term: 5 January to 27 March.", File.ReadAllText(Path.Combine(session.Folder, "files", "term-dates.txt")));
        Assert.Contains("VIEW content://com.college.collegeliveapp.fileprovider/files/term-dates.txt (text/plain)", session.Do("notification 0"));

        Assert.Contains("OPEN https://www.example.org/calendar", session.Do("tap " + urlButton));
    }
}
