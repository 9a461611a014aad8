/*
 * Plain property bag for a session: the user's forenames and authentication token, the selected
 * student, and theme values, namely colours as strings, a name, a logo as raw bytes and a login
 * message. Every property is nullable and starts null.
 */
namespace SELDEVEX
{
    public class SessionVariables
    {
        public string? UserForenames { get; set; }
        public string? AuthenticatonToken { get; set; }

        public string? StudentRef { get; set; }
        public string? StudentFullName { get; set; }

        //Maui Colours
        public string? ThemePrimaryColourNL { get; set; }
        public string? ThemeSecondaryColourNL { get; set; }
        public string? ThemeTertiaryColourNL { get; set; }
        public string? ThemeMenuBackground { get; set; }
        public string? ThemeMainMenuTextColour { get; set; }

        public string? ThemeNotificationLiveName { get; set; }
        public byte[]? ThemeNotificationLiveLogo { get; set; }
        public string? ThemeNotificationLiveLoginMessage { get; set; }
    }
}
