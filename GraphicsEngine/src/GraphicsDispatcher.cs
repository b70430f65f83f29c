/*
 * Runs callbacks in order on one dedicated background MTA thread. A static instance, exposed as
 * Current, is created when the type is first used. Invoke queues a callback and blocks until it
 * finishes, rethrowing any exception it raised; BeginInvoke queues and returns at once. The thread
 * sleeps on an auto-reset event and drains the whole queue whenever it wakes. It stops when
 * disposal sets the exit flag, signals it and joins it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsDispatcher : GraphicsBase
    {
        /// <summary>
        /// One queued callback; only synchronous dispatches get a completion event.
        /// </summary>
        private class GraphicsDispatch
        {
            private WaitCallback m_Callback;

            private AutoResetEvent m_Complete;
            private Exception m_Exception;

            public GraphicsDispatch(WaitCallback c, bool async)
            {
                m_Callback = c;
                if (!async)
                {
                    m_Complete = new AutoResetEvent(false);
                }
            }

            /// <summary>
            /// Exceptions are logged and stored rather than escaping, so a failing callback does
            /// not end the dispatcher thread. The event is set in finally, so a blocked Invoke
            /// always resumes.
            /// </summary>
            public void Invoke()
            {
                try
                {
                    m_Callback(null);
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    GraphicsLogging.WriteError(m_Exception = ex, "Dispatch.Invoke");
                    ProjectData.ClearProjectError();
                }
                finally
                {
                    if (m_Complete != null)
                    {
                        m_Complete.Set();
                    }
                }
            }

            /// <summary>
            /// Waits at most five seconds. If the callback is still running then, Wait returns
            /// anyway and the caller continues. A stored exception is rethrown on the calling
            /// thread.
            /// </summary>
            public void Wait()
            {
                m_Complete.WaitOne(5000);
                if (m_Exception != null)
                {
                    throw m_Exception;
                }
            }
        }

        private Thread m_Thread;
        private bool m_ThreadExit;
        private Queue<GraphicsDispatch> m_Queue;
        private AutoResetEvent m_QueueReady;
        private static GraphicsDispatcher m_Dispatcher;

        public static GraphicsDispatcher Current
        {
            get
            {
                return m_Dispatcher;
            }
        }

        static GraphicsDispatcher()
        {
            m_Dispatcher = new GraphicsDispatcher();
        }

        public static bool IsThreadSTA()
        {
            bool result;
            if (Thread.CurrentThread.GetApartmentState() ==
                ApartmentState.STA)
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Every instance, not just Current, starts its own thread; as a background thread it does
        /// not keep the process alive.
        /// </summary>
        public GraphicsDispatcher()
        {
            m_Thread = null;
            m_ThreadExit = false;
            m_Queue = new Queue<GraphicsDispatch>();
            m_QueueReady = new AutoResetEvent(false);
            m_Thread = new Thread(ThreadLoop);
            m_Thread.IsBackground = true;
            m_Thread.SetApartmentState(ApartmentState.MTA);
            m_Thread.Start();
        }

        /// <summary>
        /// If called from a callback already running on the dispatcher thread, this waits out the
        /// five-second timeout, because the queued callback cannot start until the current one
        /// returns.
        /// </summary>
        public void Invoke(WaitCallback w)
        {
            var dispatch = new GraphicsDispatch(w, async: false);
            lock (m_Queue)
            {
                m_Queue.Enqueue(dispatch);
            }

            m_QueueReady.Set();
            dispatch.Wait();
        }

        public void BeginInvoke(WaitCallback w)
        {
            var dispatch = new GraphicsDispatch(w, async: true);
            lock (m_Queue)
            {
                m_Queue.Enqueue(dispatch);
            }

            m_QueueReady.Set();
        }

        private void ThreadLoop()
        {
            GraphicsLogging.WriteInfo("Begin", "Dispatcher");
            while (!m_ThreadExit)
            {
                // The timeout makes the loop recheck the exit flag at least every five seconds
                // even without a signal.
                m_QueueReady.WaitOne(5000);
                while (!m_ThreadExit)
                {
                    GraphicsDispatch graphicsDispatch = null;
                    // Each dispatch is taken under the lock but run outside it, so callbacks can
                    // queue more work without blocking. The inner loop ends when the queue is
                    // empty.
                    lock (m_Queue)
                    {
                        if (m_Queue.Count > 0)
                        {
                            graphicsDispatch = m_Queue.Dequeue();
                        }
                    }

                    if (graphicsDispatch == null)
                    {
                        break;
                    }

                    graphicsDispatch.Invoke();
                }
            }

            GraphicsLogging.WriteInfo("End", "Dispatcher");
        }
        /// <summary>
        /// Setting the event before Join wakes the thread at once instead of after its timeout.
        /// Callbacks still queued when the flag is seen are not run. The event is closed only after
        /// the thread has ended.
        /// </summary>
        protected override void DisposeInternal()
        {
            m_ThreadExit = true;
            
            if (m_QueueReady != null)
            {
                m_QueueReady.Set();
            }

            if (m_Thread != null)
            {
                m_Thread.Join();
                m_Thread = null;
            }

			if (m_QueueReady != null)
			{
				m_QueueReady.Close();
				m_QueueReady = null;
            }
            base.DisposeInternal();
        }
	}
}
