/*
 * Runs an async delegate on a thread-pool thread and blocks the caller until it finishes,
 * returning its result in the generic form. Failures surface as AggregateException.
 */
using System;
using System.Threading.Tasks;

namespace NortaRix.WebView.WV2.Process
{
    public static class TaskHelper
    {
        public static void WaitAsync(Func<Task> func)
        {
            Task.Run(() =>
            {
                func().Wait();
            }).Wait();
        }

        public static T WaitAsync<T>(Func<Task<T>> func)
        {
            return Task.Run(() =>
            {
                return func().Result;
            }).Result;
        }
    }
}
