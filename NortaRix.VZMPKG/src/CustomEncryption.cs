/*
 * Provides one shared Encryption implementation, created lazily on first access to Instance.
 * Encrypt and Decrypt both forward to a single VZAes object built once in the private constructor.
 */
using System;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class CustomEncryption : Encryption
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates its value thread-safely by default, so concurrent first reads of
        /// Instance still get one object.
        /// </summary>
        private static readonly Lazy<CustomEncryption> _lazy = new Lazy<CustomEncryption>(
            () => { return new CustomEncryption(); });

        public static CustomEncryption Instance {
            get
            {
                return _lazy.Value;
            }
        }

        public VZAes aes;
        private CustomEncryption()
        {
            aes = new VZAes("<AES_KEY_PLACEHOLDER>");
        }


        public byte[] Encrypt(byte[] source)
        {
            return aes.EncryptBytesToBytes_Aes(source);
        }

        public byte[] Decrypt(byte[] source)
        {
            return aes.DecryptBytesFromBytes_Aes(source);
        }
    }
}
