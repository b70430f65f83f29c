using System;
using System.Threading;

namespace NortaRix
{
    /// <summary>
    /// An action running on a thread of its own (TaskExt.RealTimeRun). Stop lets it end by itself for up to the given
    /// time, then ends the thread.
    /// </summary>
    public class CancellationTask
    {
        private readonly Thread thread;

        internal CancellationTask(Action action)
        {
            thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (ThreadAbortException)
                {
                    Thread.ResetAbort();
                }
            })
            {
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// True when the action ended within ms milliseconds; otherwise its thread is aborted.
        /// </summary>
        public bool Stop(int ms)
        {
            if (thread.Join(ms))
            {
                return true;
            }
            thread.Abort();
            return false;
        }
    }
}
