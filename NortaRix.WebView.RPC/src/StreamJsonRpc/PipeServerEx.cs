/*
 * Server end of a paired pipe channel; it passes pipeName plus "_1" first and "_2" second, the
 * reverse of PipeClientEx.
 */
using System.Threading;
namespace NortaRix.StreamJsonRpc
{
    internal sealed class PipeServerEx<T> : PipeEx<T> where T : class
    {
        public PipeServerEx(string pipeName, object service, CancellationTokenSource cts = null) :
            base( pipeName + "_1", pipeName + "_2", service, cts)
        {
        }
    }
}
