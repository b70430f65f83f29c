namespace WebSocketSharp
{
    /// <summary>
    /// Contains the values of the compression method.
    /// </summary>
    /// <remarks>
    /// The values are defined in
    /// <see href="http://tools.ietf.org/html/draft-ietf-hybi-permessage-compression-28">
    /// Compression Extensions for WebSocket</see>.
    /// </remarks>
    public enum CompressionMethod : byte
    {
        /// <summary>
        /// Equivalent to numeric value 0. Indicates non compression.
        /// </summary>
        None,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates DEFLATE.
        /// </summary>
        Deflate
    }
}
