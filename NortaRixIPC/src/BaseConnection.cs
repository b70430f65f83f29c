using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using NortaRix.IPC.Protocol;
using NortaRix.IPC.Serializer;

namespace NortaRix.IPC
{
    /// <summary>
    /// One end of a message link over two one-way pipes: packets sent with Send go out in order on
    /// WritePipeName, packets coming in on ReadPipeName go to the handler registered for their key.
    /// A packet is a 4-byte header length, the header, then the body, each made by the serializer.
    /// </summary>
    public abstract class BaseConnection : IConnection, IDisposable
    {
        protected IPipeEx pipeEx;

        protected CancellationTokenSource tokenSource;

        protected ISerializer serializer = new JsonSerializaer();

        private readonly Dictionary<string, Action<PacketHeader, byte[]>> handlers = new Dictionary<string, Action<PacketHeader, byte[]>>();

        private readonly ConcurrentQueue<byte[]> sendQueue = new ConcurrentQueue<byte[]>();

        private readonly SemaphoreSlim sendSignal = new SemaphoreSlim(0);

        public string ReadPipeName { get; private set; }

        public string WritePipeName { get; private set; }

        protected BaseConnection(string readPipeName, string writePipeName)
        {
            ReadPipeName = readPipeName;
            WritePipeName = writePipeName;
        }

        protected abstract void CreatePipe();

        /// <summary>
        /// A later handler for the same key replaces the earlier one.
        /// </summary>
        public void AddHandler<T>(string key, Action<PacketHeader, IConnection, T> handler) where T : class
        {
            lock (handlers)
            {
                handlers[key] = (header, body) => handler(header, this, serializer.ToObject<T>(body));
            }
        }

        /// <summary>
        /// Queues the packet; it goes out once the link is started and the other side is there.
        /// </summary>
        public void Send<T>(string key, T obj) where T : class
        {
            var header = serializer.ToBuffer(new PacketHeader { Key = key });
            var body = serializer.ToBuffer(obj);
            var buffer = new byte[4 + header.Length + body.Length];
            BitConverter.GetBytes(header.Length).CopyTo(buffer, 0);
            header.CopyTo(buffer, 4);
            body.CopyTo(buffer, 4 + header.Length);
            sendQueue.Enqueue(buffer);
            sendSignal.Release();
        }

        public void Start()
        {
            if (tokenSource != null && !tokenSource.IsCancellationRequested)
            {
                return;
            }
            tokenSource = new CancellationTokenSource();
            CreatePipe();
            var pipe = pipeEx;
            var token = tokenSource.Token;
            Task.Run(() => ReadLoop(pipe, token));
            Task.Run(() => WriteLoop(pipe, token));
        }

        public void Stop()
        {
            tokenSource?.Cancel();
            pipeEx?.Dispose();
            pipeEx = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task ReadLoop(IPipeEx pipe, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var buffer = await pipe.Read();
                if (buffer.Length > 4 && !token.IsCancellationRequested)
                {
                    Dispatch(buffer);
                }
            }
        }

        private async Task WriteLoop(IPipeEx pipe, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await sendSignal.WaitAsync(token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                sendQueue.TryDequeue(out var buffer);
                // A failed write is tried again, so the packets keep their order.
                while (!await pipe.Write(buffer))
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }
        }

        private void Dispatch(byte[] buffer)
        {
            try
            {
                var headerLength = BitConverter.ToInt32(buffer, 0);
                var header = serializer.ToObject<PacketHeader>(Slice(buffer, 4, headerLength));
                var body = Slice(buffer, 4 + headerLength, buffer.Length - 4 - headerLength);
                Action<PacketHeader, byte[]> handler;
                lock (handlers)
                {
                    handlers.TryGetValue(header.Key, out handler);
                }
                handler?.Invoke(header, body);
            }
            catch (Exception ex)
            {
                Logging.Impl.Error($"readPipeName:{ReadPipeName},writePipeName:{WritePipeName},reason:{ex.Message}");
            }
        }

        private static byte[] Slice(byte[] buffer, int offset, int count)
        {
            var part = new byte[count];
            Array.Copy(buffer, offset, part, 0, count);
            return part;
        }
    }
}
