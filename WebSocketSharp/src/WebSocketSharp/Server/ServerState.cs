/*
 * Four server lifecycle states, from Ready through Start and ShuttingDown to Stop.
 */
namespace WebSocketSharp.Server
{
    internal enum ServerState
    {
        Ready,
        Start,
        ShuttingDown,
        Stop
    }
}
