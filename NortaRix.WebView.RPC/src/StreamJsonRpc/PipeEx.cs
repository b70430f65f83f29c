/*
 * Runs a JSON-RPC link in both directions over two named pipes, each on its own background thread.
 * OnLoop listens on PipeName and serves Service to each connecting client until that connection
 * completes. OnLoop2 connects as a client to PipeName2 and caches a JsonRpc proxy of T in
 * tmpProxy. GetProxy hands out that cached proxy, and a disconnect clears it. Start and Stop flip
 * Running and share CTS, whose token ends the pending waits of both loops.
 */
using Microsoft;
using Microsoft.VisualStudio.Threading;
using StreamJsonRpc;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.StreamJsonRpc
{
    internal class PipeEx<T> where T : class
    {
        #region Fields

        private Thread thServer;

        private Thread thClient;

        /// <summary>
        /// The latest client proxy: OnLoop2 sets it, and a disconnect or failed connect clears it.
        /// GetProxy reads it from any thread.
        /// </summary>
        private T tmpProxy;
        
        #endregion Fields

        #region Properties

        public string PipeName { get; private set; }

        /// <summary>
        /// The pipe OnLoop2 connects to as a client, while PipeName is the one OnLoop listens on.
        /// </summary>
        public string PipeName2 { get; private set; }

        public object Service { get; private set; }

        public bool Running { get; private set; }

        public CancellationTokenSource CTS { get; private set; }
        
        #endregion Properties

        #region Methods

        public PipeEx(string pipeName, string pipeName2, object service, CancellationTokenSource cts = null)
        {
            PipeName = pipeName;
            PipeName2 = pipeName2;
            Service = service;
            CTS = cts;
            if (CTS == null )
            {
                CTS = new CancellationTokenSource();
            }
        }

        public void Start()
        {
            if (Running)
            {
                return;
            }
            Running = true;
            // A source cancelled by an earlier Stop would end the new loops' waits at once, so a
            // fresh one replaces it.
            if (CTS.IsCancellationRequested)
            {
                CTS = new CancellationTokenSource();
            }

            thServer = new Thread(OnLoop);
            thServer.IsBackground = true;
            thServer.Start();

            thClient = new Thread(OnLoop2);
            thClient.IsBackground = true;
            thClient.Start();
        }

        public void Stop()
        {
            if (!Running)
            {
                return;
            }
            Running = false;
            // Cancelling aborts the pending ConnectAsync, WaitForConnectionAsync and Completion
            // waits, so both loops can see Running as false.
            CTS.Cancel();
            thServer.Join();
            thClient.Join();
            CTS.Cancel();
        }

        public async Task<T> GetProxy(int timeout = 5000)
        {
            bool bSucced;
            if (IsAliveProxy())// test cache cnn
            {
                bSucced = true;
            }
            else
            {
                // SpinUntil blocks while it polls, so it runs on a pool task. With the default
                // 5000 ms it returns false after five seconds without a live proxy, and the caller
                // gets null.
                bSucced = await Task.Factory.StartNew(() => SpinWait.SpinUntil(IsAliveProxy, timeout));
            }
            if (bSucced)
            {
                return tmpProxy;
            }
            return null;
        }

        private bool IsAliveProxy()
        {
            if (tmpProxy != null)
            {
                // A proxy counts as alive only if it implements IDisposableObservable and reports
                // itself not disposed.
                if (tmpProxy is IDisposableObservable disObj && !disObj.IsDisposed)
                {
                    return true;
                }
            }
            return false;
        }

        private async void OnLoop2()
        {
            while (Running)
            {
                try
                {
                    var stream = new NamedPipeClientStream(".", PipeName2, PipeDirection.InOut, PipeOptions.Asynchronous);
                    await stream.ConnectAsync(CTS.Token);

                    // cnn success
                    JsonRpc jsonRpc = null;
                    var proxy = JsonRpc.Attach<T>(stream);
                    jsonRpc = (proxy as IJsonRpcClientProxy)?.JsonRpc;
                    if (jsonRpc != null)
                    {
                        // On disconnect the stream and cached proxy are disposed and cleared, so
                        // GetProxy waits for the next connection instead of returning a dead
                        // proxy.
                        jsonRpc.Disconnected += (sender, e) =>
                        {
                            stream?.Dispose();
                            if (tmpProxy != null)
                            {
                                if (tmpProxy is IJsonRpcClientProxy cp)
                                {
                                    cp.Dispose();
                                    tmpProxy = null;
                                }
                            }
                        };
                    }
                    tmpProxy = proxy;
                }
                catch (Exception)
                {
                    tmpProxy = null;// Refresh
                }
            }
        }

        private async void OnLoop()
        {
            while (Running)
            {
                try
                {
                    // -1 is NamedPipeServerStream.MaxAllowedServerInstances, so a new instance can
                    // be created each pass without hitting an instance limit.
                    var stream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await stream.WaitForConnectionAsync(CTS.Token);
                    await ResponseAsync(stream);
                }
                catch { }
            }
        }

        private async Task ResponseAsync(NamedPipeServerStream stream)
        {
            if (stream == null)
            {
                return;
            }
            if (Service == null)
            {
                return;
            }
            using (stream)
            {
                using (JsonRpc jsonRpc = JsonRpc.Attach(stream, Service))
                {
                    // Completion ends when the client disconnects; WithCancellation lets Stop end
                    // the wait early, and the usings then dispose the JsonRpc and the stream.
                    await jsonRpc.Completion.WithCancellation(CTS.Token);
                }
            }
        }

        #endregion Methods
    }
}
