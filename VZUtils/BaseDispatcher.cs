using System;
using System.Collections.Generic;
using System.Threading;

namespace VZUtils
{
    /// <summary>
    /// Hands queued calls on to registered observers on worker threads of its own, so that the caller
    /// (a native callback, say) is never blocked by an observer. Tasks run in the order queued; each
    /// task is run once for every observer registered when it runs.
    /// </summary>
    public abstract class BaseDispatcher<T> where T : class
    {
        private readonly object m_Lock = new object();
        private readonly List<T> m_Observers = new List<T>();
        private readonly Queue<Action<T>> m_Tasks = new Queue<Action<T>>();
        private readonly bool m_ParallelObservers;

        /// <param name="threadCount">worker threads taking tasks from the queue (1 keeps them in order)</param>
        /// <param name="isBackground">workers do not keep the process alive</param>
        /// <param name="parallelObservers">hand one task to all observers at once instead of one after another</param>
        protected BaseDispatcher(int threadCount, bool isBackground, bool parallelObservers)
        {
            m_ParallelObservers = parallelObservers;
            for (int i = 0; i < Math.Max(1, threadCount); i++)
            {
                var thread = new Thread(Run) { IsBackground = isBackground, Name = GetType().Name + " " + i };
                thread.Start();
            }
        }

        public void AddObserver(T observer)
        {
            lock (m_Lock)
            {
                if (observer != null && !m_Observers.Contains(observer))
                {
                    m_Observers.Add(observer);
                }
            }
        }

        public void RemoveObserver(T observer)
        {
            lock (m_Lock)
            {
                m_Observers.Remove(observer);
            }
        }

        protected void AddTask(Action<T> task)
        {
            if (task == null)
            {
                return;
            }
            lock (m_Lock)
            {
                m_Tasks.Enqueue(task);
                Monitor.Pulse(m_Lock);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action<T> task;
                T[] observers;
                lock (m_Lock)
                {
                    while (m_Tasks.Count == 0)
                    {
                        Monitor.Wait(m_Lock);
                    }
                    task = m_Tasks.Dequeue();
                    observers = m_Observers.ToArray();
                }
                foreach (T observer in observers)
                {
                    if (m_ParallelObservers)
                    {
                        ThreadPool.QueueUserWorkItem(_ => Invoke(task, observer));
                    }
                    else
                    {
                        Invoke(task, observer);
                    }
                }
            }
        }

        private static void Invoke(Action<T> task, T observer)
        {
            try
            {
                task(observer);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }
    }
}
