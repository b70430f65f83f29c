/*
 * Adapts System.Net.WebSockets.ClientWebSocket to IWebSocket. Connect starts a long-running task
 * that connects, raises OnOpen, then keeps receiving into a 4096-byte buffer, joining text
 * fragments until EndOfMessage and raising OnMessage with the UTF-8 string; binary frames are
 * skipped. The loop ends on a close frame or an exception, which also raises OnError, and OnClose
 * then follows from the finally block. Outgoing messages are chained on lastSend so they go out
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.WebSocket
{
    internal class MSSocketWrapper : IWebSocket
    {
        private ClientWebSocket webSocket;
        private Task lastSend = Task.FromResult(0);

        public string Url { get; private set; }

        /// <summary>
        /// CloseSent maps to Closing; None, CloseReceived, Closed and Aborted all report Closed.
        /// </summary>
        public WebSocketState ReadyState
        {
            get
            {
                switch (webSocket.State)
                {
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                        return WebSocketState.Closing;
                    case System.Net.WebSockets.WebSocketState.Connecting:
                        return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open:
                        return WebSocketState.Open;
                    default:
                        return WebSocketState.Closed;
                }
            }
        }
        public event EventHandler<string> OnClose;
        public event EventHandler<Exception> OnError;
        public event EventHandler OnOpen;
        public event EventHandler<string> OnMessage;

        public MSSocketWrapper(string url)
        {
            Url = url;
            webSocket = new ClientWebSocket();
        }

        public void Close()
        {
            // CloseAsync is not awaited, so this returns before the close handshake finishes; the
            // receive loop then sees the close and raises OnClose.
            webSocket.CloseAsync(WebSocketCloseStatus.Empty, "", default);
        }

        public void Connect()
        {
            Open(Url);
        }

        public void Open(string uri)
        {
            var _ws = webSocket;
            bool isUserClose = false;

            // Events are raised on this background task, not on the caller's thread. A socket that
            // is already Connecting or Open is left alone.
            Task rt = Task.Factory.StartNew(async () =>
            {
                if (_ws.State == System.Net.WebSockets.WebSocketState.Connecting
                    ||
                     _ws.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    return ;
                }
                string nErr = string.Empty;
                try
                {
                    await _ws.ConnectAsync(new Uri(uri), default);


                    if (OnOpen != null)
                        OnOpen(this, new EventArgs());

                    List<byte> eventArgsBytes = new List<byte>();
                    byte[] buffer = new byte[4096]; ;
                    var rm = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), default);
                    while (!rm.CloseStatus.HasValue)
                    {
                        //半包，粘包处理
                        if (rm.MessageType == WebSocketMessageType.Text)
                        {
                            // Bytes are collected across reads and decoded once. A 10000-byte
                            // message arriving as 4096, 4096 and 1808 bytes is decoded whole, so a
                            // multi-byte UTF-8 character split between reads still decodes
                            // correctly.
                            eventArgsBytes.AddRange(buffer.Take(rm.Count));
                            if (rm.EndOfMessage)
                            {
                                var rs = Encoding.UTF8.GetString(eventArgsBytes.ToArray(), 0, eventArgsBytes.Count);
                                OnMessage?.Invoke(this, rs);
                                eventArgsBytes = new List<byte>();
                            }
                        }
                        rm = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    }


                }
                catch (Exception ex)
                {
                    nErr = " .Net error " + ex.Message;
                    OnError?.Invoke(this, ex);
                }
                finally
                {
                    if (!isUserClose)
                    {
                        try
                        {
                            // After an exception the reason is the close description followed by "
                            // .Net error " and the exception message; if a handler throws, the
                            // handlers are called again with a fixed text.
                            OnClose?.Invoke(this, _ws.CloseStatusDescription + nErr);
                        }
                        catch
                        {
                            OnClose?.Invoke(this, "WebSocket closed");
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void Send(string data)
        {
            // Null or empty text is ignored, and the bytes are encoded before taking the lock.
            if (string.IsNullOrEmpty(data)) return;
            var r1 = Encoding.UTF8.GetBytes(data);
            ArraySegment<byte> byteToSend = new ArraySegment<byte>(r1);
            // Not awaited; ClientWebSocket allows one send in flight, so each send starts after the
            // one before it has ended.
            lock (this)
            {
                var ws = webSocket;
                // ContinueWith runs whether the previous send succeeded or failed, so one failure
                // does not block later sends. Unwrap makes lastSend complete when SendAsync does,
                // not when it is merely started.
                lastSend = lastSend.ContinueWith(t => ws.SendAsync(byteToSend, WebSocketMessageType.Text, true, default)).Unwrap();
            }
        }
    }
}
