/*
 * Runs each user-facing job end to end. Session commands such as "tap", "type", "pick", "offline"
 * and "refresh" drive the app, and each command returns a text rendering of the screen for the
 * asserts. Server data is read and seeded through session.Server, and values the app keeps on the
 * device are read through session.Stored. Each test makes its own Session, and the using statement
 * disposes it. Tests that seed server data do so before SignIn, so the app loads the changed data.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace CollegeLiveApp.Tests;

/// <summary>One short test a job, through the app's start on the device against the server.</summary>
public class JobTests
{
    /// <summary>
    /// The organisation name is already stored on the login screen, before anyone signs in. A
    /// second Boot goes straight to MainPage because the stored token survives the relaunch.
    /// </summary>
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

    /// <summary>
    /// Seeds storage in the older format before the first boot. The app must decrypt every value,
    /// move it into current storage and empty the old file.
    /// </summary>
    [Fact]
    public void FirstLaunchConvertsLegacySecureStorage()
    {
        // Boot is held back so the legacy data is in place before the app starts for the first
        // time.
        using var session = new Session(boot: false);
        // Makes a valid server token for the first user, so that the migrated session can sign in.
        string token = session.Server.NewToken(session.Server.Items("Users").First());
        // What the older app left on the device: values encrypted under a keystore key.
        DeviceStandIn.Phone.Install(typeof(App).Assembly, session.Folder);
        string alias = "com.college.collegeliveapp.xamarinessentials";
        byte[] key = RandomNumberGenerator.GetBytes(32);
        var store = Java.Security.KeyStore.GetInstance("AndroidKeyStore");
        // An AndroidKeyStore has to be loaded, here with no parameters, before entries can be set
        // on it.
        store.Load(null);
        store.SetEntry(alias, new Java.Security.KeyStore.SecretKeyEntry(new Javax.Crypto.Spec.SecretKeySpec(key, "AES")), null);
        // Encrypts with AES-GCM using a fresh 12-byte IV and a 128-bit tag. DoFinal returns the
        // ciphertext with the tag appended, so the stored base64 is the IV, then the ciphertext,
        // then the tag.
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
        // The prefs file is named after the same alias as the keystore entry, under shared_prefs
        // in the app folder.
        string prefs = Path.Combine(session.Folder, "shared_prefs", alias + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(prefs));
        File.WriteAllText(prefs, JsonSerializer.Serialize(legacy.ToDictionary(p => p.Key, p => Encrypt(p.Value))));

        // The greeting shows the migrated forename, which proves the values were decrypted and not
        // only copied.
        string screen = session.Boot();
        Assert.Contains("== MainPage ==", screen);
        Assert.Contains("Hi Anna!", screen);
        Assert.Equal(token, session.Stored("AuthenticatonToken"));
        // After migration the old file still exists but holds an empty JSON object.
        Assert.Empty(JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(prefs)));
    }

    /// <summary>
    /// The checks run in a fixed order: username, then password, then connection, then the server's
    /// rejection. Each message only appears once the earlier conditions pass.
    /// </summary>
    [Fact]
    public void SignInShowsEachStatusMessage()
    {
        using var session = new Session();
        Assert.Contains("Please Enter a Username", session.Do("tap Login"));
        session.Do("type UserName anna");
        Assert.Contains("Please Enter a Password", session.Do("tap Login"));
        session.Do("type Password apple");
        session.Do("offline");
        Assert.Contains("You have no internet connection. Please check and try to login again.", session.Do("tap Login"));
        session.Do("online");
        Assert.Contains("Unable to Login with the User Name and Password provided. Please contact City College who can help further.", session.SignIn("anna", "pear"));
        Assert.Contains("== MainPage ==", session.SignIn());
    }

    [Fact]
    public void SignInFromAnOutdatedAppIsRefused()
    {
        // The server option raises the minimum app version above the app's own 3.0.0, so sign-in
        // is refused.
        using var session = new Session(true, "--MinimumAppVersion", "9.0");
        Assert.Contains("A newer version of Notification Live is required. Please download the latest version.", session.SignIn());
    }

    /// <summary>
    /// Turning on the test environment in About only adds the option. Signing out shows the
    /// checkbox, and ticking it sends the next sign-in to port 5081, which becomes the stored URL.
    /// </summary>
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
        // The email box is hidden until the forgot-password button is tapped.
        Assert.DoesNotContain("txtForgotPassword", session.Do("show"));
        Assert.Contains("#txtForgotPassword", session.Do("tap btnForgotPassword"));
        session.Do("type txtForgotPassword anna.smith@example.org");
        Assert.Contains("Password sent. Please check your emails...", session.Do("tap btnForgotPasswordEmail"));
    }

    /// <summary>The id of the notification posted with that text.</summary>
    static string Posted(string screen, string text) =>
        System.Text.RegularExpressions.Regex.Match(screen, @"NOTIFICATION (\d+) " + System.Text.RegularExpressions.Regex.Escape(text)).Groups[1].Value is var id && id != "" ? id : throw new Xunit.Sdk.XunitException("not posted: " + text);

    /// <summary>
    /// Finds a seeded notification by id. First throws if no notification has that id.
    /// </summary>
    static System.Text.Json.Nodes.JsonObject Notification(Session session, int id) =>
        session.Server.Items("Notifications").First(n => (int)n["NotificationID"] == id);

    [Fact]
    public async Task NotificationsListBadgeSearchAndRefresh()
    {
        // Covers the notification list: the sender photo fallback, the badge count, search,
        // pull-to-refresh and a lost server.
        using var session = new Session();
        // A sender with no staff photo gets the theme logo.
        Notification(session, 1)["CreatedByUserID"] = 51;
        string screen = session.SignIn();
        Assert.NotNull(await ((StreamImageSource)((Image)session.Named("Photo")).Source).Stream(CancellationToken.None));
        Assert.Contains("\"Trip letter\"", screen);
        Assert.Contains("\"Parents evening\"", screen);
        Assert.DoesNotContain("Summer results", screen);
        // The badge counts two notifications here, matching the two shown in the list.
        Assert.Contains("#lblNotificationCount \"2\"", screen);

        // The search ignores case, and the badge keeps its count of 2 while the list is filtered.
        session.Do("type SearchText TRIP");
        screen = session.Do("tap btnSearch");
        Assert.Contains("\"Trip letter\"", screen);
        Assert.DoesNotContain("Parents evening", screen);
        Assert.Contains("#lblNotificationCount \"2\"", screen);

        session.Do("type SearchText nothing like it");
        Assert.Contains("There are no Notifications to display", session.Do("tap btnSearch"));

        session.Do("type SearchText trip");
        // A refresh keeps the typed search text and applies it again to the reloaded list.
        screen = session.Do("refresh NotificationList");
        Assert.Contains("#SearchText = \"trip\"", screen);
        Assert.Contains("\"Trip letter\"", screen);
        Assert.DoesNotContain("no Notifications", screen);

        // The server goes away: the list stops loading and shows no data.
        session.Dispose();
        screen = session.Do("refresh NotificationList");
        Assert.Contains("There are no Notifications to display", screen);
        Assert.DoesNotContain("(busy)", screen);
    }

    [Fact]
    public void OpeningANewNotificationRecordsItAndShowsItsContent()
    {
        // Opening notification 2 marks it opened on the server and drops the badge from 2 to 1.
        // One banner line remains, for the other notification still unopened.
        using var session = new Session();
        session.SignIn();
        string screen = session.Do("tap btnNewNotification");
        Assert.True((bool)Notification(session, 2)["HasOpened"]);
        Assert.Contains("The spring term starts on 5 January.", screen);
        Assert.Contains("#btnShowMore \"Show More\"", screen);
        // The attachment button shows its count, here 2.
        Assert.Contains("#btnShowDownload \"Attachments (2)\"", screen);
        Assert.Contains("#lblNotificationCount \"1\"", screen);
        Assert.Single(screen.Split('\n'), line => line.Contains("New Notification Click to Open"));
    }

    [Fact]
    public void ShowMoreShowsTheHtmlAndShowLessHidesIt()
    {
        // Show More swaps the plain text for the HTML in a web view, and tapping again swaps it
        // back. The button label follows each change.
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
        // After a successful reply the send button is disabled and relabelled.
        Assert.Contains("#SendReply \"Reply Successful\" (disabled)", session.Do("tap SendReply"));
        var trip = Notification(session, 1);
        Assert.Equal("Yes, Tom will come", (string)trip["ReplyText"]);
        // The option "Not attending" is saved as value id 2.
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

        // Each attachment has a row of its own.
        Assert.Equal(new[] { 0, 1 }, DeviceStandIn.Phone.Elements.OfType<Label>().Where(l => l.Text is "Term dates (term-dates.txt)" or "https://www.example.org/calendar").Select(Grid.GetRow));

        var lines = screen.Split('\n');
        // Each element's number is printed on the line before its text, as "[n]" at the start of
        // that line. For example, a previous line "  [12] Button" gives "12".
        string Number(string text) => lines[Array.FindIndex(lines, l => l.Contains(text)) - 1].Trim().Split(']')[0].TrimStart('[');
        // The URL button's number is read now, while its line is still on this screen, because the
        // tap below changes the screen.
        string urlButton = Number("\"https://www.example.org/calendar\"");
        screen = session.Do("tap " + Number("\"Term dates (term-dates.txt)\""));
        // A finished download posts a low-priority notification. Its id is kept so the test can
        // tap that notification.
        string id = Posted(screen, "[LowPriority] New File Download: Click to view term-dates.txt");
        Assert.Equal("Spring term: 5 January to 27 March.", File.ReadAllText(Path.Combine(session.Folder, "files", "term-dates.txt")));
        // Tapping the notification opens the saved file through the file provider URI as
        // text/plain.
        Assert.Contains("VIEW content://com.college.collegeliveapp.fileprovider/files/term-dates.txt (text/plain)", session.Do("notification " + id));

        Assert.Contains("OPEN https://www.example.org/calendar", session.Do("tap " + urlButton));
    }

    [Fact]
    public void MenuTilesSearchAndTheirPages()
    {
        // Signed out, the menu shows a notice and hides Timetable, but the Student Info pages
        // still open.
        using var session = new Session();
        string screen = session.Do("tap btnMainMenu");
        Assert.Contains("You are not currently logged in.", screen);
        Assert.Contains("\"Student Info\"", screen);
        Assert.DoesNotContain("Timetable", screen);
        session.Do("tap Student Info");
        Assert.Contains("OPEN https://www.example.org/College", session.Do("tap College Website"));

        session.Do("tap btnLogin");
        session.SignIn();
        screen = session.Do("tap btnMainMenu");
        Assert.DoesNotContain("You are not currently logged in.", screen);
        Assert.Contains("\"Timetable\"", screen);
        Assert.Contains("Student: Tom Smith", screen);

        // The upper-case search finds Forms, so matching ignores case and is not on the tile name
        // alone.
        session.Do("type SearchMenu ABSENCE");
        screen = session.Do("tap btnSearch");
        Assert.Contains("\"Forms\"", screen);
        Assert.DoesNotContain("Timetable", screen);

        screen = session.Do("tap Forms");
        Assert.Contains("== CustomPage ==", screen);
        // The custom page title carries the selected student's name.
        Assert.Contains("#lblPageName \"Forms for Tom Smith\"", screen);
    }

    [Fact]
    public void DashboardPagesShowSubMenusLabelsAndGrids()
    {
        // Adds awkward data to the seeded server before sign-in: an action section with no action
        // type and a grid row with a null String1. The pages must still render with both.
        using var session = new Session();
        // An action section with no action type, and a lesson with no subject.
        session.Server.List("DashboardSections").Insert(0, System.Text.Json.Nodes.JsonNode.Parse(
            "{\"DashboardSectionEnabled\": true, \"ShowOnPageLoad\": true, \"DashboardSectionID\": 30, \"DashboardID\": 3, \"DashboardSectionTypeID\": 11, \"DashboardSectionName\": \"Coming soon\"}"));
        session.Server.Items("DashboardSections").First(s => (int)s["DashboardSectionID"] == 31)["GridRows"].AsArray().Add(System.Text.Json.Nodes.JsonNode.Parse(
            "{\"StudentRef\": \"S1001\", \"String1\": null, \"String2\": \"Friday\", \"String3\": \"Tutor time\", \"String4\": \"#FFF2CC\"}"));
        session.SignIn();
        session.Do("tap btnMainMenu");
        string screen = session.Do("tap Timetable");
        Assert.Contains("<h3>Week 1</h3><p>Maths on Monday</p>", screen);
        Assert.Contains("url \"\\nBring your ID card every day.\"", screen);

        session.Do("tap Back to Main Menu");
        screen = session.Do("tap Student Info");
        Assert.Contains("\"Back to Main Menu\"", screen);
        Assert.Contains("<p>Welcome to student information.</p>", screen);
        Assert.Contains("\"Attendance\"", screen);
        Assert.Contains("\"Attendance Detail\"", screen);

        screen = session.Do("tap Attendance");
        Assert.Contains("\"Back to Student Info Menu\"", screen);
        Assert.Contains("\"Attendance Detail\"", screen);
        Assert.Contains("You are viewing student 'Tom Smith'.", screen);
        Assert.Contains("\"Day: Monday\"", screen);
        Assert.Contains("\"English\"", screen);
        Assert.Contains("Button \"Show Attendance summary\"", screen);
        Assert.DoesNotContain("96%", screen);
        // On the Attendance page, the sub-menu tiles come after the dashboard sections in the
        // screen text.
        Assert.True(screen.IndexOf("Label \"Attendance Detail\"") > screen.IndexOf("Show Attendance summary"), "sub-menu tiles follow the sections");

        // The summary value is hidden until its button is tapped.
        Assert.Contains("\"96%\"", session.Do("tap Show Attendance summary"));

        // session.Number finds an element by its text, so pickers can be driven by their
        // placeholder. The day filter and the subject filter combine.
        session.Do($"pick {session.Number("Day Search...")} Day: Monday");
        screen = session.Do("tap Search");
        Assert.Contains("\"Science\"", screen);
        Assert.DoesNotContain("\"English\"", screen);
        session.Do($"pick {session.Number("Subject Search...")} Maths");
        screen = session.Do("tap Search");
        Assert.Contains("\"Maths\"", screen);
        Assert.DoesNotContain("\"Science\"", screen);
        session.Do($"pick {session.Number("Day Search...")} Clear Filter");

        session.Do($"pick {session.Number("Subject Search...")} Clear Filter");
        // With both pickers cleared, the free-text search "lab" shows Science and not Maths.
        session.Do($"type {session.Number("Search All Data")} lab");
        screen = session.Do("tap Search");
        Assert.Contains("\"Science\"", screen);
        Assert.DoesNotContain("\"Maths\"", screen);
    }

    [Fact]
    public void ActionFormChecksRequiredFieldsSavesAndStopsAtTheLimit()
    {
        using var session = new Session();
        // The box's default is set to "false" before sign-in, which is why ActionTabB1 is saved as
        // "false".
        session.Server.Items("ActionTypes").Single()["Items"].AsArray().Single(i => (string)i["Label"] == "Parent aware")["Default"] = "false";
        session.SignIn();
        session.Do("tap btnMainMenu");
        session.Do("tap Forms");
        session.Do("offline");
        // Submitting offline fails and relabels the button. Later taps go through the relabelled
        // button.
        Assert.Matches("(?m)Button \"Submitted Unsuccessfully\"$", session.Do("tap Submit"));
        session.Do("online");
        // A missing required field blocks the save with a "Required" message.
        Assert.Contains("Required: Reason\\nPlease fill in the required fields", session.Do("tap Submitted Unsuccessfully"));
        session.Do($"pick {session.Number("Illness | Appointment")} Appointment");
        session.Do($"select {session.Number("Multiple select")} Maths");
        // A missing recommended field only warns the first time; pressing again saves, as the next
        // line shows.
        Assert.Contains("Recommended: Details\\nIf you still wish to save then press the button again.", session.Do("tap Submitted Unsuccessfully"));
        Assert.Contains("\"Submitted Successfully\"", session.Do("tap Submitted Unsuccessfully"));
        var saved = session.Server.Items("Actions").Single();
        Assert.Equal("Appointment", (string)saved["ActionTabA1"]);
        // The date and time fields are saved with their starting values, today's date and 09:30,
        // as they were not changed.
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), (string)saved["ActionTabA3"]);
        Assert.Equal("09:30", (string)saved["ActionTabA4"]);
        Assert.Equal("Maths", (string)saved["ActionTabA5"]);
        Assert.Equal("false", (string)saved["ActionTabB1"]);

        string screen = session.Do("refresh RefreshView");
        Assert.Contains("\"Existing Absence Request - 1\"", screen);
        Assert.Contains("= \"Appointment\"", screen);
        session.Do($"type {session.Number("Editor")} Dentist");
        session.Do($"pick {session.Number("Illness | Appointment")} Appointment");
        session.Do("tap Submit");
        screen = session.Do("refresh RefreshView");
        // After a second request the limit of 2 per 7 days is reached. The form then shows the
        // limit message in place of a new entry.
        Assert.Contains("You cannot add another Absence Request - The maximum is 2 Per 7 Day(s)", screen);
        Assert.Contains("\"Existing Absence Request - 2\"", screen);
    }

    [Fact]
    public void AnonymousActionIsKeptOnTheDevice()
    {
        // Signed out, a submission goes nowhere near the server's saved actions. It is kept in the
        // device's stored AnonymousActionList and still counts as an existing request.
        using var session = new Session();
        session.Do("tap btnMainMenu");
        session.Do("tap Forms");
        session.Do($"pick {session.Number("Illness | Appointment")} Illness");
        session.Do($"type {session.Number("Editor")} Flu");
        Assert.Contains("\"Submitted Successfully\"", session.Do("tap Submit"));
        // No action on the server carries a CreatedByUserID.
        Assert.DoesNotContain(session.Server.Items("Actions"), a => a["CreatedByUserID"] != null);
        Assert.Contains("\"Flu\"", session.Stored("AnonymousActionList"));
        Assert.Contains("\"Existing Absence Request - 1\"", session.Do("refresh RefreshView"));
    }

    [Fact]
    public void EditableSectionSavesAddsAndDeletesRecords()
    {
        // Changes template 2 before sign-in: the Verified box defaults to unticked, and a
        // multi-select Subjects input is added. Record 2 then holds a subject that is not in its
        // list.
        using var session = new Session();
        // A new record's box starts unticked, and a list of subjects holds one that has gone.
        var achievements = session.Server.Items("EditableTemplates").First(t => (int)t["TemplateID"] == 2)["Inputs"].AsArray();
        achievements.Single(i => (string)i["Label"] == "Verified")["Default"] = "false";
        achievements.Add(System.Text.Json.Nodes.JsonNode.Parse("{\"Number\": 4, \"Label\": \"Subjects\", \"ControlType\": \"DropDownListMultiSelect\", \"ListID\": 2}"));
        session.Server.Items("EditableRecords").First(r => (int)r["ID"] == 2)["Input4"] = "Maths|Drama";
        session.SignIn();
        session.Do("tap btnMainMenu");
        session.Do("tap Forms");
        // An input is numbered one after its label. For a label at 14 the input is 15, and nth
        // picks among repeated labels.
        string Field(string label, int nth = 0) => (int.Parse(session.Number($"Label \"{label}\"", nth)) + 1).ToString();
        Assert.Contains("Picker \"Select An Option...\" = \"Parent\" of [Parent | Guardian | ]", session.Do("show"));
        Assert.Contains("DatePicker = 2026-10-01", session.Do("show"));
        // Clearing a required field blocks the save, and the server record keeps its old name.
        session.Do($"type {Field("Contact name")} ");
        string screen = session.Do($"tap {session.Number("\"Save\"")}");
        Assert.Contains("\"Saved Unsuccessfully\"", screen);
        Assert.Contains("Required: Contact name", screen);
        var contact = session.Server.Items("EditableRecords").First(r => (int)r["ID"] == 1);
        Assert.Equal("Jane Smith", (string)contact["Input1"]);

        session.Do($"type {Field("Contact name")} John Smith");
        session.Do($"type {Field("Phone")} ");
        screen = session.Do($"tap {session.Number("Saved Unsuccessfully")}");
        Assert.Contains("Recommended: Phone", screen);
        // The name is saved even though the phone warning is shown.
        Assert.Equal("John Smith", (string)contact["Input1"]);

        session.Do($"type {Field("Phone")} 07700 900000");
        screen = session.Do($"tap {session.Number("\"Saved Successfully\"")}");
        Assert.DoesNotContain("Recommended: Phone", screen);
        Assert.Equal("07700 900000", (string)contact["Input3"]);

        // Record 2 shows only Maths as selected, without the stored Drama. Selecting English adds
        // to the selection and keeps Maths.
        Assert.Contains("(Multiple select, selected: Maths, English)", session.Do($"select {session.Number("selected: Maths")} English"));

        session.Do("tap Add New Record");
        session.Do($"type {Field("Achievement")} Chess club");
        session.Do($"tap {session.Number("\"Save\"")}");
        // The added record carries the student's id, 1001, and the unticked default stored as
        // "false".
        Assert.Contains(session.Server.Items("EditableRecords"), r => (string)r["Input1"] == "Chess club" && (int)r["StudentID"] == 1001 && (string)r["Input3"] == "false");

        // nth 1 picks the second Delete button, which belongs to record 2. Answering no keeps the
        // record; answering yes removes it from the screen and from the server.
        screen = session.Do($"tap {session.Number("\"Delete\"", 1)}");
        Assert.Contains("ALERT Delete Record: Are you sure you wish to delete this record?", screen);
        Assert.Contains("\"Maths award\"", session.Do("no"));
        Assert.Contains(session.Server.Items("EditableRecords"), r => (int)r["ID"] == 2);
        session.Do($"tap {session.Number("\"Delete\"", 1)}");
        Assert.DoesNotContain("\"Maths award\"", session.Do("yes"));
        Assert.DoesNotContain(session.Server.Items("EditableRecords"), r => (int)r["ID"] == 2);

        // With no records left, each Add gives a new card.
        foreach (var record in session.Server.Items("EditableRecords").Where(r => (int)r["TemplateID"] == 2).ToList()) session.Server.List("EditableRecords").Remove(record);
        Assert.Contains("The Section Contains no Data", session.Do("refresh RefreshView"));
        session.Do("tap Add New Record");
        // Each tap of Add New Record adds one more card, so two taps give two Achievement labels.
        Assert.Equal(2, session.Do("tap Add New Record").Split('\n').Count(l => l.Contains("Label \"Achievement\"")));
    }

    [Fact]
    public void AcademicYearAndStudentChoiceIsStoredAndSent()
    {
        // This user can choose between two students, so the year page offers both a student picker
        // and a year picker.
        using var session = new Session();
        session.SignIn("ben", "banana");
        // The previous year is built from the first part of the current code minus one. For
        // example, "10/11" gives "9/10".
        string current = SELDEVEX.CodeLibrary.GetCurrentAcademicYearCode();
        int start = int.Parse(current.Split('/')[0]) - 1;
        string previous = $"{start}/{start + 1}";
        string screen = session.Do("tap btnAcademicYear");
        Assert.Contains($"= \"{current}\" of [{previous} | {current}]", screen);
        Assert.Contains("[Lucy Jones | Max Jones]", screen);
        session.Do("pick PickerStudentUser Max Jones");
        session.Do("pick PickerAcademicYear " + previous);
        // The chosen year has no notifications, and the chosen student's ref is the one stored.
        screen = session.Do("tap btnUpdateAcademicYear");
        Assert.Contains($"#btnAcademicYear \"{previous}\"", screen);
        Assert.Contains("There are no Notifications to display", screen);
        Assert.Equal("S2002", session.Stored("StudentRef"));

        session.Do("tap btnMainMenu");
        session.Do("tap Student Info");
        screen = session.Do("tap Attendance");
        // Pages show the chosen student and year, and the grid data follows the chosen year.
        Assert.Contains($"You are viewing student 'Max Jones'. Please click the '{previous}' button below", screen);
        Assert.Contains("\"History\"", screen);
        Assert.DoesNotContain("\"Art\"", screen);

        // With no years to choose from, the update still saves, as the current year.
        session.Do("offline");
        session.Do("tap btnAcademicYear");
        Assert.Contains("== MainPage ==", session.Do("tap btnUpdateAcademicYear"));
        Assert.Equal("", session.Stored("AcademicYearCode"));
    }

    [Fact]
    public void AboutShowsTheAppAndTheLastError()
    {
        // The About page shows the theme name, the version and a link button. Last error stays
        // empty until a push message arrives.
        using var session = new Session();
        session.SignIn();
        string screen = session.Do("tap btnInfo");
        Assert.Contains("\"About the City College Live App\"", screen);
        Assert.Contains("#lblVersionNumber \"v3.0.0\"", screen);
        Assert.Contains("brought to you by City College in conjunction", screen);
        Assert.Contains("#btnTestEnvironment \"Activate 'Use Test Environment' Login Option\"", screen);
        Assert.Contains("OPEN https://www.brightline-software.example", session.Do("tap btnTorreVan"));
        Assert.Contains("#lblLastError \"There is no error to show.\"", session.Do("tap btnViewLastError"));

        session.Do("push Trip|Coach leaves at 9");
        session.Do("tap btnInfo");
        // After a push message, the last error holds an exception text built from the message
        // title and body.
        Assert.Contains("System.Exception: Title: Trip, Body: Coach leaves at 9", session.Do("tap btnViewLastError"));
    }

    [Fact]
    public void PageBarThemeButtonsAndProblemBanners()
    {
        using var session = new Session();
        string screen = session.SignIn();
        // The top bar takes the stored menu background colour, and the info button takes the
        // secondary colour.
        Assert.Equal(Color.FromArgb("#DEEAF6"), ((Grid)session.Named("GridTopBar")).BackgroundColor);
        Assert.Equal(Color.FromArgb("#2E75B6"), ((ImageButton)session.Named("btnInfo")).BackgroundColor);
        Assert.IsType<StreamImageSource>(((Image)session.Named("NotificationLiveLogo")).Source);
        Assert.Contains("#WelcomeMessage \"Hi Anna!\"", screen);
        Assert.Contains($"#btnAcademicYear \"{SELDEVEX.CodeLibrary.GetCurrentAcademicYearCode()}\"", screen);
        // Once signed in, the page bar shows no login button.
        Assert.DoesNotContain("btnLogin", screen);

        Assert.Contains("== AcademicYearPage ==", session.Do("tap btnAcademicYear"));
        Assert.Contains("== MenuPage ==", session.Do("tap btnMainMenu"));
        Assert.Contains("== AboutPage ==", session.Do("tap btnInfo"));
        Assert.Contains("== MainPage ==", session.Do("tap FrameNotification"));

        // A search made while offline stores the connection problem, and About then shows it.
        session.Do("offline");
        session.Do("tap btnSearch");
        Assert.Contains("#lblConnectionProblem \"There was a connection error with the server: You have no internet connection.\"", session.Do("tap btnInfo"));
    }

    [Fact]
    public void LogOutAsksThenSignsOut()
    {
        using var session = new Session();
        session.SignIn();
        var anna = session.Server.Items("Users").First();
        string device = DeviceStandIn.Phone.FirebaseToken();
        // Sign-in registered this device's Firebase token on the user. Confirming the log-out
        // removes it again and clears the stored token, so the next boot lands on the login page.
        Assert.Contains(anna["FirebaseTokens"].AsArray(), t => (string)t == device);

        Assert.Contains("ALERT Log Out: Are you sure you wish to log out of the App?", session.Do("tap btnLogout"));
        Assert.Contains("== MainPage ==", session.Do("no"));
        session.Do("tap btnLogout");
        string screen = session.Do("yes");
        Assert.Contains("== LoginPage ==", screen);
        Assert.DoesNotContain(anna["FirebaseTokens"].AsArray(), t => (string)t == device);
        Assert.Equal("", session.Stored("AuthenticatonToken"));
        Assert.Contains("== LoginPage ==", session.Boot());
    }

    [Fact]
    public void PushTokensAndMessagesFollowSignIn()
    {
        using var session = new Session();
        // At launch the notification permission request is printed as granted. A push that arrives
        // before sign-in posts nothing.
        Assert.Contains("PERMISSION android.permission.POST_NOTIFICATIONS: granted", session.Printed);
        Assert.DoesNotContain("NOTIFICATION", session.Do("push Hidden|Not signed in"));

        session.SignIn();
        var tokens = session.Server.Items("Users").First()["FirebaseTokens"].AsArray();
        string old = DeviceStandIn.Phone.FirebaseToken();
        // A token refresh replaces the old token on the server with the new one and also stores
        // the new one on the device.
        string screen = session.Do("token");
        string fresh = DeviceStandIn.Phone.FirebaseToken();
        Assert.Contains(tokens, t => (string)t == fresh);
        Assert.DoesNotContain(tokens, t => (string)t == old);
        Assert.Equal(fresh, session.Stored("FirebaseToken"));

        string trip = Posted(session.Do("push Trip|Coach leaves at 9"), "[HighPriority] Trip: Coach leaves at 9");
        string lunch = Posted(session.Do("push Lunch|Bring a packed lunch"), "[HighPriority] Lunch: Bring a packed lunch");
        // Each push gets its own notification id. Tapping one opens MainActivity with that push's
        // title and message.
        Assert.NotEqual(trip, lunch);
        Assert.Contains("OPEN app MainActivity: title=Trip, message=Coach leaves at 9", session.Do("notification " + trip));
        Assert.Contains("OPEN app MainActivity: title=Lunch, message=Bring a packed lunch", session.Do("notification " + lunch));
        // A data-only message has no notification part: nothing is shown.
        new CollegeLiveApp.Droid.AndroidFirebaseMessaging().OnMessageReceived(new Firebase.Messaging.RemoteMessage(null, null));
        Assert.DoesNotContain("NOTIFICATION", session.Do("show"));

        // A token refresh made offline cannot reach the server, and About then shows the push
        // warning.
        session.Do("offline");
        session.Do("token");
        session.Do("online");
        Assert.Contains("A problem has occurred which may prevent you from receiving push notifications", session.Do("tap btnInfo"));
    }
}
