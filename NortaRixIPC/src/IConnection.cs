namespace NortaRix.IPC
{
    /// <summary>
    /// The link a packet came in on; a handler answers through it.
    /// </summary>
    public interface IConnection
    {
        void Send<T>(string key, T obj) where T : class;
    }
}
