using System;
using System.Security.Cryptography;
using System.Text;

namespace BelvaTro.Common.Encryption
{
    /// <summary>
    /// Decrypts the licence file and the registration codes with AES (CBC, the IV in the first 16
    /// bytes, the key the SHA-256 of the key text). The key is the vendor's: it is read from the
    /// setting BELVATRO_KEY, and without it every decryption throws.
    /// </summary>
    public static class EncryptionUtils
    {
        public static string Key
        {
            get
            {
                string key = Environment.GetEnvironmentVariable("BELVATRO_KEY");
                if (string.IsNullOrEmpty(key))
                    throw new InvalidOperationException("Chiave di cifratura non impostata (BELVATRO_KEY)");
                return key;
            }
        }

        public static byte[] DecryptBytes(byte[] data, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            }
        }

        /// <summary>
        /// Base64 in, UTF-8 out.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            return Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(text), key));
        }
    }
}
