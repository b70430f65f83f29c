namespace WebSocketSharp
{
    /// <summary>
    /// Indicates whether the corresponding bit is set, or not.
    /// </summary>
    /// <remarks>
    /// The values are defined in
    /// <see href="http://tools.ietf.org/html/rfc6455#section-5.2">RFC 6455</see>.
    /// </remarks>
    internal enum Rsv : byte
    {
        /// <summary>
        /// Equivalent to numeric value 0. Indicates the corresponding bit is not set.
        /// </summary>
        Off = 0x0,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates the corresponding bit is set.
        /// </summary>
        On = 0x1
    }
}
