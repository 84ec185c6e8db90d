// Stand-in for the Android key store and the Java crypto classes the app calls
// (Android.Security.Keystore, Java.Security, Javax.Crypto): keys made for the "AndroidKeyStore"
// stay in the stand-in phone's memory, out of the app's files, and AES-GCM is .NET's own.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Java.Security;
using Java.Security.Spec;

namespace Java.Security
{
    public interface IKey
    {
    }

    public class KeyStore : Java.Lang.Object
    {
        internal static readonly Dictionary<string, IKey> Keys = new Dictionary<string, IKey>();

        public interface ILoadStoreParameter
        {
        }

        /// <summary>
        /// The type is ignored: every store reads the one static key table, and Load does nothing.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore();

        public void Load(ILoadStoreParameter param)
        {
        }

        public bool ContainsAlias(string alias)
        {
            lock (Keys)
            {
                return Keys.ContainsKey(alias);
            }
        }

        public IKey GetKey(string alias, char[] password)
        {
            lock (Keys)
            {
                return Keys.TryGetValue(alias, out var key) ? key : null;
            }
        }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2 }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeGcm = "GCM";
        public const string EncryptionPaddingNone = "NoPadding";
    }

    public class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        public string KeystoreAlias { get; private set; }

        public class Builder
        {
            private readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();

            /// <summary>
            /// The purposes are ignored, and so are the block modes and paddings set below, so the
            /// key is not tied to them as an Android Keystore key is.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                spec.KeystoreAlias = keystoreAlias;
            }

            public Builder SetBlockModes(params string[] blockModes) => this;

            public Builder SetEncryptionPaddings(params string[] paddings) => this;

            public KeyGenParameterSpec Build() => spec;
        }
    }
}

namespace Javax.Crypto
{
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

    public interface ISecretKey : IKey
    {
    }

    internal class SecretKey : Java.Lang.Object, ISecretKey
    {
        internal byte[] Bytes = RandomNumberGenerator.GetBytes(32);
    }

    public class KeyGenerator : Java.Lang.Object
    {
        private Android.Security.Keystore.KeyGenParameterSpec spec;

        /// <summary>
        /// Algorithm and provider are ignored: each key is 32 random bytes kept in memory.
        /// </summary>
        public static KeyGenerator GetInstance(string algorithm, string provider) => new KeyGenerator();

        public void Init(IAlgorithmParameterSpec @params)
        {
            spec = (Android.Security.Keystore.KeyGenParameterSpec)@params;
        }

        public ISecretKey GenerateKey()
        {
            var key = new SecretKey();
            lock (KeyStore.Keys)
            {
                KeyStore.Keys[spec.KeystoreAlias] = key;
            }
            return key;
        }
    }

    /// <summary>
    /// AES/GCM/NoPadding with a 128-bit tag after the cipher text, as Java writes it.
    /// </summary>
    public class Cipher : Java.Lang.Object
    {
        private const int TagLength = 16;
        private CipherMode mode;
        private SecretKey key;
        private byte[] iv;

        public static Cipher GetInstance(string transformation) => new Cipher();

        public void Init(CipherMode opmode, IKey key) => Init(opmode, key, null);

        public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec @params)
        {
            mode = opmode;
            this.key = (SecretKey)key;
            iv = (@params as Spec.GCMParameterSpec)?.GetIV() ?? RandomNumberGenerator.GetBytes(12);
        }

        public byte[] GetIV() => iv;

        public byte[] DoFinal(byte[] input)
        {
            using (var aes = new AesGcm(key.Bytes, TagLength))
            {
                if (mode == CipherMode.EncryptMode)
                {
                    var output = new byte[input.Length + TagLength];
                    aes.Encrypt(iv, input, output.AsSpan(0, input.Length), output.AsSpan(input.Length));
                    return output;
                }
                var plain = new byte[input.Length - TagLength];
                aes.Decrypt(iv, input.AsSpan(0, plain.Length), input.AsSpan(plain.Length), plain);
                return plain;
            }
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class GCMParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        private readonly byte[] iv;

        /// <summary>
        /// tLen is ignored; the tag is always 16 bytes.
        /// </summary>
        public GCMParameterSpec(int tLen, byte[] src)
        {
            iv = src;
        }

        public byte[] GetIV() => iv;
    }
}
