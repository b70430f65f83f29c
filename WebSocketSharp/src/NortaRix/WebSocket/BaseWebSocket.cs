/*
 * Runs a self-reconnecting WebSocket client on top of an IWebSocket implementation chosen by
 * ClientType, and leaves message handling and lifecycle hooks to subclasses. Start stops any
 * earlier session, builds and connects a new socket, and for non-MS types starts a long-running
 * SendLoop that drains a shared queue. MS types bypass the queue and send directly. Once the
 * socket opens, a heartbeat task sends a message every heartBeatInterval ms. While Running is
 * true, close and error events tear the socket down, wait, and reconnect to the stored URL. Stop
 * clears Running first, then the heartbeat, queue and socket.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using WebSocket4Net;
using SuperSocket.ClientEngine;
using WebSocketState = NortaRix.WebSocketState;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using System.Collections.Concurrent;
using System.Linq;


namespace NortaRix.WebSocket
{
    /// <summary>
    /// One queued outgoing item; a Heartbeat type keeps the send out of LastSentDT and the send
    /// log.
    /// </summary>
    public struct VZWebSocketSendMessage
    {
        public VZWebSocketSendMessageType MessageType { get; set; }

        public string Content { get; set; }
    }

    public enum VZWebSocketSendMessageType
    {
        Normal,
        Heartbeat
    }

    public abstract class BaseWebSocket : IDisposable
    {
        private ConcurrentQueue<VZWebSocketSendMessage> msgQueue;
        private AutoResetEvent waitEvent;

        private CancellationTokenSource tokenSource;

        private Task sendTask;
        private IWebSocket m_WebSocket;
        /// <summary>
        /// Volatile because socket event threads, Stop and the open handler all write it; it stops
        /// onOpend and the heartbeat from starting twice for one connection.
        /// </summary>
        private volatile bool isOpen;

        /// <summary>
        /// Cap on queued messages while the socket is not Open; SendLoop raises anything below 1500
        /// up to 1500.
        /// </summary>
        protected virtual int DropSendWhenFullCount { get; } = 3000;

        private CancellationTask heartBeatTask;
        private volatile bool heartBeat;

        public string wsUrl { get; private set; }

        public bool Running { get; private set; }

        public ClientType ClientType { get; private set; }

        /// <summary>
        /// These three types skip the queue and SendLoop, and Send writes straight to the socket.
        /// </summary>
        public bool IsMS => this.ClientType == NortaRix.ClientType.MS || this.ClientType == NortaRix.ClientType.MS2
            || this.ClientType == NortaRix.ClientType.WebSocket4Net2;

        /// <summary>
        /// Stays MinValue until a non-heartbeat message leaves through SendLoop; direct MS sends
        /// never update it.
        /// </summary>
        public DateTime LastSentDT { get; private set; } = DateTime.MinValue;

        private int heartBeatInterval = 4000;


        protected BaseWebSocket(ClientType ct, int heartBeatInterval = 4000)
        {
            this.ClientType = ct;
            this.heartBeatInterval = heartBeatInterval;
            this.msgQueue = new ConcurrentQueue<VZWebSocketSendMessage>();
            this.waitEvent = new AutoResetEvent(false);
        }

        protected BaseWebSocket(bool use4Net, int heartBeatInterval = 4000)
            : this(use4Net ? ClientType.WebSocket4Net : ClientType.MS, heartBeatInterval)
        {

        }

        /// <summary>
        /// Stop returns at once unless Running, so calling Start again tears down the old session
        /// first. tokenSource is created before NewConn because the non-MS Send and SendLoop read
        /// it.
        /// </summary>
        public void Start(string wsUrl)
        {
            Stop();
            Running = true;

            tokenSource = new CancellationTokenSource();

            onStartBefore();
            NewConn(wsUrl);
            this.wsUrl = wsUrl;

            if (!IsMS)
                sendTask = Task.Factory.StartNew(SendLoop, tokenSource.Token, TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            onStart();
        }

        /// <summary>
        /// Synchronized locks on this instance, so reconnect attempts from error and close handlers
        /// build sockets one at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void NewConn(string wsUrl)
        {
            // An empty URL leaves m_WebSocket null; Send and HasMsg then do nothing.
            if (string.IsNullOrEmpty(wsUrl)) return;
            try
            {
                IWebSocket socket = null;
                // MS and MS2 both get MSSocketWrapper; WebSocketSharp and UWP_StreamDeck both fall
                // through to WebScoketSharpWrapper.
                if (ClientType == ClientType.WebSocket4Net)
                {
                    socket = new WebSocket4NetWrapper(wsUrl);
                }
                else if (ClientType == ClientType.WebSocket4Net2)
                {
                    socket = new WebSocket4NetWrapper2(wsUrl);
                }
                else if (ClientType == ClientType.MS)
                {
                    socket = new MSSocketWrapper(wsUrl);
                }
                else if (ClientType == ClientType.MS2)
                {
                    socket = new MSSocketWrapper(wsUrl);
                }
                else
                {
                    socket = new WebScoketSharpWrapper(wsUrl);
                }

                m_WebSocket = socket;
                // Handlers go on before Connect so early events from this socket are seen; any
                // exception while building or connecting is swallowed, leaving no retry until
                // another event arrives.
                socket.OnClose += WebSocket_OnClose;
                socket.OnError += WebSocket_OnError;
                socket.OnOpen += WebSocket_OnOpen;
                socket.OnMessage += WebSocket_OnMessage;
                socket.Connect();
            }
            catch
            {
            }
        }

        private void WebSocket_OnMessage(object sender, string e)
        {
            if (e == null) return;
            // Drops messages still arriving from a socket that has already been replaced.
            if (m_WebSocket != sender) return;
            if (!string.IsNullOrEmpty(e))
            {
                onMessageReceived(e);
            }
        }

        private void WebSocket_OnOpen(object sender, EventArgs e)
        {
            if (m_WebSocket != null && !isOpen && Running)
            {
                isOpen = true;
                onOpend();
                StartHeartBeat();
            }
        }
        /// <summary>
        /// Runs on the socket's event thread and blocks it for 5 s before reconnecting. Because
        /// CloseWS detaches the handlers first, a close event raised afterwards by the same socket,
        /// as MSSocketWrapper does from its finally block, does not start a second reconnect.
        /// </summary>
        private protected void WebSocket_OnError(object sender, Exception e)
        {
            isOpen = false;

            if (Running)
            {
                CloseWS();
                Thread.Sleep(5000);
                NewConn(wsUrl);
            }
        }
        private void WebSocket_OnClose(object sender, string e)
        {
            isOpen = false;
            if (Running)
            {
                LogInfo("WebSocket_OnClose type:" + GetType().FullName
                    + " reason:" + e);

                // Same teardown and reconnect as the error path, but after 3 s.
                CloseWS();
                Thread.Sleep(3000);
                NewConn(wsUrl);
            }
        }

        private void M_WebSocket_Error(object sender, ErrorEventArgs e)
        {
            isOpen = false;
            if (Running)
            {
                LogInfo("M_WebSocket_Error type:" + GetType().FullName + " reason:" + e.Exception.Message);
                CloseWS();
                Thread.Sleep(5000);
                NewConn(wsUrl);
            }
        }

        /// <summary>
        /// Pause in ms after each queued send attempt, so with the default of 10 at most about 100
        /// messages go out per second.
        /// </summary>
        protected virtual int SendMessageInterval => 10;

        protected abstract void onMessageReceived(string msg);

        protected virtual void onHeartBeat() { }
        protected abstract void onStop();

        protected virtual void onStartBefore()
        {
        }
        protected abstract void onStart();

        protected abstract void onOpend();

        protected virtual void onDisposed() { }

        /// <summary>
        /// Each successful open replaces the heartbeat task. With the default interval of 4000, a
        /// heartbeat is sent about every 4 s until Stop clears heartBeat.
        /// </summary>
        private void StartHeartBeat()
        {
            if (Running)
            {
                heartBeat = false;
                heartBeatTask?.Stop(1000);
                heartBeatTask = null;
                heartBeatTask = TaskExt.RealTimeRun(() =>
                {
                    heartBeat = true;
                    while (heartBeat)
                    {
                        SendHeartContent();
                        Thread.Sleep(heartBeatInterval);
                    }
                });
            }
        }

        /// <summary>
        /// Goes through Send, so for non-MS types the heartbeat is queued and dropped whenever the
        /// socket is not Open.
        /// </summary>
        protected virtual void SendHeartContent()
        {
            Send("HEARTBEAT 1", VZWebSocketSendMessageType.Heartbeat);
        }

        /// <summary>
        /// Handlers are removed before Close so the close event from this deliberate shutdown does
        /// not reach WebSocket_OnClose and trigger a reconnect. m_WebSocket is cleared in finally
        /// even if Close throws.
        /// </summary>
        public void CloseWS()
        {
            try
            {
                var ws = m_WebSocket;
                if (ws != null)
                {
                    ws.OnClose -= WebSocket_OnClose;
                    ws.OnOpen -= WebSocket_OnOpen;
                    ws.OnMessage -= WebSocket_OnMessage;
                    ws.OnError -= WebSocket_OnError;
                    ws.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                m_WebSocket = null;
            }
        }
        /// <summary>
        /// For MS types the message type is ignored and the text goes straight to the socket.
        /// </summary>
        public virtual void Send(string msg, VZWebSocketSendMessageType type = VZWebSocketSendMessageType.Normal)
        {
            var ws = m_WebSocket;
            if (IsMS)
            {
                if (ws == null || string.IsNullOrWhiteSpace(msg)) return;

                ws.Send(msg);
                return;
            }

            // Messages sent while cancelled or not Open are discarded rather than queued;
            // otherwise waitEvent wakes SendLoop from its wait.
            if (ws == null || tokenSource.IsCancellationRequested
                || string.IsNullOrWhiteSpace(msg)) return;
            if (ws.ReadyState != WebSocketState.Open)
            {
                return;
            }
            msgQueue.Enqueue(new() { Content = msg, MessageType = type });

            waitEvent.Set();

        }
        /// <summary>
        /// True only for a non-MS client whose socket is Open and whose queue holds at least one
        /// message.
        /// </summary>
        public virtual bool HasMsg()
        {
            if (IsMS) return false;
            var ws = m_WebSocket;
            if (ws == null || tokenSource.IsCancellationRequested)
                return false;
            if (ws.ReadyState != WebSocketState.Open)
            {
                return false;
            }
            return msgQueue.Count > 0;
        }

        /// <summary>
        /// Hook run on the send-loop thread just before each queued message is written.
        /// </summary>
        public virtual void SendBefore(VZWebSocketSendMessage msg)
        {

        }

        /// <summary>
        /// Running is cleared first so close events raised during teardown do not reconnect. The
        /// queue is emptied so SendLoop finds nothing to send; if it does not finish within 1000
        /// ms, for example while sleeping in WaitOne(3000), the token is cancelled. wsUrl is
        /// cleared even if onStop throws.
        /// </summary>
        public void Stop()
        {
            if (!Running) return;
            Running = false;
            isOpen = false;
            try
            {
                heartBeat = false;
                heartBeatTask?.Stop(1000);
                heartBeatTask = null;


                while (msgQueue.Count > 0)
                {
                    msgQueue.TryDequeue(out _);
                }

                var completed = sendTask?.Wait(1000);
                if (completed == false)
                {
                    tokenSource?.Cancel();
                }
                CloseWS();
                onStop();
            }
            finally
            {
                wsUrl = null;
            }
        }
        public virtual void LogInfo(string msg)
        {
        }
        /// <summary>
        /// The head message is only peeked, and is dequeued after a send that does not throw. A
        /// failed send leaves it at the head to be retried after SendMessageInterval. With
        /// DropSendWhenFullCount at the default 3000, the cap is 3000; an override of 1000 becomes
        /// 1500.
        /// </summary>
        private void SendLoop()
        {
            if (IsMS) return;
            var boundedCapacity = Math.Min(int.MaxValue, Math.Max(DropSendWhenFullCount, 1500));
            var token = tokenSource.Token;
            while (Running && !token.IsCancellationRequested)
            {
                var ws = m_WebSocket;
                if (ws != null && msgQueue.Count > 0 && msgQueue.TryPeek(out VZWebSocketSendMessage message))
                {
                    if (ws == null || tokenSource.IsCancellationRequested
                    || string.IsNullOrWhiteSpace(message.Content))
                        continue;


                    // While the socket is not Open, the loop sleeps one heartbeat interval, then
                    // drops the oldest messages until the queue is back at the cap.
                    if (ws.ReadyState != WebSocketState.Open)
                    {
                        Thread.Sleep(heartBeatInterval);
                        while (msgQueue.Count > boundedCapacity)
                        {
                            msgQueue.TryDequeue(out _);
                        }
                        continue;
                    }
                    try
                    {
                        if (!string.IsNullOrEmpty(message.Content))
                        {
                            SendBefore(message);
                            ws.Send(message.Content);
                            if (message.MessageType != VZWebSocketSendMessageType.Heartbeat)
                            {
                                LastSentDT = DateTime.Now;
                                var excerpt = message.Content.Length <= 50 ? message.Content : message.Content.Substring(0, 50);
                                LogInfo($"[{GetType()}] WEBSOCKET SEND:{excerpt} [{LastSentDT}]");
                            }
                        }
                        msgQueue.TryDequeue(out _);
                    }
                    catch (Exception ex)
                    {
                        LogInfo("WEBSOCKET SEND ERROR:" + ex.Message);
                    }
                    Thread.Sleep(SendMessageInterval);
                }
                else
                {

                    // Waits for Send to signal, or at most 3 s, so Running and the token are
                    // rechecked even when nothing is queued.
                    waitEvent.WaitOne(3000);
                }
            }
        }

        public void Dispose()
        {
            Stop();
            onDisposed();
        }

    }
}
