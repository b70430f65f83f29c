using System;

namespace NortaRix
{
    /// <summary>
    /// Selects the connection engine; MS, MS2 and WebSocket4Net2 send without a queue.
    /// </summary>
    public enum ClientType
    {
        WebSocket4Net,
        WebSocketSharp,
        MS,
        MS2,
        WebSocket4Net2,
        UWP_StreamDeck
    }

    /// <summary>
    /// Shared contract for every engine; all events give the wrapper as sender.
    /// </summary>
    public interface IWebSocket
    {
        event EventHandler<string> OnClose;

        event EventHandler<Exception> OnError;

        event EventHandler OnOpen;

        event EventHandler<string> OnMessage;
        WebSocketState ReadyState { get; }
        void Send(string data);
        void Connect();
        void Close();
    }

    /// <summary>
    /// The order must match the case lists in each wrapper's ReadyState; WebScoketSharpWrapper
    /// casts by number.
    /// </summary>
    public enum WebSocketState : ushort
    {
        /// <summary>
        /// Equivalent to numeric value 0. Indicates that the connection is being established.
        /// </summary>
        Connecting,

        /// <summary>
        /// Equivalent to numeric value 1. Indicates that the WebSocket connection has been
        /// established and communication is possible.
        /// </summary>
        Open,

        /// <summary>
        /// Equivalent to numeric value 2. Indicates that the connection is closing.
        /// </summary>
        Closing,

        /// <summary>
        /// Equivalent to numeric value 3. Indicates that the WebSocket has been closed or
        /// could not be opened.
        /// </summary>
        Closed
    }
}
