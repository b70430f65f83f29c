/*
 * Adapts a websocket-sharp client to IWebSocket. The constructor creates the inner socket for the
 * given URL and subscribes to its four events. Each handler re-raises the matching IWebSocket
 * event with this wrapper as sender and only the payload: message text, exception or close reason.
 * Connect starts an asynchronous connect, so OnOpen or OnError arrive later on the library's own
 * thread, while Send and Close pass straight through to the inner socket.
 */
using System;
using System.Security.Cryptography;
using WebSocketSharp;

namespace NortaRix
{
    public class WebScoketSharpWrapper : IWebSocket
    {
        private WebSocketSharp.WebSocket webSocket;

        public WebSocketState ReadyState
        {
            get
            {
                if (webSocket == null)
                {
                    return WebSocketState.Closed;
                }
                // A plain numeric cast: websocket-sharp's enum runs Connecting=0 to Closed=3 in the
                // same order as the shared enum.
                return (WebSocketState)webSocket.ReadyState;
            }
        }
        public string WsUrl { get; private set; }
        public event EventHandler<string> OnClose;

        public event EventHandler<Exception> OnError;

        public event EventHandler OnOpen;

        public event EventHandler<string> OnMessage;

        /// <summary>
        /// Handlers are attached here, before Connect can run, so no open, error or close event
        /// from the first connection attempt goes unreported.
        /// </summary>
        public WebScoketSharpWrapper(string url)
        {
            webSocket = new WebSocketSharp.WebSocket(url);
            webSocket.OnClose += WebSocket_OnClose;
            webSocket.OnError += WebSocket_OnError;
            webSocket.OnOpen += WebSocket_OnOpen;
            webSocket.OnMessage += WebSocket_OnMessage;
        }

        private void WebSocket_OnMessage(object sender, MessageEventArgs e)
        {
            OnMessage?.Invoke(this, e.Data);
        }

        private void WebSocket_OnOpen(object sender, EventArgs e)
        {
            OnOpen?.Invoke(this, e);
        }

        private void WebSocket_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            OnError?.Invoke(this, e.Exception);
        }

        private void WebSocket_OnClose(object sender, CloseEventArgs e)
        {
            OnClose?.Invoke(this, e.Reason);
        }

        /// <summary>
        /// ConnectAsync returns at once; success or failure is reported only through the forwarded
        /// OnOpen or OnError events.
        /// </summary>
        public void Connect()
        {
            webSocket.ConnectAsync();
        }

        public void Send(string data)
        {
            webSocket?.Send(data);
        }

        public void Close()
        {
            webSocket.Close();
        }
    }
}
