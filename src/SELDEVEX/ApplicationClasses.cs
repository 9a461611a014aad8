/*
 * Signs a user in against the web API chosen for their organisation and caches the session data
 * the server sends back. Callers fill Login's static properties first. WebServiceLogin then clears
 * the stored token, resolves the base address from the packaged organisation list through
 * SetOrganisationWebAPIURL, and posts a WebAPILogin body. On success it writes the returned token,
 * names and theme values through SecureStorageHelper, and SetCustomerSessionVariables can later
 * refresh only the theme values.
 */
using Android.Util;
using CollegeLiveApp;
using CollegeLiveApp.PartialMethods;
using Newtonsoft.Json;
using SELDEVEX;
using System.Threading.Tasks;

namespace SELDEVEX;


public class Firebase
{
    public string NewFirebaseToken { get; set; }
    public string OldFirebaseToken { get; set; }
}


public class Login
{
    /// <summary>
    /// Static, so one set of sign-in values is shared across the app; Username, Password and
    /// OrganisationName must be assigned before WebServiceLogin, which reads them directly.
    /// </summary>
    public static string Username { get; set; }
    public static string Password { get; set; }
    public static string OrganisationName { get; set; }
    public static bool HasSelectOrganisation { get; set; }
    public static bool UseTestEnvironment { get; set; }

    /// <summary>
    /// Returns the raw response whether or not sign-in worked, so callers check IsSuccessStatusCode
    /// themselves; storage changes only on success.
    /// </summary>
    public static async Task<HttpResponseMessage> WebServiceLogin()
    {
        CollegeLiveApp.Droid.AndroidFirebaseMessaging.StoreCurrentoken();

        WebAPILogin WebAPILogin = new WebAPILogin() { Username = Username, Password = Password, FirebaseToken = await SecureStorageHelper.GetFirebaseToken() };

        //Set the Authentication token to empty
        await SecureStorageHelper.SetAuthenticatonToken(string.Empty);

        // Must run after the token is cleared and before the post, because PostRequestAsync reads
        // both the base address and the token from storage; the login request therefore goes to
        // the selected organisation with an empty token.
        SetOrganisationWebAPIURL(UseTestEnvironment);

        HttpResponseMessage Response = await WebAPIRequestHelper.PostRequestAsync("Account", "Login", WebAPILogin, true);
        if (Response.IsSuccessStatusCode)
        {
            SessionVariables SessionVariables = JsonConvert.DeserializeObject<SessionVariables>(await Response.Content.ReadAsStringAsync());
            // Awaited, unlike the setters below it, which are fire-and-forget, so the new token is
            // stored before this method returns.
            await SecureStorageHelper.SetAuthenticatonToken(SessionVariables.AuthenticatonToken);
            SecureStorageHelper.SetUserForenames(SessionVariables.UserForenames);
            SecureStorageHelper.SetThemeNotificationLiveName(SessionVariables.ThemeNotificationLiveName);
            SecureStorageHelper.SetThemeNotificationLiveLogo(SessionVariables.ThemeNotificationLiveLogo);
            SecureStorageHelper.SetThemePrimaryColourNL(SessionVariables.ThemePrimaryColourNL);
            SecureStorageHelper.SetThemeSecondaryColourNL(SessionVariables.ThemeSecondaryColourNL);
            SecureStorageHelper.SetThemeTertiaryColourNL(SessionVariables.ThemeTertiaryColourNL);
            SecureStorageHelper.SetThemeMenuBackground(SessionVariables.ThemeMenuBackground);
            SecureStorageHelper.SetThemeMainMenuTextColour(SessionVariables.ThemeMainMenuTextColour);
            SecureStorageHelper.SetStudentRef(SessionVariables.StudentRef);
            SecureStorageHelper.SetStudentFullName(SessionVariables.StudentFullName);
        }
        return Response;
    }

