/*
 * Wraps a PipeClientEx that serves the given IBrowserOperation and hands back an IBrowserEvent
 * proxy; Start, Stop and GetProxy forward straight to it.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NortaRix.StreamJsonRpc;

namespace NortaRix.WebView.RPC
{
    public sealed class WV2RPCClient
    {
        private readonly PipeClientEx<IBrowserEvent> _client;
        private readonly IBrowserOperation _oper;
        private readonly string _pipeName;

        public WV2RPCClient(string pipeName, IBrowserOperation oper)
        {
            _pipeName = pipeName;
            _oper = oper;
            // Give this the same pipeName as the server; PipeClientEx swaps the suffixes so the
            // two ends pair up.
            _client = new PipeClientEx<IBrowserEvent>(pipeName, oper);
        }

        public void Start() => _client.Start();

        public void Stop() => _client.Stop();

        public async Task<IBrowserEvent> GetProxy() => await _client.GetProxy();
    }
}
