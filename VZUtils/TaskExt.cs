using System;

namespace NortaRix
{
    public static class TaskExt
    {
        /// <summary>
        /// Runs action at once on a thread of its own (not the thread pool), so a long loop or
        /// blocking wait in it delays nothing else.
        /// </summary>
        public static CancellationTask RealTimeRun(Action action)
        {
            return new CancellationTask(action);
        }
    }
}
