/*
 * Implements Encryption by handing AES encryption and decryption to EncryptionUtil, once a native
 * library has been initialised and has supplied the key. The static constructor does that setup
 * once per process. Every instance and every call checks InitOK and throws when setup failed.
 */
using System;
using System.Runtime.InteropServices;
using VZUtils;

namespace TaldeFen
{
    public class AESEncryption : Encryption
    {
        [DllImport("TaldeFenKey.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetKey();
        [DllImport("TaldeFenKey.dll")]
        private static extern bool Init();

        public static bool InitOK { get; private set; }

        /// <summary>
        /// This runs on first use of the type, so reading InitOK, as
        /// NortaRixTitleFile.InitEncryption does, is enough to trigger the native setup.
        /// </summary>
        static AESEncryption()
        {
            InitOK = Init();
            if (InitOK)
            {
                InitAES();
            }
        }

        public static void InitAES()
        {
            IntPtr ptr = GetKey();
            // A null pointer or an empty string leaves EncryptionUtil.Key unchanged.
            if (ptr == IntPtr.Zero)
            {
                return;
            }

            var key = Marshal.PtrToStringAnsi(ptr);
            if (!string.IsNullOrEmpty(key))
            {
                EncryptionUtil.Key = key;
            }
        }

        public AESEncryption()
        {
            if (!InitOK)
            {
                throw new Exception("加密/解密初始化失败");
            }
        }
        public byte[] Decrypt(byte[] source)
        {
            if (!InitOK)
            {
                throw new Exception("加密/解密初始化失败");
            }

            return EncryptionUtil.DecryptBytesFromBytes_Aes(source);
        }

        public byte[] Encrypt(byte[] source)
        {
            if (!InitOK)
            {
                throw new Exception("加密/解密初始化失败");
            }
            return EncryptionUtil.EncryptBytesToBytes_Aes(source);
        }
    }
}
