/*
 * Client end of a paired pipe channel; it passes pipeName plus "_2" first and "_1" second, the
 * reverse of PipeServerEx.
 */
using System.Threading;
namespace NortaRix.StreamJsonRpc
{
    internal sealed class PipeClientEx<T> : PipeEx<T> where T : class
    {
        public PipeClientEx(string pipeName, object service, CancellationTokenSource cts = null) :
            base( pipeName + "_2", pipeName + "_1", service, cts)
        {
        }
    }
}
