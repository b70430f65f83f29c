/*
 * Wraps a ThreadStart delegate as an IGraphicsTask that signals an auto-reset event when it
 * finishes. Another thread can then wait for completion with a timeout.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsDelegateTask : GraphicsBase, IGraphicsTask
    {
        private System.Threading.ThreadStart m_Task;
        private System.Threading.AutoResetEvent m_Complete;

        public GraphicsDelegateTask(System.Threading.ThreadStart t)
        {
            m_Task = t;
            m_Complete = new System.Threading.AutoResetEvent(false);
        }

        /// <summary>
        /// The event is set in finally, so a waiter is released even when the delegate throws; the
        /// exception still reaches the caller of Process.
        /// </summary>
        public void Process()
        {
            try
            {
                m_Task();
            }
            finally
            {
                m_Complete.Set();
            }
        }

        void IGraphicsTask.Process()
        {
            Process();
        }

        /// <summary>
        /// Returns false on timeout. Because the event auto-resets, one finished Process releases a
        /// single wait.
        /// </summary>
        public bool WaitForComplete(int msTimeout)
        {
            return m_Complete.WaitOne(msTimeout);
        }
        protected override void DisposeInternal()
        {
            if (m_Task != null)
            {
                m_Task = null;
            }

			if (m_Complete != null)
			{
				m_Complete.Close();
				m_Complete = null;
            }
            base.DisposeInternal();
        }
	}
}
