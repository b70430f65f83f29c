/*
 * Two input phases: the request line first, then the header lines.
 */
namespace WebSocketSharp.Net
{
    internal enum InputState
    {
        RequestLine,
        Headers
    }
}
