/*
 * Shows composed frames in a window through a Direct3D 9Ex device. It registers a shared-surface
 * destination with the instance and runs a background thread that takes each finished frame,
 * stretches it onto the back buffer, presents it and hands the frame back for reuse. The thread
 * polls, sleeping 10 ms whenever no frame is waiting, and disposal unregisters, stops and joins it
 * before the devices are released.
 */
using System.Threading;
using GraphicsEngine;
using D3D9 = SharpDX.Direct3D9;

namespace D2DEngine
{
    public class D3D9Preview : GraphicsBase
    {
        private GraphicsInstance m_Instance;
        private HwndWindow m_Window;
        private D3D9.Direct3DEx m_D9;
        private D3D9.Device m_Dev9;
        private D3D9SharedSurfaceDestination m_Destination;
        private Thread m_Thread;
        /// <summary>
        /// Set by the disposing thread and read by the preview loop on every pass, hence volatile.
        /// </summary>
        volatile private bool m_ThreadExit = false;

        public D3D9Preview(GraphicsInstance i, HwndWindow win)
        {
            m_Instance = i;
            m_Window = win;

            D3D9.PresentParameters pp = new D3D9.PresentParameters();
            pp.BackBufferCount = 1;
            pp.BackBufferWidth = win.ClientSize.Width;
            pp.BackBufferHeight = win.ClientSize.Height;
            pp.DeviceWindowHandle = win.Handle;
            pp.PresentationInterval = D3D9.PresentInterval.Immediate;
            pp.SwapEffect = D3D9.SwapEffect.Discard;
            pp.Windowed = true;

            m_D9 = new D3D9.Direct3DEx();
            AddDisp(m_D9);

            // The device is created multithreaded because the preview thread draws with it while
            // the destination creates its shared textures on it from the rendering side.
            m_Dev9 = new D3D9.DeviceEx(m_D9, 0, D3D9.DeviceType.Hardware, win.Handle, D3D9.CreateFlags.HardwareVertexProcessing | D3D9.CreateFlags.Multithreaded, pp);
            AddDisp(m_Dev9);

            m_Destination = new D3D9SharedSurfaceDestination(m_Instance.Composition, (D3D9.DeviceEx)m_Dev9);
            AddDisp(m_Destination);

            m_Instance.AddDestination(m_Destination);
            m_Thread = new Thread(_Thread);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        private void _Thread()
        {
            while (!m_ThreadExit) {
                D3D9SharedSurface s = (D3D9SharedSurface)m_Destination.GetNextFrame();

                if (s != null) {
                    using (D3D9.Surface bb = m_Dev9.GetBackBuffer(0, 0)) {
                        // The linear filter scales the frame to the back buffer, whose size was
                        // fixed from the window's client size at construction.
                        m_Dev9.StretchRectangle(s.Surface9, bb, D3D9.TextureFilter.Linear);
                    }

                    m_Dev9.Present();
                    // The frame goes back to the pool only after Present, so it is not overwritten
                    // while being copied.
                    m_Destination.ReturnFrame(s);
                } else {
                    Thread.Sleep(10);
                }
            }
        }

        protected override void DisposeInternal()
        {
            // Unregistering first stops new frames; the flag ends the loop, and the join waits for
            // the thread to finish before resources are released.
            m_Instance.RemoveDestination(m_Destination);
            m_ThreadExit = true;
            m_Thread.Join();
            base.DisposeInternal();
        }
    }
}
