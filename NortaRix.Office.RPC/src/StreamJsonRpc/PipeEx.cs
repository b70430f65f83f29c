/*
 * Keeps a two-way JSON-RPC link between processes over two named pipes. Start launches two
 * background threads. One listens on PipeName and serves Service to whoever connects. The other
 * connects to PipeName2 and stores a typed proxy of T, which GetProxy hands out once it is alive.
 * Both loops retry after failures until Stop clears Running and cancels CTS, and the two
 * subclasses swap the pipe suffixes so that each side's listener meets the other side's connector.
 */
using Microsoft.VisualStudio.Threading;
using StreamJsonRpc;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;

namespace NortaRix.StreamJsonRpc
{
    internal class PipeEx<T> where T : class
    {
        private System.Threading.Thread thServer;
        private System.Threading.Thread thClient;
        /// <summary>
        /// Proxy from the latest outgoing connection. OnLoop2 sets it and clears it on disconnect
        /// or failure, and GetProxy reads it.
        /// </summary>
        private T tmpProxy;

        public string PipeName { get; private set; }
        public string PipeName2 { get; private set; }
        public object Service { get; private set; }
        public bool Running { get; private set; }
        public System.Threading.CancellationTokenSource CTS { get; private set; }

        /// <summary>
        /// A caller-supplied token source is shared. Without one, a fresh source is made, so CTS is
        /// never null.
        /// </summary>
        public PipeEx(string pipeName, string pipeName2, object service, System.Threading.CancellationTokenSource cts = null)
        {
            PipeName = pipeName;
            PipeName2 = pipeName2;
            Service = service;
            CTS = cts;
            if (this.CTS == null)
            {
                CTS = new System.Threading.CancellationTokenSource();
            }
        }
        public void Start()
        {
            if (this.Running)
            {
                return;
            }
            this.Running = true;
            // After Stop the source stays cancelled, so a restart needs a new one; otherwise every
            // connect and wait would be cancelled at once.
            if (CTS.IsCancellationRequested)
            {
                CTS = new System.Threading.CancellationTokenSource();
            }
            thServer = new System.Threading.Thread(this.OnLoop)
            {
                IsBackground = true
            };
            this.thServer.Start();
            thClient = new System.Threading.Thread(this.OnLoop2)
            {
                IsBackground = true
            };
            this.thClient.Start();
        }
        public void Stop()
        {
            if (!Running)
            {
                return;
            }
            // Running is cleared before cancelling so that each loop, woken by the cancellation,
            // falls out of its while condition instead of retrying.
            Running = false;
            CTS.Cancel();
            thServer.Join();
            thClient.Join();
            CTS.Cancel();
        }

        public async System.Threading.Tasks.Task<T> GetProxy(int timeout = 5000, System.Threading.CancellationToken? cancellationToken = null)
        {
            // Returns at once if a proxy is already alive. Otherwise it polls IsAliveProxy on a
            // pool thread until that is true or timeout ms pass. A cancelled token also ends the
            // wait, and whatever tmpProxy then holds, possibly null, is returned.
            bool isAlive = IsAliveProxy(cancellationToken) 
                ? true 
                : await System.Threading.Tasks.Task.Factory.StartNew(()=> System.Threading.SpinWait.SpinUntil(()=> IsAliveProxy(cancellationToken), timeout), cancellationToken ?? default(System.Threading.CancellationToken));
            return isAlive ? tmpProxy : null;
        }
        /// <summary>
        /// A proxy counts as alive only if it is an undisposed IDisposableObservable. A requested
        /// cancellation also returns true, so the spin in GetProxy stops.
        /// </summary>
        private bool IsAliveProxy(System.Threading.CancellationToken? cancellationToken = null)
        {
            if (cancellationToken != null)
            {
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    return true;
                }
            }

            if (tmpProxy != null)
            {
                if (tmpProxy is Microsoft.IDisposableObservable dis && !dis.IsDisposed)
                {
                    return true;
                }
            }

