/*
 * Tracks line-ending progress: nothing yet, CR seen, or LF seen.
 */
namespace WebSocketSharp.Net
{
    internal enum LineState
    {
        None,
        Cr,
        Lf
    }
}
