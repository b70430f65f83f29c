/*
 * Keeps a WebSocket client connected and passes queued text messages to it, for subclasses that
 * supply the event hooks. Start tears down any earlier run, opens a connection asynchronously and
 * launches a long-running send loop. Send only enqueues, and the loop drains the queue in order
 * while the socket is open. Socket events call back into the abstract hooks, start a heartbeat on
 * open, and reconnect after a pause while Running is true. Stop clears Running first so those
 * handlers stop reconnecting, then empties the queue, ends the loop and closes the socket.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using WebSocketSharp;

namespace NortaRix {
    public abstract class WebSocketBase : IDisposable {
        public string wsUrl { get; private set; }

        /// <summary>
        /// 是否运行。
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Shared by Send, which adds messages, and SendLoop, which removes them. A message stays
        /// at the head until it has been sent, so a failed send is retried rather than lost.
        /// </summary>
        private ConcurrentQueue<String> msgQueue;
        /// <summary>
        /// Heartbeat period in milliseconds, passed straight to System.Timers.Timer.
        /// </summary>
        private int heartBeatInterval = 4000;

        private CancellationTokenSource tokenSource;
        private Task sendTask;
        private WebSocketSharp.WebSocket m_WebSocket;

        /// <summary>
        /// Written from socket event threads. It makes onOpend and the heartbeat start only once
        /// per connection, until an error or close resets it.
        /// </summary>
        private volatile bool isOpen;
        private System.Timers.Timer heartBeatTimer;

        protected abstract void onMessageReceived (string msg);

        protected abstract void onStop ();

        protected abstract void onStart ();

        protected abstract void onOpend ();

        protected abstract void SendSuccessed (string msg);

        protected WebSocketBase (int heartBeatInterval = 4000){
            this.heartBeatInterval = heartBeatInterval;
            msgQueue = new ConcurrentQueue<string> ();
        }

        public void Start (string wsUrl){
            // Stopping first discards any earlier connection, timer and queued messages before the
            // new run begins.
            Stop ();
            Running = true;
            
            tokenSource = new CancellationTokenSource ();
            onStartBefore ();
            NewConn (wsUrl);
            this.wsUrl = wsUrl;
            // LongRunning gives the blocking, sleep-based loop its own thread instead of tying up
            // a pool thread.
            sendTask = Task.Factory.StartNew (SendLoop,
                tokenSource.Token, TaskCreationOptions.LongRunning,
                TaskScheduler.Current);

            onStart ();
        }

        private void NewConn (string wsUrl){
            if (string.IsNullOrEmpty (wsUrl)) return;
            try {
                // Handlers are attached before ConnectAsync, which returns at once. The result
                // then arrives through OnOpen, OnError or OnClose.
                var socket = new WebSocketSharp.WebSocket (wsUrl);
                m_WebSocket = socket;
                socket.OnClose += WebSocket_OnClose;
                socket.OnError += WebSocket_OnError;
                socket.OnOpen += WebSocket_OnOpen;
                socket.OnMessage += WebSocket_OnMessage;
                socket.ConnectAsync ();
            } catch {
            }
        }

        private void WebSocket_OnMessage (object sender, MessageEventArgs e){
            if (e == null) return;
            // Events from a socket that has since been replaced are ignored.
            if (m_WebSocket != sender) return;

            if (!string.IsNullOrEmpty (e.Data)){
                onMessageReceived (e.Data);
            }
        }

        private void WebSocket_OnOpen (object sender, EventArgs e){
            if (m_WebSocket != null && !isOpen){
                isOpen = true;
                onOpend ();
                StartHeartBeat ();
            }
        }

        private void WebSocket_OnError (object sender, ErrorEventArgs e){
            isOpen = false;
            if (Running){
                if (e.Exception != null){
                    System.Diagnostics.Trace.WriteLine ("Socket error,reason :" + e.Exception.Message);
                }
                // The handler is detached before reconnecting, so a further error from this same
                // socket does not start a second reconnect. The 5-second sleep blocks the event
                // thread.
                m_WebSocket.OnError -= WebSocket_OnError;
                Thread.Sleep (5000);
                NewConn (wsUrl);
            }
        }

        private void WebSocket_OnClose (object sender, CloseEventArgs e){
            isOpen = false;
            if (Running){
                var closed = sender as WebSocketSharp.WebSocket;
                if (closed != null) closed.OnClose -= WebSocket_OnClose;
                // The close handler is detached from every closed socket. Only a close of the
                // current socket leads to a reconnect, after 3 seconds.
                if (closed != m_WebSocket) return;
                Thread.Sleep (3000);
                NewConn (wsUrl);
            }
        }

        private void M_WebSocket_Error (object sender, System.IO.ErrorEventArgs e){
            isOpen = false;
            if (Running){
                Thread.Sleep (5000);
                NewConn (wsUrl);
            }
        }

        protected virtual void onHeartBeat (){
        }

        protected virtual void onStartBefore (){
        }

        private void StartHeartBeat (){
            // Any timer left from an earlier open is stopped so that heartbeats do not stack up
            // after a reconnect.
            heartBeatTimer?.Stop ();
            heartBeatTimer?.Dispose ();

            heartBeatTimer = new System.Timers.Timer (heartBeatInterval);
            Action doAction = () =>{
                onHeartBeat ();
            };
            heartBeatTimer.Elapsed += (sender, e) =>{
                doAction.Invoke ();
            };
            heartBeatTimer.Start ();
            // Fires one heartbeat at once, then one every heartBeatInterval ms (4000 by default)
            // on a timer thread.
            doAction.Invoke ();
        }

        /// <summary>
        /// 关闭websocket连接并清空。
        /// </summary>
        public void CloseWS (){
            try{
                var socket = m_WebSocket;
                if (socket != null){
                    // Handlers are removed before Close, so the close event cannot set off a
                    // reconnect.
                    socket.OnClose -= WebSocket_OnClose;
                    socket.OnOpen -= WebSocket_OnOpen;
                    socket.OnMessage -= WebSocket_OnMessage;
                    socket.OnError -= WebSocket_OnError;
                    socket.Close ();
                }
            }catch (Exception){
            }finally{
                m_WebSocket = null;
            }
        }

        public void Send (string msg){
            if (m_WebSocket == null || tokenSource.IsCancellationRequested || string.IsNullOrWhiteSpace (msg)) return;

            // Messages sent while the socket is not open are dropped, not queued.
            if (m_WebSocket.ReadyState != WebSocketSharp.WebSocketState.Open){
                return;
            }

            msgQueue.Enqueue (msg);
        }

        /// <summary>
        /// 停止websocket
        /// 可重新连接
        /// </summary>
        public void Stop (){
            if (!Running){
                return;
            }

            Running = false;
            isOpen = false;

            try{
                heartBeatTimer?.Stop ();
                heartBeatTimer?.Dispose ();
                heartBeatTimer = null;

                // The queue is emptied before the wait so the send loop has nothing left to send.
                // With Running false it exits, and the token is cancelled only if that takes more
                // than one second.
                while (msgQueue.Count > 0){
                    msgQueue.TryDequeue (out _);
                }
                if (sendTask?.Wait (1000) == false){
                    tokenSource?.Cancel ();
                }

                CloseWS ();
                onStop ();
            }finally{
                // The URL is cleared even if closing or onStop throws.
                wsUrl = null;
            }
        }

        private void SendLoop (){
            var token = tokenSource.Token;
            while (Running && !token.IsCancellationRequested){
                while (m_WebSocket != null && msgQueue.Count > 0 && !token.IsCancellationRequested){
                    while (!token.IsCancellationRequested && msgQueue.TryPeek (out string msg)){
                        // Clears Running.
                        if (m_WebSocket == null || tokenSource.IsCancellationRequested || string.IsNullOrWhiteSpace (msg)){
                            Thread.Sleep (500);
                            continue;
                        }

                        // While reconnecting, the backlog is cut to 500 from the front. For
                        // example, 620 queued messages lose the 120 oldest.
                        if (m_WebSocket.ReadyState != WebSocketSharp.WebSocketState.Open){
                            Thread.Sleep (2000); //等待重连

                            while (msgQueue.Count > 500){
                                msgQueue.TryDequeue (out _);
                            }
                            continue;
                        }

                        try{
                            if (!string.IsNullOrEmpty (msg)){
                                m_WebSocket.Send (msg);
                                SendSuccessed (msg);
                            }
                            // The message is removed only after Send and SendSuccessed succeed. If
                            // either throws, the same message is tried again on the next pass.
                            msgQueue.TryDequeue (out _);
                        }catch (Exception ex){
                            System.Diagnostics.Trace.WriteLine ("WEBSOCKET SEND ERROR:" + ex.Message);
                        }
                        // The short pause spaces out sends. The outer 100 ms sleep idles the loop
                        // when the queue is empty.
                        Thread.Sleep (10);
                    }
                }
                Thread.Sleep (100);
            }
        }

        public void Dispose (){
            Stop ();
        }
    }
}
