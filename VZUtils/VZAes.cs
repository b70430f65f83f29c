/*
 * Encrypts and decrypts byte arrays with a key derived once in the constructor.
 * EncryptBytesToBytes_Aes produces exactly the layout DecryptBytesFromBytes_Aes reads: IV, then
 * cipher blocks. Any non-empty string works as a key because the hash is always 32 bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VZUtils
{
    /// <summary>
    /// AES (CBC, PKCS7) over a key string: the 256-bit key is the SHA-256 of the string's UTF-8
    /// bytes; each cipher text starts with the random IV it was made with.
    /// </summary>
    public class VZAes
    {
        private readonly byte[] key;

        public VZAes(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));
            using (var sha = SHA256.Create())
            {
                this.key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        public byte[] EncryptBytesToBytes_Aes(byte[] plain)
        {
            if (plain == null)
                throw new ArgumentNullException(nameof(plain));
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A fresh IV on each call makes equal plaintexts give different cipher texts.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream writes the final padded block into output, which
                    // must happen before ToArray reads it.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        public byte[] DecryptBytesFromBytes_Aes(byte[] cipher)
        {
            if (cipher == null)
                throw new ArgumentNullException(nameof(cipher));
            using (var aes = Aes.Create())
            {
                // BlockSize is 128 bits, so the first 16 bytes are the IV; a 48-byte input holds
                // 32 bytes of cipher.
                var iv = new byte[aes.BlockSize / 8];
                if (cipher.Length < iv.Length)
                    throw new CryptographicException("cipher text is too short");
                Buffer.BlockCopy(cipher, 0, iv, 0, iv.Length);
                aes.Key = key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length);
                }
            }
        }
    }
}
