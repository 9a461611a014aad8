/*
 * Reads values kept as Base64 ciphertext in the preferences file named by Alias, decrypts them
 * with AndroidKeyStore, and copies them into MAUI SecureStorage. ConvertSecureStorage does nothing
 * and returns false unless a stored authentication token exists. Otherwise it copies a fixed set
 * of keys and then clears the whole Alias file, so after a complete run later calls return false.
 */
using System.Threading.Tasks;
using Android.Content;

using CollegeLiveApp;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;

namespace SELDEVEX
{
    public class LegacySecureStorage
    {
        /// <summary>
        /// Both the preferences file name and the key store alias.
        /// </summary>
        internal static readonly string Alias = AppInfo.PackageName + ".xamarinessentials";

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));

            string value;

            object lockObject = new();

            string? base64CipherText = Preferences.Get(key, null, Alias);

            // A missing or empty entry reads as an empty string instead of throwing.
            if (string.IsNullOrEmpty(base64CipherText))
            {
                value = string.Empty;
            }
            else
            {
                // Invalid Base64 throws FormatException here, and decryption errors also reach the
                // caller.
                byte[] encryptedBuffer = Convert.FromBase64String(base64CipherText);
                lock (lockObject)
                {
                    var keyStorage = new AndroidKeyStore(Android.App.Application.Context, Alias, false);
                    value = keyStorage.Decrypt(encryptedBuffer);
                }
            }

            return Task.FromResult(value);
        }

        /// <summary>
        /// Clears every entry in the Alias file whatever the key, and returns true.
        /// </summary>
        public static bool Remove(string key)
        {
            Preferences.Clear(LegacySecureStorage.Alias);
            return true;
        }

        public static void RemoveAll()
        {
            Preferences.Clear(LegacySecureStorage.Alias);
        }

        /// <summary>
        /// A missing legacy entry is passed on to SecureStorage as an empty string.
        /// </summary>
        public static async Task<bool> ConvertSecureStorageKey(string key)
        {
            string Value = await GetAsync(key);
            await SecureStorage.SetAsync(key, Value);
            return true;
        }

        public static async Task<bool> ConvertSecureStorage()
        {
            // The authentication token gates the whole migration; without it nothing is copied or
            // cleared.
            string Value = await GetAsync("AuthenticatonToken");
            if (string.IsNullOrEmpty(Value) == true)
            {
                return false;
            }

            await ConvertSecureStorageKey("AuthenticatonToken");
            await ConvertSecureStorageKey("WebAPIURL");
            await ConvertSecureStorageKey("OrganisationName");
            await ConvertSecureStorageKey("UserForenames");

            await ConvertSecureStorageKey("ThemeNotificationLiveName");
            await ConvertSecureStorageKey("ThemeNotificationLiveLogo");
            await ConvertSecureStorageKey("ThemePrimaryColourNL");
            await ConvertSecureStorageKey("ThemeSecondaryColourNL");
            await ConvertSecureStorageKey("ThemeTertiaryColourNL");
            await ConvertSecureStorageKey("ThemeMenuBackground");
            await ConvertSecureStorageKey("ThemeMainMenuTextColour");

            //Legacy Key
            try
            {
                // Failures on these optional keys are swallowed; a failure on any other key ends
                // the migration before RemoveAll.
                await ConvertSecureStorageKey("AcademicYearID");
            }
            catch { }
            //Legacy Key
            try
            {
                await ConvertSecureStorageKey("AcademicYearCode");
            }
            catch { }

            await ConvertSecureStorageKey("NotificationUnopened");
            await ConvertSecureStorageKey("FirebaseToken");
            try
            {
                await ConvertSecureStorageKey("CanUseTestEnvironment");
            }
            catch { }
            try
            {
                await ConvertSecureStorageKey("UseTestEnvironment");
            }
            catch { }

            // Reached only after every required copy succeeds, so a failed run leaves the legacy
            // data in place for a retry.
            RemoveAll();

            return true;
        }
    }
}
