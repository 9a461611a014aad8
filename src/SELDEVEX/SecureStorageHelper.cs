/*
 * Wraps the platform SecureStorage key-value store with one setter and one getter per value, each
 * pair using a fixed string key. Every method catches and discards any exception: a failed setter
 * does nothing, and a failed getter falls back to an empty string, 0, false or null. Values that
 * are not strings are turned into text before they are stored: ints and bools through ToString,
 * the logo as Base64 and the action list as JSON. The getters parse them back. Setters declared as
 * returning Task can be awaited; the async void ones cannot, so their write may still be in
 * progress when the caller moves on.
 */
using CollegeLiveApp;
using Newtonsoft.Json;

namespace SELDEVEX;

/// <summary>
/// All members are static; values are shared through the device store, not through instance state,
/// so they remain available across app restarts.
/// </summary>
public class SecureStorageHelper
{
    // Method to store the AuthenticatonToken
    public static async Task SetAuthenticatonToken(string AuthenticatonToken)
    {
        // A failed write is dropped without any signal, so the caller cannot tell that the token
        // was not saved.
        try
        {
            await SecureStorage.SetAsync("AuthenticatonToken", AuthenticatonToken);
        }
        catch (Exception Ex)
        {
        }
    }

    // Method to retrieve the AuthenticatonToken
    public static async Task<string> GetAuthenticatonToken()
    {
        try
        {
            // SecureStorage returns null for a key that was never set, so callers can get null
            // here as well as the empty string used on failure.
            return await SecureStorage.GetAsync("AuthenticatonToken");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns Task so StoreConnectionProblem can await it; CheckInternetConnection calls it
    /// without awaiting.
    /// </summary>
    public static async Task SetConnectionProblem(string ConnectionProblem)
    {
        try
        {
            await SecureStorage.SetAsync("ConnectionProblem", ConnectionProblem);
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// Cleared to an empty string after each successful request through WebAPIRequestHelper, and
    /// null if nothing was ever stored.
    /// </summary>
    public static async Task<string> GetConnectionProblem()
    {
        try
        {
            return await SecureStorage.GetAsync("ConnectionProblem");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Declared async void, so the call returns at the first await, and a read issued straight
    /// afterwards may still see the old value.
    /// </summary>
    public static async void SetPermanentProblem(string PermanentProblem)
    {
        try
        {
            await SecureStorage.SetAsync("PermanentProblem", PermanentProblem);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetPermanentProblem()
    {
        try
        {
            return await SecureStorage.GetAsync("PermanentProblem");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Base address that every request path is appended to, so it must be set, and the write
    /// awaited, before the first request is sent.
    /// </summary>
    public static async Task SetWebAPIURL(string WebAPIURL)
    {
        try
        {
            await SecureStorage.SetAsync("WebAPIURL", WebAPIURL);
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// WebAPIRequestHelper puts this value in front of every request path, so a missing value
    /// leaves the address starting with /api/.
    /// </summary>
    public static async Task<string> GetWebAPIURL()
    {
        try
        {
            return await SecureStorage.GetAsync("WebAPIURL");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Fire-and-forget like most setters here; callers that read the name back right away can get
    /// the previous value.
    /// </summary>
    public static async void SetOrganisationName(string OrganisationName)
    {
        try
        {
            await SecureStorage.SetAsync("OrganisationName", OrganisationName);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetOrganisationName()
    {
        try
        {
            return await SecureStorage.GetAsync("OrganisationName");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    public static async void SetUserForenames(string UserForenames)
    {
        try
        {
            await SecureStorage.SetAsync("UserForenames", UserForenames);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetUserForenames()
    {
        try
        {
            return await SecureStorage.GetAsync("UserForenames");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }




    public static async void SetThemeNotificationLiveName(string ThemeNotificationLiveName)
    {
        try
        {
            await SecureStorage.SetAsync("ThemeNotificationLiveName", ThemeNotificationLiveName);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemeNotificationLiveName()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemeNotificationLiveName");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }



    /// <summary>
    /// A null logo is stored as an empty string, and FromBase64String of an empty string gives a
    /// zero-length array, so the getter returns an empty array for it, not null.
    /// </summary>
    public static async void SetThemeNotificationLiveLogo(byte[] ThemeNotificationLiveLogo)
    {
        try
        {
            if (ThemeNotificationLiveLogo == null)
            {
                await SecureStorage.SetAsync("ThemeNotificationLiveLogo", string.Empty);
            }
            else
            {
                await SecureStorage.SetAsync("ThemeNotificationLiveLogo", Convert.ToBase64String(ThemeNotificationLiveLogo));
            }
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// Null comes back only when the read or the decode throws, for example when the key was never
    /// set and FromBase64String receives null.
    /// </summary>
    public static async Task<byte[]> GetThemeNotificationLiveLogo()
    {
        try
        {
            return Convert.FromBase64String(await SecureStorage.GetAsync("ThemeNotificationLiveLogo"));
        }
        catch (Exception Ex)
        {
            return null;
        }
    }


    public static async void SetThemePrimaryColourNL(string ThemePrimaryColourNL)
    {
        try
        {
            await SecureStorage.SetAsync("ThemePrimaryColourNL", ThemePrimaryColourNL);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemePrimaryColourNL()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemePrimaryColourNL");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    public static async void SetThemeSecondaryColourNL(string ThemeSecondaryColourNL)
    {
        try
        {
            await SecureStorage.SetAsync("ThemeSecondaryColourNL", ThemeSecondaryColourNL);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemeSecondaryColourNL()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemeSecondaryColourNL");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    public static async void SetThemeTertiaryColourNL(string ThemeTertiaryColourNL)
    {
        try
        {
            await SecureStorage.SetAsync("ThemeTertiaryColourNL", ThemeTertiaryColourNL);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemeTertiaryColourNL()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemeTertiaryColourNL");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }


    public static async void SetThemeMenuBackground(string ThemeMenuBackground)
    {
        try
        {
            await SecureStorage.SetAsync("ThemeMenuBackground", ThemeMenuBackground);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemeMenuBackground()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemeMenuBackground");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }


    public static async void SetThemeMainMenuTextColour(string ThemeMainMenuTextColour)
    {
        try
        {
            await SecureStorage.SetAsync("ThemeMainMenuTextColour", ThemeMainMenuTextColour);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemeMainMenuTextColour()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemeMainMenuTextColour");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }


    public static async void SetThemeNotificationLiveLoginMessage(string ThemeNotificationLiveLoginMessage)
    {
        try
        {
            await SecureStorage.SetAsync("ThemeNotificationLiveLoginMessage", ThemeNotificationLiveLoginMessage);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetThemeNotificationLiveLoginMessage()
    {
        try
        {
            return await SecureStorage.GetAsync("ThemeNotificationLiveLoginMessage");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Stored as decimal text, so 7 becomes "7".
    /// </summary>
    public static async void SetAcademicYearID(int AcademicYearID)
    {
        try
        {
            await SecureStorage.SetAsync("AcademicYearID", AcademicYearID.ToString());
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// int.Parse throws on a missing key (null) or on non-numeric text, and the catch turns that
    /// into 0, which WebAPIRequestHelper then sends as the AcademicYearID header.
    /// </summary>
    public static async Task<int> GetAcademicYearID()
    {
        try
        {
            return int.Parse(await SecureStorage.GetAsync("AcademicYearID"));
        }
        catch (Exception Ex)
        {
            return 0;
        }
    }

    public static async void SetAcademicYearCode(string AcademicYearCode)
    {
        try
        {
            await SecureStorage.SetAsync("AcademicYearCode", AcademicYearCode);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetAcademicYearCode()
    {
        try
        {
            return await SecureStorage.GetAsync("AcademicYearCode");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }

    public static async void SetNotificationUnopened(int NotificationUnopened)
    {
        try
        {
            await SecureStorage.SetAsync("NotificationUnopened", NotificationUnopened.ToString());
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// Parsed the same way as GetAcademicYearID, so a count that was never stored reads as 0.
    /// </summary>
    public static async Task<int> GetNotificationUnopened()
    {
        try
        {
            return int.Parse(await SecureStorage.GetAsync("NotificationUnopened"));
        }
        catch (Exception Ex)
        {
            return 0;
        }
    }



    /// <summary>
    /// Serialized with Newtonsoft defaults; passing null stores the text "null", which the getter
    /// turns back into a null list.
    /// </summary>
    public static async void SetAnonymousActionList(List<vActionView> Actions)
    {
        try
        {
            await SecureStorage.SetAsync("AnonymousActionList", JsonConvert.SerializeObject(Actions));
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// Gives an empty list when nothing or an empty string is stored, the deserialized list
    /// otherwise, and null if reading or parsing throws; the key is read once for the check and
    /// again for the parse.
    /// </summary>
    public static async Task<List<vActionView>> GetAnonymousActionList()
    {
        try
        {
            if (string.IsNullOrEmpty(await SecureStorage.GetAsync("AnonymousActionList")))
            {
                return new List<vActionView>();
            }
            else
            {
                return JsonConvert.DeserializeObject<List<vActionView>>(await SecureStorage.GetAsync("AnonymousActionList"));
            }
        }
        catch (Exception Ex)
        {
            return null;
        }
    }

    public static async void SetFirebaseToken(string FirebaseToken)
    {
        try
        {
            await SecureStorage.SetAsync("FirebaseToken", FirebaseToken);
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// WebServiceLogin reads this value to fill the login body, so a token that was never stored
    /// goes out as null.
    /// </summary>
    public static async Task<string> GetFirebaseToken()
    {
        try
        {
            return await SecureStorage.GetAsync("FirebaseToken");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }


    /// <summary>
    /// bool.ToString writes "True" or "False", and bool.Parse in the getter accepts either in any
    /// letter case.
    /// </summary>
    public static async void SetCanUseTestEnvironment(bool CanUseTestEnvironment)
    {
        try
        {
            await SecureStorage.SetAsync("CanUseTestEnvironment", CanUseTestEnvironment.ToString());
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// A missing key makes bool.Parse throw, so an unset flag reads as false.
    /// </summary>
    public static async Task<bool> GetCanUseTestEnvironment()
    {
        try
        {
            return bool.Parse(await SecureStorage.GetAsync("CanUseTestEnvironment"));
        }
        catch (Exception Ex)
        {
            return false;
        }
    }

    /// <summary>
    /// SetOrganisationWebAPIURL calls this without awaiting, right after it stores the URL.
    /// </summary>
    public static async void SetUseTestEnvironment(bool UseTestEnvironment)
    {
        try
        {
            await SecureStorage.SetAsync("UseTestEnvironment", UseTestEnvironment.ToString());
        }
        catch (Exception Ex)
        {
        }
    }

    /// <summary>
    /// Read back as false whenever the stored text is missing or is not a boolean.
    /// </summary>
    public static async Task<bool> GetUseTestEnvironment()
    {
        try
        {
            return bool.Parse(await SecureStorage.GetAsync("UseTestEnvironment"));
        }
        catch (Exception Ex)
        {
            return false;
        }
    }



    /// <summary>
    /// WebAPIRequestHelper reads this value per request and sends it as the StudentRef header, so a
    /// change applies to every later call.
    /// </summary>
    public static async void SetStudentRef(string StudentRef)
    {
        try
        {
            await SecureStorage.SetAsync("StudentRef", StudentRef);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetStudentRef()
    {
        try
        {
            return await SecureStorage.GetAsync("StudentRef");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }


    public static async void SetStudentFullName(string StudentFullName)
    {
        try
        {
            await SecureStorage.SetAsync("StudentFullName", StudentFullName);
        }
        catch (Exception Ex)
        {
        }
    }

    public static async Task<string> GetStudentFullName()
    {
        try
        {
            return await SecureStorage.GetAsync("StudentFullName");
        }
        catch (Exception Ex)
        {
            return string.Empty;
        }
    }
}
