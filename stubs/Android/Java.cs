// Stand-in for the Java runtime types the app calls (java.lang, java.io, java.security, javax.crypto),
// backed by .NET: files are real files, the keystore keeps its keys in the device folder, and the
// cipher really encrypts and decrypts with AES-GCM. Not the real Java runtime.
using System.Security.Cryptography;
using System.Text.Json;

namespace Java.Lang
{
    public class Object
    {
        readonly object value;
        public Object() { value = null; }
        public Object(object value) { this.value = value; }
        public override string ToString() => value?.ToString() ?? base.ToString();
    }

    public interface ICharSequence { }

    public class String : Object, ICharSequence
    {
        public String(string value) : base(value) { }
    }

    public class Class : Object
    {
        public Type Type { get; }
        Class(Type type) : base(type.FullName) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// GetFullPath resolves . and .. segments, which Java's getAbsolutePath leaves in place.
        /// </summary>
        public File(string path) : base(path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}

namespace Java.Security
{
    public interface IKey { string Algorithm { get; } byte[] GetEncoded(); }

    /// <summary>The "AndroidKeyStore" provider: secret keys kept by alias in the device folder.</summary>
    public class KeyStore
    {
        readonly string type;
        KeyStore(string type) { this.type = type; }

        public static KeyStore GetInstance(string type)
        {
            if (type != "AndroidKeyStore") throw new KeyStoreException(type + " not found");
            return new KeyStore(type);
        }

        static string StorePath => System.IO.Path.Combine(DeviceStandIn.Phone.DataFolder, "keystore.json");

        Dictionary<string, string> keys;

        public void Load(object param)
        {
            keys = System.IO.File.Exists(StorePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(StorePath))
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// Android Keystore keys are not exportable and return null from GetEncoded; this one
        /// returns its raw bytes.
        /// </summary>
        public IKey GetKey(string alias, char[] password) =>
            Keys.TryGetValue(alias, out var key) ? new Javax.Crypto.Spec.SecretKeySpec(Convert.FromBase64String(key), "AES") : null;

        public void SetEntry(string alias, SecretKeyEntry entry, object protection)
        {
            Keys[alias] = Convert.ToBase64String(entry.SecretKey.GetEncoded());
            System.IO.File.WriteAllText(StorePath, JsonSerializer.Serialize(keys));
        }

        Dictionary<string, string> Keys => keys ?? throw new KeyStoreException("Uninitialized keystore " + type);

        public class SecretKeyEntry
        {
            public SecretKeyEntry(IKey secretKey) { SecretKey = secretKey; }
            public IKey SecretKey { get; }
        }
    }

    public class KeyStoreException : Exception { public KeyStoreException(string message) : base(message) { } }
}

namespace Javax.Crypto
{
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

    /// <summary>AES/GCM/NoPadding: encrypt returns ciphertext followed by the tag, decrypt takes the same.</summary>
    public class Cipher
    {
        CipherMode mode;
        Java.Security.IKey key;
        Spec.GCMParameterSpec spec;

        public static Cipher GetInstance(string transformation)
        {
            // Java throws NoSuchAlgorithmException or NoSuchPaddingException here, not
            // KeyStoreException.
            if (transformation != "AES/GCM/NoPadding") throw new Java.Security.KeyStoreException("No cipher " + transformation);
            return new Cipher();
        }

        public void Init(CipherMode mode, Java.Security.IKey key, Spec.GCMParameterSpec spec)
        {
            this.mode = mode; this.key = key; this.spec = spec;
        }

        public byte[] DoFinal(byte[] input)
        {
            int tagLength = spec.TLen / 8;
            using var gcm = new AesGcm(key.GetEncoded(), tagLength);
            if (mode == CipherMode.EncryptMode)
            {
                var output = new byte[input.Length + tagLength];
                gcm.Encrypt(spec.GetIV(), input, output.AsSpan(0, input.Length), output.AsSpan(input.Length));
                return output;
            }
            var plain = new byte[input.Length - tagLength];
            // A wrong tag surfaces as a .NET CryptographicException rather than Java's
            // AEADBadTagException.
            gcm.Decrypt(spec.GetIV(), input.AsSpan(0, plain.Length), input.AsSpan(plain.Length), plain);
            return plain;
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class GCMParameterSpec
    {
        readonly byte[] iv;
        public GCMParameterSpec(int tLen, byte[] iv) { TLen = tLen; this.iv = iv; }
        public int TLen { get; }
        /// <summary>
        /// Java's getIV returns a copy; this returns the stored array.
        /// </summary>
        public byte[] GetIV() => iv;
    }

    public class SecretKeySpec : Java.Security.IKey
    {
        readonly byte[] key;
        public SecretKeySpec(byte[] key, string algorithm) { this.key = key; Algorithm = algorithm; }
        public string Algorithm { get; }
        /// <summary>
        /// Java's SecretKeySpec copies the key in and out; this keeps and returns the caller's
        /// array.
        /// </summary>
        public byte[] GetEncoded() => key;
    }
}