    /// <summary>
    /// The parameter shadows the static UseTestEnvironment property, so the value passed in picks
    /// the URL and is what gets stored.
    /// </summary>
    public static void SetOrganisationWebAPIURL(bool UseTestEnvironment)
    {
        // Blocks on the asynchronous read of the packaged OrganisationList.txt, whose content must
        // be a JSON array of OrganisationView objects.
        Stream FileStream = Task.Run(async () => await FileSystem.OpenAppPackageFileAsync("OrganisationList.txt")).Result;
        List<OrganisationView> OrganisationList = new List<OrganisationView>();
        using (var Reader = new StreamReader(FileStream, System.Text.Encoding.UTF8))
        {
            OrganisationList = JsonConvert.DeserializeObject<List<OrganisationView>>(Reader.ReadToEnd());
        }

        string WebAPIURL = string.Empty;

        // Names are matched by exact, case-sensitive string equality, and the first match wins if
        // names repeat.
        if (UseTestEnvironment)
        {
            //Get the details of the selected organisation
            WebAPIURL = OrganisationList.Where(a => a.OrganisationName == OrganisationName).FirstOrDefault().WebAPIURLTest;
        }
        else
        {
            //Get the details of the selected organisation
            WebAPIURL = OrganisationList.Where(a => a.OrganisationName == OrganisationName).FirstOrDefault().WebAPIURLLive;
        }

        // Waited on so the base address is in storage before any request built after this call
        // reads it; the test flag written next is not awaited.
        Task.Run(() => SecureStorageHelper.SetWebAPIURL(WebAPIURL)).Wait();
        SecureStorageHelper.SetUseTestEnvironment(UseTestEnvironment);
    }

    /// <summary>
    /// Always returns 0; the stored theme values are overwritten only on a success response and
    /// otherwise keep their earlier contents.
    /// </summary>
    public static async Task<int> SetCustomerSessionVariables(PageLayout LoginPage)
    {
        HttpResponseMessage Response = await WebAPIRequestHelper.GetRequestAsync("Account", "CustomerSessionVariables", null, true);
        if (Response.IsSuccessStatusCode)
        {
            SessionVariables SessionVariables = JsonConvert.DeserializeObject<SessionVariables>(await Response.Content.ReadAsStringAsync());
            SecureStorageHelper.SetThemeNotificationLiveName(SessionVariables.ThemeNotificationLiveName);
            SecureStorageHelper.SetThemeNotificationLiveLogo(SessionVariables.ThemeNotificationLiveLogo);
            SecureStorageHelper.SetThemePrimaryColourNL(SessionVariables.ThemePrimaryColourNL);
            SecureStorageHelper.SetThemeMenuBackground(SessionVariables.ThemeMenuBackground);
            SecureStorageHelper.SetThemeMainMenuTextColour(SessionVariables.ThemeMainMenuTextColour);
            SecureStorageHelper.SetThemeSecondaryColourNL(SessionVariables.ThemeSecondaryColourNL);
            SecureStorageHelper.SetThemeTertiaryColourNL(SessionVariables.ThemeTertiaryColourNL);
            SecureStorageHelper.SetThemeNotificationLiveLoginMessage(SessionVariables.ThemeNotificationLiveLoginMessage);
        }

        return 0;
    }
}

/// <summary>
/// WebServiceLogin fills only Username, Password and FirebaseToken, so UserID and UserFullName go
/// out as null in the JSON.
/// </summary>
public class WebAPILogin
{
    public string UserID { get; set; }
    public string Username { get; set; }
    public string UserFullName { get; set; }
    public string Password { get; set; }
    public string FirebaseToken { get; set; }
}


/// <summary>
/// One entry of OrganisationList.txt; SetOrganisationWebAPIURL reads only OrganisationName and the
/// two URL properties.
/// </summary>
public class OrganisationView
{
    public string OrganisationName { get; set; }
    public string AppName { get; set; }
    public string iOSBundleIdentifier { get; set; }
    public string AndroidPackageName { get; set; }
    public string WebAPIURLLive { get; set; }
    public string WebAPIURLTest { get; set; }
    public bool ShowInOrganisationList { get; set; }
    public bool ShouldBuild { get; set; }
}


class SentNotifications
{
    public DateTime LastSentDate { get; set; }
    public List<vNotificationView> Notifications { get; set; }
}
