using System;
using System.Threading.Tasks;

namespace NortaRix.IPC
{
    /// <summary>
    /// One end of a duplex link made of two one-way pipes; each Write or Read carries one whole
    /// message over a fresh connection.
    /// </summary>
    public interface IPipeEx : IDisposable
    {
        Task<bool> Write(byte[] buffer);

        Task<byte[]> Read();
    }
}
