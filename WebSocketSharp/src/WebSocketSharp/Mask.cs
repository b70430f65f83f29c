namespace WebSocketSharp
{
    /// <summary>
    /// Indicates whether the payload data of a WebSocket frame is masked, or not.
    /// </summary>
    /// <remarks>
    /// The values are defined in
    /// <see href="http://tools.ietf.org/html/rfc6455#section-5.2">RFC 6455</see>.
    /// </remarks>
    internal enum Mask : byte
    {
        /// <summary>
        /// Equivalent to numeric value 0. Indicates not masked.
        /// </summary>
        Off = 0x0,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates masked.
        /// </summary>
        On = 0x1
    }
}
