namespace TaldeFen
{
    /// <summary>
    /// Contract for converting title content bytes to and from their stored form.
    /// </summary>
    public interface Encryption
    {
        /// <summary>
        /// 所有的字幕内容加密
        /// 加密可以采用算法加密也可以采用硬件加密,并且还可以结合版本号,客户端类型等等
        /// </summary>
        /// <param name="source"></param>
        byte[] Encrypt(byte[] source);

        /// <summary>
        /// 所有的字幕内容解密
        /// 解密可以采用算法解密也可以采用硬件解密,并且还可以结合版本号,客户端类型等等
        /// </summary>
        /// <param name="source"></param>
        byte[] Decrypt(byte[] source);
    }
}
