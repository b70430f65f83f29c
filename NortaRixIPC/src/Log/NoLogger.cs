namespace NortaRix.IPC.Log
{
    /// <summary>
    /// Drops every message.
    /// </summary>
    public class NoLogger : ILogger
    {
        public void Error(string message)
        {
        }
    }
}
