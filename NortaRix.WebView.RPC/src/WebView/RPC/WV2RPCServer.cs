/*
 * Mirrors WV2RPCClient by wrapping a PipeServerEx that serves the given IBrowserEvent and hands
 * back an IBrowserOperation proxy; each member forwards straight to it.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NortaRix.StreamJsonRpc;

namespace NortaRix.WebView.RPC
{
    public sealed class WV2RPCServer
    {
        private readonly PipeServerEx<IBrowserOperation> _server;
        private readonly IBrowserEvent _event;
        private readonly string _pipeName;

        public WV2RPCServer(string pipeName, IBrowserEvent @event)
        {
            _pipeName = pipeName;
            _event = @event;
            // Both ends must be built from the same pipeName for their suffixed pipe names to
            // match.
            _server = new PipeServerEx<IBrowserOperation>(pipeName, @event);
        }

        public void Start() => _server.Start();

        public void Stop() => _server.Stop();

        public async Task<IBrowserOperation> GetProxy() => await _server.GetProxy();
    }
}
