/*
 * Adapts a WebSocket4Net client to IWebSocket. The constructor creates the socket for the URL and
 * subscribes to Opened, Closed, Error and MessageReceived. Each handler re-raises the matching
 * IWebSocket event with this wrapper as sender. ReadyState translates the library's five states,
 * treating None, a socket never opened, as Closed. Connect, Send and Close call straight through
 * to the library socket.
 */
using SuperSocket.ClientEngine;

using System;
using System.Security.Cryptography;
using WebSocket4Net;

using System.Security.Authentication;

namespace NortaRix
{
    public class WebSocket4NetWrapper : IWebSocket
    {
        private WebSocket4Net.WebSocket webSocket;

        public WebSocketState ReadyState
        {
            get
            {
                if (webSocket == null)
                {
                    return WebSocketState.Closed;
                }
                var m_state = webSocket.State;
                switch (m_state)
                {
                    case WebSocket4Net.WebSocketState.None:
                        return WebSocketState.Closed;
                    case WebSocket4Net.WebSocketState.Connecting:
                        return WebSocketState.Connecting;
                    case WebSocket4Net.WebSocketState.Open:
                        return WebSocketState.Open;
                    case WebSocket4Net.WebSocketState.Closing:
                        return WebSocketState.Closing;
                    case WebSocket4Net.WebSocketState.Closed:
                        return WebSocketState.Closed;
                    default:
                        return WebSocketState.Closed;
                }
            }
        }
        public string WsUrl { get; private set; }
        public event EventHandler<string> OnClose;

        public event EventHandler<Exception> OnError;

        public event EventHandler OnOpen;

        public event EventHandler<string> OnMessage;

        public WebSocket4NetWrapper(string url)
        {
            WsUrl = url;
            webSocket = new WebSocket4Net.WebSocket(url);
            webSocket.Opened += WebSocket_Opened;
            webSocket.Closed += WebSocket_Closed;
            webSocket.Error += WebSocket_Error;
            webSocket.MessageReceived += WebSocket_MessageReceived;
        }

        private void WebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // A null event argument or message is forwarded as an empty string, which
            // BaseWebSocket then ignores.
            OnMessage?.Invoke(this, e?.Message ?? "");
        }
        private void WebSocket_Error(object sender, ErrorEventArgs e)
        {
            OnError?.Invoke(this, e.Exception);
        }
        /// <summary>
        /// A reason is built as code and reason only when the arguments are websocket-sharp
        /// CloseEventArgs; otherwise the close is reported with an empty string.
        /// </summary>
        private void WebSocket_Closed(object sender, EventArgs e)
        {
            var sr = "";
            if (e is WebSocketSharp.CloseEventArgs)
            {
                var we = (WebSocketSharp.CloseEventArgs)e;
                sr = we.Code + "," + we.Reason;
            }
            OnClose?.Invoke(this, sr);
        }
        private void WebSocket_Opened(object sender, EventArgs e)
        {
            OnOpen?.Invoke(this, e);
        }

        public void Connect()
        {
            webSocket.Open();
        }

        public void Send(string data)
        {
            webSocket.Send(data);
        }

        public void Close()
        {
            webSocket.Close();
        }
    }
}
