/*
 * Static helpers: Newtonsoft.Json wrappers, plus WaitAsync overloads that block the caller until
 * an async delegate finishes. The delegate runs on a thread-pool task, and its failure is rethrown
 * to the caller.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace NortaRix.ThirdStreamPlugin2.Interface;

public static class Utils
{
    public static string? SerializeObject(object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    public static T? DeserializeObject<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>
    /// 利用线程等待异步结果
    /// </summary>
    public static void WaitAsync(Func<Task> func)
    {
        Exception? lastException = null;
        // Because func runs inside Task.Run, its awaits resume without the calling thread's
        // synchronization context, which the outer Wait keeps blocked.
        Task.Run(() =>
        {
            try
            {
                func().Wait();
            }
            catch (Exception e)
            {
                lastException = e;
            }
        }).Wait();

        if (lastException != null)
        {
            // Wait wraps failures in AggregateException, so its InnerException, the first wrapped
            // exception, is rethrown; any others are dropped.
            if (lastException.InnerException != null)
            {
                throw lastException.InnerException;
            }
            else
            {
                throw lastException;
            }
        }
    }

    /// <summary>
    /// 利用线程等待异步结果
    /// </summary>
    public static TResult? WaitAsync<TResult>(Func<Task<TResult>> func)
    {
        Exception? lastException = null;
        var result = Task.Run(() =>
        {
            try
            {
                // On failure the task returns default, but the captured exception is rethrown
                // below, so the caller never receives that default.
                return func().Result;
            }
            catch (Exception e)
            {
                lastException = e;
                return default;
            }
        }).Result;


        if (lastException != null)
        {
            if (lastException.InnerException != null)
            {
                throw lastException.InnerException;
            }
            else
            {
                throw lastException;
            }
        }
        return result;
    }
}
