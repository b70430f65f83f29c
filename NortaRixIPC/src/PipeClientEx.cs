/*
 * Sends and receives byte messages over two named pipes on the local machine, one pipe for each
 * direction, and opens a new client connection for every call. Write connects, sends the whole
 * buffer and, on Windows, waits until the server has read it. Read connects and collects chunks
 * until the server ends the stream. Both use the shared cancellation source to abort pending
 * connects and transfers. A failure is logged, followed by a two-second pause unless cancelled,
 * and is reported as false or an empty array.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using NortaRix.Logging;

namespace NortaRix.IPC
{
    public class PipeClientEx : IPipeEx
    {
        /// <summary>
        /// Chunk size for each read; a longer message arrives over several loop passes, e.g. 10000
        /// bytes as 4096, 4096 and 1808.
        /// </summary>
        public const int READ_SIZE = 4096;

        private string readPipeName;
        private string writePipeName;

        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Each call replaces these fields with its newest stream, so Dispose can only reach the
        /// most recent one in each direction.
        /// </summary>
        private NamedPipeClientStream readStream;
        private NamedPipeClientStream writeStream;

        public PipeClientEx(string readPipeName, string writePipeName, CancellationTokenSource cancellationTokenSource)
        {
            this.readPipeName = readPipeName;
            this.writePipeName = writePipeName;

            this.cancellationTokenSource = cancellationTokenSource;
        }

        public async Task<bool> Write(byte[] buffer)
        {
            try
            {
                // "." names the local machine; the anonymous level keeps the server from acting
                // under the client's identity.
                using (writeStream = new NamedPipeClientStream(
                    ".",
                    writePipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous,
                    TokenImpersonationLevel.Anonymous))
                {
                    // Waits for a free server instance; cancelling the shared source ends the wait
                    // with an exception, which the handler below catches.
                    await writeStream.ConnectAsync(cancellationTokenSource.Token);
                    await writeStream.WriteAsync(buffer, 0, buffer.Length, cancellationTokenSource.Token);
					// Blocks until the server has read everything, so the pipe is not closed while
					// data is still unread. Windows only: Mono lacks the call, and there the data
					// written stays readable after the close.
					if (Environment.OSVersion.Platform == PlatformID.Win32NT)
					{
						writeStream.WaitForPipeDrain();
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
                // False means the buffer may not have been delivered, so the caller decides
                // whether to send it again.
                return false;
            }
        }

        public async Task<byte[]> Read()
        {
            // Failures return this empty array rather than null, so callers can always check
            // Length.
            var buffer = new byte[0];

            try
            {
                using (readStream = new NamedPipeClientStream(
                    ".",
                    readPipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous,
                    TokenImpersonationLevel.Anonymous))
                {
                    await readStream.ConnectAsync(cancellationTokenSource.Token);
                    var rbuffer = new byte[READ_SIZE];
                    var len = 0;
                    using (var ms = new MemoryStream())
                    {
                        // The loop stops only when ReadAsync returns 0, which happens once the
                        // server closes its end, so each connection carries exactly one message.
                        while ((len = await readStream.ReadAsync(rbuffer, 0, READ_SIZE, cancellationTokenSource.Token)) > 0)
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

        public void Dispose()
        {
            // Cancelling first makes any awaited connect or read end before its stream is
            // disposed.
            cancellationTokenSource.Cancel();
            // Each stream is disposed in its own try so one error cannot skip the other; this also
            // covers a stream that was never created.
            try
            {
                writeStream.Dispose();
            }
            catch { }

            try
            {
                readStream.Dispose();
            }
            catch { }
        }
    }
}
