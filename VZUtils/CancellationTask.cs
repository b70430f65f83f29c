using System;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix
{
    /// <summary>
    /// A task running on its own thread that the owner can stop: Stop cancels its token and waits
    /// for it to end. The action itself checks its own flags to leave its loop.
    /// </summary>
    public class CancellationTask
    {
        private readonly CancellationTokenSource tokenSource;
        private readonly Task task;

        internal CancellationTask(Action action)
        {
            tokenSource = new CancellationTokenSource();
            task = Task.Factory.StartNew(action, tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Cancels the task and waits up to millisecondsTimeout for it to end; true when it has
        /// ended. A fault of the action is not thrown here.
        /// </summary>
        public bool Stop(int millisecondsTimeout)
        {
            tokenSource.Cancel();
            try
            {
                return task.Wait(millisecondsTimeout);
            }
            catch (AggregateException)
            {
                return true;
            }
        }
    }
}
