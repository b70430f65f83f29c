/*
 * Wraps a WebSocket4Net client behind IWebSocket in the same way as WebSocket4NetWrapper;
 * BaseWebSocket picks it for WebSocket4Net2, which it treats as an MS type. Library events are
 * re-raised with this wrapper as sender, the library's None state reports Closed, and Connect,
 * Send and Close pass through unchanged.
 */
using SuperSocket.ClientEngine;

using System;
using System.Security.Cryptography;
using WebSocket4Net;

using System.Security.Authentication;

using System.Security.Cryptography.X509Certificates;

namespace NortaRix
{
    public class WebSocket4NetWrapper2 : IWebSocket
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

        public WebSocket4NetWrapper2(string url)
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
            // Null arguments or messages become an empty string, which BaseWebSocket's message
            // handler drops.
            OnMessage?.Invoke(this, e?.Message ?? "");
        }
        private void WebSocket_Error(object sender, ErrorEventArgs e)
        {
            OnError?.Invoke(this, e.Exception);
        }
        /// <summary>
        /// Only websocket-sharp CloseEventArgs yield a code and reason string; any other argument
        /// type gives an empty reason.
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
