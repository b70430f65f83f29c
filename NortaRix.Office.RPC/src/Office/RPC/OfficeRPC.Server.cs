/*
 * Mirrors the client wrapper: it serves the given IOfficeEvent implementation and returns a proxy
 * for the peer's IOfficeOperation methods. PipeServerEx swaps the pipe suffixes so that both sides
 * built on the same base name meet.
 */
using NortaRix.StreamJsonRpc;
using System;
using System.Threading.Tasks;

namespace NortaRix.Office.RPC
{
    public sealed class OfficeRPCServer
    {
        readonly PipeServerEx<IOfficeOperation> _server;
        readonly IOfficeEvent _event;
        readonly string _pipeName;
        public OfficeRPCServer(string pipeName, IOfficeEvent @event)
        {
            _pipeName = pipeName;
            _event = @event;
            _server = new PipeServerEx<IOfficeOperation>(pipeName, @event);
        }

        public void Start()
        {
            _server.Start();
        }
        public void Stop()
        {
            _server.Stop();
        }

        /// <summary>
        /// Yields null if no live proxy appears within 5000 ms.
        /// </summary>
        public async Task<IOfficeOperation> GetProxy(System.Threading.CancellationToken? cancellationToken)
        {
            return await _server.GetProxy(5000,cancellationToken);
        }
        public Task<IOfficeOperation> GetProxy()
        {
            return this.GetProxy(null);
        }
    }
}
