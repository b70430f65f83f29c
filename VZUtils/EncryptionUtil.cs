namespace VZUtils
{
    /// <summary>
    /// Process-wide AES over the key string that the caller puts into Key (see VZAes).
    /// </summary>
    public static class EncryptionUtil
    {
        public static string Key { get; set; }

        public static byte[] EncryptBytesToBytes_Aes(byte[] plain)
        {
            return new VZAes(Key).EncryptBytesToBytes_Aes(plain);
        }

        public static byte[] DecryptBytesFromBytes_Aes(byte[] cipher)
        {
            return new VZAes(Key).DecryptBytesFromBytes_Aes(cipher);
        }
    }
}