            return false;
        }
        private async void OnLoop2()
        {
            while (this.Running)
            {
                try
                {
                    var stream = new NamedPipeClientStream(
                        ".",
                        (this.PipeName2),
                        PipeDirection.InOut,
                        PipeOptions.Asynchronous);

                    // Waits until the peer's listener accepts. Cancellation from Stop throws here,
                    // and the catch lets the loop recheck Running.
                    await stream.ConnectAsync(CTS.Token);

                    JsonRpc rpc = null;
                    var proxy = JsonRpc.Attach<T>(stream);
                    rpc = ((object)proxy as IJsonRpcClientProxy)?.JsonRpc;
                    if (rpc != null)
                    {
                        // When the link drops, the stream and proxy are released and tmpProxy is
                        // cleared, so GetProxy stops handing out a dead proxy.
                        rpc.Disconnected += (sender, e) =>
                        {
                            stream?.Dispose();
                            if (tmpProxy != null)
                            {
                                if (tmpProxy is IJsonRpcClientProxy jsonRpcClientProxy)
                                {
                                    jsonRpcClientProxy.Dispose();
                                    tmpProxy = null;
                                }
                            }
                        };
                    }

                    tmpProxy = proxy;
                    // A new client stream is opened only after this connection ends, so the live
                    // proxy is not replaced by connections that nobody serves.
                    if (rpc != null)
                    {
                        await rpc.Completion.WithCancellation(CTS.Token);
                    }
                }
                catch (Exception)
                {
                    // Any connect or wait failure, including cancellation, drops the proxy. The
                    // loop then retries, or exits if Stop has cleared Running.
                    tmpProxy = null;
                    continue;
                }

            }
        }
        private async void OnLoop()
        {
            while (Running)
            {
                NamedPipeServerStream stream = null;
                try
                {
                    // -1 equals NamedPipeServerStream.MaxAllowedServerInstances, so the number of
                    // instances with this name is limited only by the system.
                    stream = new NamedPipeServerStream(
                        PipeName,
                        PipeDirection.InOut,
                        -1,//maxNumberOfServerInstances,
                        PipeTransmissionMode.Byte,
                        System.IO.Pipes.PipeOptions.Asynchronous);

                    await stream.WaitForConnectionAsync(CTS.Token);

                    // Because the connection is handled inline, only one incoming connection is
                    // served at a time. The next listener is created after this one ends.
                    await ResponseAsync(stream);
                }
                catch
                {
                    // Ignore lost connections from terminated listeners and just start
                    // up another connection to handle our next connection.
                    continue;
                }
            }
        }
        /// <summary>
        /// Serves Service over one accepted connection until the peer disconnects or CTS is
        /// cancelled, then the using blocks dispose both the JsonRpc and the stream. With no stream
        /// or no service it returns without using the connection.
        /// </summary>
        private async Task ResponseAsync(NamedPipeServerStream stream)
        {
            if (stream == null)
            {
                return;
            }
            if (this.Service == null)
            {
                return;
            }

            using (stream)
            {
                using (var rpc = JsonRpc.Attach(stream, this.Service))
                {
                    // When the caller disposes their connection, our side will promptly get disconnected too.
                    await rpc.Completion.WithCancellation(CTS.Token);
                }
            }
        }
    }
    internal sealed class PipeServerEx<T> : PipeEx<T> where T : class
    {
        /// <summary>
        /// For base name "doc", this side listens on "doc_1" and connects to "doc_2".
        /// </summary>
        public PipeServerEx(string pipeName, object service, System.Threading.CancellationTokenSource cts = null)
            : base(pipeName + "_1", pipeName + "_2", service, cts)
        {
        }
    }
    internal sealed class PipeClientEx<T> : PipeEx<T> where T : class
    {
        /// <summary>
        /// Uses the reverse suffixes, listening on "doc_2" and connecting to "doc_1", so it pairs
        /// with a PipeServerEx of the same base name.
        /// </summary>
        public PipeClientEx(string pipeName, object service, System.Threading.CancellationTokenSource cts = null)
            : base(pipeName + "_2", pipeName + "_1", service, cts)
        {
        }
    }
}
