using System.Diagnostics;

namespace NortaRix.IPC.Log
{
    /// <summary>
    /// The default logger: writes to the trace listeners.
    /// </summary>
    public class TraceLogger : ILogger
    {
        public void Error(string message)
        {
            Trace.WriteLine($"NortaRix.IPC error: {message}");
        }
    }
}
