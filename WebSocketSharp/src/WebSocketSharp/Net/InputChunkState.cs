/*
 * Names the stages of chunked input, from None through Trailer to End.
 */
namespace WebSocketSharp.Net
{
    internal enum InputChunkState
    {
        None,
        Data,
        DataEnded,
        Trailer,
        End
    }
}
