using System;
using System.Collections.Generic;

namespace GraphicsEngine
{
    /// <summary>
    /// Base of the engine's disposable objects. Objects handed to AddDisp are disposed with this
    /// one, last added first; Dispose runs once, however often it is called.
    /// </summary>
    public class GraphicsBase : IDisposable
    {
        protected object m_Lock = new object();
        private List<IDisposable> m_Disp;
        private bool m_IsDisposed;

        public bool IsDisposed
        {
            get { return m_IsDisposed; }
        }

        public void AddDisp(IDisposable d)
        {
            if (d == null)
                return;
            lock (m_Lock)
            {
                if (m_Disp == null)
                    m_Disp = new List<IDisposable>();
                m_Disp.Add(d);
            }
        }

        /// <summary>
        /// Releases the objects registered with AddDisp; subclasses release their own first and then
        /// call the base.
        /// </summary>
        protected virtual void DisposeInternal()
        {
            IDisposable[] l;
            lock (m_Lock)
            {
                if (m_Disp == null)
                    return;
                l = m_Disp.ToArray();
                m_Disp = null;
            }
            for (int i = l.Length - 1; i >= 0; i--)
            {
                l[i].Dispose();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_IsDisposed)
                return;
            m_IsDisposed = true;
            if (disposing)
                DisposeInternal();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
