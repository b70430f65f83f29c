using System;

namespace NortaRix
{
    /// <summary>
    /// Runs long-lived loops off the thread pool.
    /// </summary>
    public static class TaskExt
    {
        /// <summary>
        /// Starts action at once on a background thread of its own; the returned task stops it.
        /// </summary>
        public static CancellationTask RealTimeRun(Action action)
        {
            return new CancellationTask(action);
        }
    }
}
