/*
 * Sends each web API call through one shared HttpClient, building the address from the stored base
 * URL plus /api/Controller/Method. Both the POST and GET paths first check connectivity and then
 * attach the same headers: the stored token, the app version, the version-check flag and the
 * stored academic year and student values. After sending, StoreConnectionProblem stores a
 * user-facing message, clearing it on success, and may rewrite the response's reason phrase before
 * the caller sees it. PageBuilderEnum holds numbered control and template settings.
 */
using CollegeLiveApp;
using CollegeLiveApp.PartialMethods;
using Newtonsoft.Json;
using SELDEVEX;
using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace SELDEVEX;

public class WebAPIRequestHelper
{

    /// <summary>
    /// Computed once when the class is first used, then reused for every request.
    /// </summary>
    private static string VersionNumber { get; set; } = new AppVersion().GetVersion();

    /// <summary>
    /// A single client for all calls; each request carries its own headers, so nothing per call is
    /// set on the client.
    /// </summary>
    public static HttpClient httpClient = new HttpClient();


    //Webservice used for all normal calls
    public static async Task<HttpResponseMessage> PostRequestAsync(string Controller, string Method, object DataObject, bool CheckVersionNumber)
    {
        //Check if we have an internet connection
        if (!CheckInternetConnection())
        {
            // When offline, a locally made 404 is returned without any network call or
            // StoreConnectionProblem, so the stored message is the no-internet text, not the
            // update prompt.
            return new HttpResponseMessage() { StatusCode = HttpStatusCode.NotFound };
        }

        // With a stored base X, Controller "Account" and Method "Login", the address is
        // X/api/Account/Login.
        string URL = await SecureStorageHelper.GetWebAPIURL() + "/api/" + Controller + "/" + Method;
        string outputJson = JsonConvert.SerializeObject(DataObject, Newtonsoft.Json.Formatting.Indented);

        var httpContent = new StringContent(outputJson, Encoding.UTF8, "application/json");

        var HttpRequestMessage = new HttpRequestMessage(HttpMethod.Post, URL);
        string AuthenticatonToken = await SecureStorageHelper.GetAuthenticatonToken();
        // The scheme argument is the word Authorization, so the header is sent as Authorization:
        // Authorization followed by the token.
        HttpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Authorization", AuthenticatonToken);
        HttpRequestMessage.Headers.Add("VersionNumber", VersionNumber);
        HttpRequestMessage.Headers.Add("CheckVersionNumber", CheckVersionNumber.ToString());
        // An academic year that was never stored is sent as "0", because GetAcademicYearID falls
        // back to 0.
        HttpRequestMessage.Headers.Add("AcademicYearID", (await SecureStorageHelper.GetAcademicYearID()).ToString());
        HttpRequestMessage.Headers.Add("AcademicYearCode", await SecureStorageHelper.GetAcademicYearCode());
        HttpRequestMessage.Headers.Add("StudentRef", await SecureStorageHelper.GetStudentRef());
        HttpRequestMessage.Content = httpContent;

        HttpResponseMessage HttpResponseMessage = await httpClient.SendAsync(HttpRequestMessage);
        // Awaited, so the reason phrase and the stored problem are updated before the response
        // reaches the caller.
        await StoreConnectionProblem(HttpResponseMessage);
        return HttpResponseMessage;
    }

    //Webservice used for all normal calls
    public static async Task<HttpResponseMessage> GetRequestAsync(string Controller, string Method, List<KeyValuePair<string, string>> URLParameters, bool CheckVersionNumber)
    {
        //Check if we have an internet connection
        if (!CheckInternetConnection())
        {
            return new HttpResponseMessage() { StatusCode = HttpStatusCode.NotFound };
        }

        string ParameterString = string.Empty;
        if (URLParameters != null)
        {
            // Encodes the pairs as a query string, keeping their order: id=5 and q=a b give
            // id=5&q=a+b.
            using (var content = new FormUrlEncodedContent(URLParameters))
            {
                ParameterString = content.ReadAsStringAsync().Result;
            }
        }

        string URI = await SecureStorageHelper.GetWebAPIURL() + "/api/" + Controller + "/" + Method;
        // Null parameters add no question mark, but an empty list still appends a bare ?.
        if (URLParameters != null)
        {
            URI = URI + "?" + ParameterString;
        }
        var HttpRequestMessage = new HttpRequestMessage(HttpMethod.Get, URI);
        string AuthenticatonToken = await SecureStorageHelper.GetAuthenticatonToken();
        HttpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Authorization", AuthenticatonToken);
        HttpRequestMessage.Headers.Add("VersionNumber", VersionNumber);
        HttpRequestMessage.Headers.Add("CheckVersionNumber", CheckVersionNumber.ToString());
        HttpRequestMessage.Headers.Add("AcademicYearID", (await SecureStorageHelper.GetAcademicYearID()).ToString());
        HttpRequestMessage.Headers.Add("AcademicYearCode", await SecureStorageHelper.GetAcademicYearCode());
        HttpRequestMessage.Headers.Add("StudentRef", await SecureStorageHelper.GetStudentRef());

        HttpResponseMessage HttpResponseMessage = await httpClient.SendAsync(HttpRequestMessage);
        await StoreConnectionProblem(HttpResponseMessage);
        return HttpResponseMessage;
    }

    private static bool CheckInternetConnection()
    {
        // Only full internet access counts; limited or local-only access is treated as offline.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            return true;
        }
        else
        {
            // Not awaited, so the message may not be stored yet when the caller reads it.
            SecureStorageHelper.SetConnectionProblem("There was a connection error with the server: You have no internet connection.");
            return false;
        }
    }

    private static async Task StoreConnectionProblem(HttpResponseMessage HttpResponseMessage)
    {
        if (HttpResponseMessage.IsSuccessStatusCode)
        {
            await SecureStorageHelper.SetConnectionProblem(string.Empty);
        }
        else
        {
            if (HttpResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 from the server gets a reason phrase built from the stored app name, and
                // the caller sees this text on the response.
                HttpResponseMessage.ReasonPhrase = "Please ensure you have installed the latest version of the " + await SecureStorageHelper.GetThemeNotificationLiveName() + " App";
            }
            else if (HttpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                HttpResponseMessage.ReasonPhrase = "Your Username and Password are no longer valid. Please try logging out of the App and logging back in again.";
            }

            // Other failure codes keep the server's own reason phrase; every stored failure
            // message starts with the same prefix.
            await SecureStorageHelper.SetConnectionProblem("There was a connection error with the server: " + HttpResponseMessage.ReasonPhrase);
        }
    }
}


public class PageBuilderEnum
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named control type.
    /// </summary>
    public enum PageControlType
    {
        TextArea = 1,
        RichTextArea = 2,
        DropDownListSingleSelect = 3,
        ObservationGradeScheme = 4,
        Photo = 5,
        DateField = 6,
        TimeField = 7,
        CheckBox = 8,
        DropDownListMultiSelect = 9,
        PreviousAction = 10,
        CompletionBar = 11,
        Number = 12,
        ColourPicker = 13,
    }

    /// <summary>
    /// Also starts at 1, so an unset value (0) is none of NotRequired, Warning or Strict.
    /// </summary>
    public enum TemplateRequired
    {
        NotRequired = 1,
        Warning = 2,
        Strict = 3,
    }
}
