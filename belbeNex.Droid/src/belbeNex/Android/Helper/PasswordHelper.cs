using Android.Security.Keystore;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using System;
using System.Text;

namespace belbeNex.Android.Helper
{
    /// <summary>
    /// Keeps the password that is stored in the preferences encrypted: AES-GCM with a key that
    /// stays in the Android key store. The stored form is the Base64 IV and cipher text, "iv:text".
    /// </summary>
    public static class PasswordHelper
    {
        private const string KeyStoreName = "AndroidKeyStore";
        private const string KeyAlias = "IxveRiaPwd";
        private const string Transformation = "AES/GCM/NoPadding";

        public static string Encrypt(string pwd)
        {
            var cipher = Cipher.GetInstance(Transformation);
            cipher.Init(CipherMode.EncryptMode, GetKey());
            var encrypted = cipher.DoFinal(Encoding.UTF8.GetBytes(pwd));
            return Convert.ToBase64String(cipher.GetIV()) + ":" + Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// An empty value, or one that can't be decrypted such as a password stored in plain
        /// text, gives an empty password, so the user types it again.
        /// </summary>
        public static string Decrypt(string stored)
        {
            try
            {
                var parts = stored.Split(':');
                var cipher = Cipher.GetInstance(Transformation);
                cipher.Init(CipherMode.DecryptMode, GetKey(), new GCMParameterSpec(128, Convert.FromBase64String(parts[0])));
                return Encoding.UTF8.GetString(cipher.DoFinal(Convert.FromBase64String(parts[1])));
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static IKey GetKey()
        {
            var keyStore = KeyStore.GetInstance(KeyStoreName);
            keyStore.Load(null);
            if (keyStore.ContainsAlias(KeyAlias))
            {
                return keyStore.GetKey(KeyAlias, null);
            }

            var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KeyStoreName);
            keyGenerator.Init(new KeyGenParameterSpec.Builder(KeyAlias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                .SetBlockModes(KeyProperties.BlockModeGcm)
                .SetEncryptionPaddings(KeyProperties.EncryptionPaddingNone)
                .Build());
            return keyGenerator.GenerateKey();
        }
    }
}
