using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.IPC
{
    /// <summary>
    /// Server side of the duplex link that PipeClientEx connects to: every Read waits for one
    /// client connection on the read pipe and takes its message, every Write waits for the client
    /// to connect to the write pipe and hands it one message.
    /// </summary>
    public class PipeServerEx : IPipeEx
    {
        public const int READ_SIZE = 4096;

        private string readPipeName;
        private string writePipeName;

        private CancellationTokenSource cancellationTokenSource;

        private NamedPipeServerStream readStream;
        private NamedPipeServerStream writeStream;

        public PipeServerEx(string readPipeName, string writePipeName, CancellationTokenSource cancellationTokenSource)
        {
            this.readPipeName = readPipeName;
            this.writePipeName = writePipeName;

            this.cancellationTokenSource = cancellationTokenSource;

            // Both pipes listen from the start: a client's connection then waits for its message
            // instead of retrying to connect.
            readStream = CreateStream(readPipeName);
            writeStream = CreateStream(writePipeName);
        }

        public async Task<bool> Write(byte[] buffer)
        {
            try
            {
                var stream = writeStream;
                await stream.WaitForConnectionAsync(cancellationTokenSource.Token);
                // The next instance listens before this one closes, so a client connecting in
                // between is kept instead of refused.
                writeStream = CreateStream(writePipeName);
                using (stream)
                {
                    await stream.WriteAsync(buffer, 0, buffer.Length, cancellationTokenSource.Token);
                    // Closing ends the message. On Windows a closed server end drops what the
                    // client has not read yet, so wait for it first (Mono lacks the call).
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        stream.WaitForPipeDrain();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.Impl.Error($"readPipeName:{readPipeName},writePipeName:{writePipeName},reason:{ex.Message}");
                // No pause once stopped: nothing retries then, and a timer started while the
                // program exits aborts Mono.
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    await Task.Delay(2000);
                }
                return false;
            }
        }

        public async Task<byte[]> Read()
        {
            var buffer = new byte[0];

            try
            {
                var stream = readStream;
                await stream.WaitForConnectionAsync(cancellationTokenSource.Token);
                // A client may connect and write its next message while this one is read: the
                // next instance already listens, so the message is not lost when this one closes.
                readStream = CreateStream(readPipeName);
                using (stream)
                {
                    var rbuffer = new byte[READ_SIZE];
                    var len = 0;
                    using (var ms = new MemoryStream())
                    {
                        // The client closes its end after writing, which ends the message.
                        while ((len = await stream.ReadAsync(rbuffer, 0, READ_SIZE, cancellationTokenSource.Token)) > 0)
                        {
                            ms.Write(rbuffer, 0, len);
                        }
                        buffer = ms.ToArray();
                        return buffer;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Impl.Error($"readPipeName:{readPipeName},writePipeName:{writePipeName},reason:{ex.Message}");
                // No pause once stopped: nothing retries then, and a timer started while the
                // program exits aborts Mono.
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    await Task.Delay(2000);
                }
                return buffer;
            }
        }

        private static NamedPipeServerStream CreateStream(string pipeName)
        {
            return new NamedPipeServerStream(
                pipeName,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);
        }

        public void Dispose()
        {
            // Cancelling first aborts pending waits for a connection and pending transfers.
            cancellationTokenSource.Cancel();
            try
            {
                writeStream?.Dispose();
            }
            catch { }

            try
            {
                readStream?.Dispose();
            }
            catch { }
        }
    }
}
