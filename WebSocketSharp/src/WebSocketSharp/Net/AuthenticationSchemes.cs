namespace WebSocketSharp.Net
{
    /// <summary>
    /// Contains the values of the schemes for authentication.
    /// </summary>
    public enum AuthenticationSchemes
    {
        /// <summary>
        /// No authentication is allowed.
        /// </summary>
        None = 0,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates digest authentication as defined in
        /// <see href="http://tools.ietf.org/html/rfc2617">RFC 2617</see>.
        /// </summary>
        Digest = 0x1,

        /// <summary>
        /// Equivalent to numeric value 8. Indicates basic authentication as defined in
        /// <see href="http://tools.ietf.org/html/rfc2617">RFC 2617</see>.
        /// </summary>
        Basic = 0x8,

        /// <summary>
        /// Equivalent to numeric value 32768. Indicates anonymous authentication.
        /// </summary>
        Anonymous = 0x8000
    }
}
