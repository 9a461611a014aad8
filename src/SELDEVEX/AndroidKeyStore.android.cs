using Android.Content;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;

namespace SELDEVEX
{
    /// <summary>
    /// Reads values the older secure storage wrote: a 12-byte IV followed by the AES/GCM/NoPadding
    /// ciphertext and tag, under the secret key kept in the Android keystore under the alias.
    /// </summary>
    public class AndroidKeyStore
    {
        const string AndroidKeyStoreName = "AndroidKeyStore";
        const string CipherTransformation = "AES/GCM/NoPadding";
        const int InitializationVectorLength = 12;

        readonly string Alias;
        readonly KeyStore KeyStore;

        public AndroidKeyStore(Context Context, string KeystoreAlias, bool AlwaysUseAsymmetricKeyStorage)
        {
            // Only the symmetric key is read here, so the context and the asymmetric option are not
            // needed.
            Alias = KeystoreAlias;
            KeyStore = KeyStore.GetInstance(AndroidKeyStoreName);
            KeyStore.Load(null);
        }

        public string Decrypt(byte[] Data)
        {
            if (Data.Length < InitializationVectorLength)
            {
                return null;
            }

            IKey Key = KeyStore.GetKey(Alias, null);
            byte[] InitializationVector = Data.Take(InitializationVectorLength).ToArray();

            Cipher Cipher = Cipher.GetInstance(CipherTransformation);
            Cipher.Init(CipherMode.DecryptMode, Key, new GCMParameterSpec(128, InitializationVector));
            byte[] Decrypted = Cipher.DoFinal(Data.Skip(InitializationVectorLength).ToArray());

            return System.Text.Encoding.UTF8.GetString(Decrypted);
        }
    }
}
