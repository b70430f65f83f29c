/*
 * Error sink of the IPC library; Logging.Impl supplies the instance.
 */
namespace NortaRix.IPC.Log
{
    public interface ILogger
    {
        void Error(string message);
    }
}
