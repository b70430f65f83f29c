namespace WebSocketSharp
{
    /// <summary>
    /// Indicates whether a WebSocket frame is the final frame of a message, or not.
    /// </summary>
    /// <remarks>
    /// The values are defined in
    /// <see href="http://tools.ietf.org/html/rfc6455#section-5.2">RFC 6455</see>.
    /// </remarks>
    internal enum Fin : byte
    {
        /// <summary>
        /// Equivalent to numeric value 0. Indicates more frame of a message follows.
        /// </summary>
        More = 0x0,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates the final frame of a message.
        /// </summary>
        Final = 0x1
    }
}
