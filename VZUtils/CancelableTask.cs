using System;
using System.Threading;
using System.Threading.Tasks;

namespace VZUtils
{
    /// <summary>
    /// A background task that can be waited on and cancelled before it starts.
    /// </summary>
    public class CancelableTask
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private Task task;

        private CancelableTask()
        {
        }

        /// <summary>
        /// Runs action on the thread pool.
        /// </summary>
        public static CancelableTask StartNew(Action action)
        {
            var t = new CancelableTask();
            t.task = Task.Factory.StartNew(action, t.cancellation.Token);
            return t;
        }

        /// <summary>
        /// Waits until the action has finished; an exception from it is thrown here.
        /// </summary>
        public void Wait()
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException e) when (e.InnerExceptions.Count == 1)
            {
                throw e.InnerException;
            }
        }
    }
}
