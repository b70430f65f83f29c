/*
 * Links this process to a peer over a pair of named pipes. It serves the given IOfficeOperation
 * implementation and hands back a proxy for calling the peer's IOfficeEvent methods. Call Start
 * before GetProxy, and use Stop to end both background loops.
 */
using NortaRix.StreamJsonRpc;
using System;
using System.Threading.Tasks;

namespace NortaRix.Office.RPC
{
    public class OfficeRPCClient
    {
        readonly PipeClientEx<IOfficeEvent> _client;
        IOfficeOperation _oper;
        readonly string _pipeName;

        public OfficeRPCClient(string pipeName, IOfficeOperation oper)
        {
            _pipeName = pipeName;
            _oper = oper;
            _client = new PipeClientEx<IOfficeEvent>(pipeName, _oper);
        }

        public void Start()
        {
            _client.Start();
        }
        public void Stop()
        {
            _client.Stop();
        }


        /// <summary>
        /// Waits up to 5000 ms for a live proxy and yields null if none appears by then.
        /// </summary>
        public async Task<IOfficeEvent> GetProxy(System.Threading.CancellationToken? cancellationToken)
        {
            return await _client.GetProxy(5000, cancellationToken);
        }
        public Task<IOfficeEvent> GetProxy()
        {
            return this.GetProxy(null);
        }
    }
}
