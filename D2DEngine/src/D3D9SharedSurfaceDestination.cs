/*
 * Passes rendered frames from the Direct3D 11 composition to a Direct3D 9 consumer through a pool
 * of five shared surfaces. Surfaces cycle between two queues: FrameRendered takes one from the
 * write queue, copies the render target into it, stamps timeline data and moves it to the read
 * queue; GetNextFrame gives it to the consumer and ReturnFrame puts it back for writing. A frame
 * is dropped when no surface is free. A change in render size rebuilds the whole pool, and the
 * queues are locked because producer and consumer run on different threads.
 */
using System;
using GraphicsEngine;
using SharpDX;
using D3D9 = SharpDX.Direct3D9;
using System.Collections.Generic;

namespace D2DEngine
{
    public class D3D9SharedSurfaceDestination : GraphicsFrameDestination
    {
        private GraphicsContext m_Context;
        private const int SURFACE_COUNT = 5;
        private D3D9SharedSurface[] m_Surfaces;
        private GraphicsSize m_CurrentSize;
        private Queue<D3D9SharedSurface> m_ReadQueue;
        private Queue<D3D9SharedSurface> m_WriteQueue;
        private D3D9.DeviceEx m_Device9;
        private D3D11Context m_Context11;
        private GraphicsComposition m_Composition;
        /// <summary>
        /// Set by TimelineCompleted and cleared by the first IsTimelineCompleted that sees it, so
        /// each completion is reported once.
        /// </summary>
        private bool m_PendingTimelineCompleted;

        public override void TimelineCompleted()
        {
            m_PendingTimelineCompleted = true;
        }

        public bool IsTimelineCompleted()
        {
            if (m_PendingTimelineCompleted) {
                m_PendingTimelineCompleted = false;
                return true;
            }
            return false;
        }

        public D3D9SharedSurfaceDestination(GraphicsComposition c, D3D9.DeviceEx d9) : base(c.Device)
        {
            m_Surfaces = new D3D9SharedSurface[SURFACE_COUNT];
            m_Context = c.Device.GetContext();
            m_Composition = c;
            m_Device9 = d9;
            m_ReadQueue = new Queue<D3D9SharedSurface>();
            m_WriteQueue = new Queue<D3D9SharedSurface>();
            m_Context11 = (D3D11Context)m_Context;
        }

        private void CreateSurfaces()
        {
            ClearSurfaces();
            D3D11Device d11d = (D3D11Device)m_Device;

            // Each D3D11 render target is created with the Shared flag first; the D3D9 texture is
            // then opened on its handle, with A8R8G8B8 giving the same byte order as BGRA.
            for (int i = 0; i <= SURFACE_COUNT - 1; i++) {
                D3D9SharedSurface ss = new D3D9SharedSurface(m_CurrentSize.Width, m_CurrentSize.Height);
                GraphicsSurfaceProperties gp = new GraphicsSurfaceProperties();
                gp.PixelFormat = GraphicsPixelFormat.BGRA;
                gp.Quality = GraphicsQuality.Low;
                gp.Size = m_CurrentSize;
                gp.Type = GraphicsSurfaceType.RenderTarget;
                gp.Flags = GraphicsSurfaceFlags.Shared;
                ss.Surface = d11d.CreateSurface(gp);
                // The handle is non-zero only because the Shared flag makes D3D11Surface.Init
                // store it.
                IntPtr sharedHandle = ss.Surface.Handle;
                ss.Texture9 = new D3D9.Texture(m_Device9, m_CurrentSize.Width, m_CurrentSize.Height, 1, D3D9.Usage.RenderTarget, D3D9.Format.A8R8G8B8, D3D9.Pool.Default, ref sharedHandle);
                ss.Surface9 = ss.Texture9.GetSurfaceLevel(0);
                // The properties are reused for a 16 by 16 Read staging surface, with flags
                // cleared so it is not shared.
                gp.Size = new GraphicsSize(16, 16);
                gp.Type = GraphicsSurfaceType.Read;
                gp.Flags = 0;
                ss.Staging = d11d.CreateSurface(gp);
                m_Surfaces[i] = ss;
                // New surfaces start free to write, so five frames can be in flight before one
                // must be returned.
                m_WriteQueue.Enqueue(ss);
                GraphicsLogging.WriteInfo("CreateSurface", "D3D9Destination");
            }
        }

        private void ClearSurfaces()
        {
            // Holding both queue locks keeps FrameRendered and ReturnFrame from enqueueing while
            // the pool is torn down and both queues emptied.
            lock (m_ReadQueue) {
                lock (m_WriteQueue) {
                    for (int i = 0; i <= SURFACE_COUNT - 1; i++) {
                        if (m_Surfaces[i] != null) {
                            m_Surfaces[i].Texture9.Dispose();
                            m_Surfaces[i].Surface9.Dispose();
                            m_Surfaces[i].Surface.Dispose();
                            m_Surfaces[i].Staging.Dispose();
                            m_Surfaces[i] = null;
                        }
                    }
                    m_ReadQueue.Clear();
                    m_WriteQueue.Clear();
                }
            }
        }

        public override void FrameRendered(GraphicsRenderTarget rt)
        {
            // The pool is built on the first rendered frame and rebuilt whenever the render target
            // size changes.
            if (m_CurrentSize != rt.Surface.Size) {
                m_CurrentSize = rt.Surface.Size;
                CreateSurfaces();
            }

            //Return if there are no more surfaces to write to
            D3D9SharedSurface ss = null;
            lock (m_WriteQueue) {
                if (m_WriteQueue.Count > 0) {
                    ss = m_WriteQueue.Dequeue();
                }
            }
            if (ss == null) {
                return;
            }

            //Copy the surface
            m_Context.CopySurface(rt.Surface, ss.Surface);
            // Flushing submits the copy so the D3D9 device reading the shared texture sees the
            // finished frame.
            m_Context.Flush();

            //Set details for the surface
            GraphicsTimeline tl = m_Composition.Timeline;
            if (tl != null) {
                ss.Update(tl.Timestamp, tl.EventType, tl.State);
            } else {
                // With no timeline the frame is stamped zero with no event or state.
                ss.Update(0, GraphicsEventType.None, GraphicsTimelineState.None);
            }

            //Queue the surface for painting
            lock (m_ReadQueue) {
                m_ReadQueue.Enqueue(ss);
            }
        }

        public override GraphicsFrame GetNextFrame()
        {
            // The unlocked count check is only a quick test; the count is checked again under the
            // lock before dequeueing.
            if (m_ReadQueue.Count > 0) {
                lock (m_ReadQueue) {
                    if (m_ReadQueue.Count > 0) {
                        return m_ReadQueue.Dequeue();
                    }
                }
            }

            return null;
        }

        public override void ReturnFrame(GraphicsFrame s)
        {
            lock (m_WriteQueue) {
                // Surfaces from a pool replaced by a resize are not taken back.
                if (Array.IndexOf(m_Surfaces, (D3D9SharedSurface)s) >= 0) {
                    m_WriteQueue.Enqueue((D3D9SharedSurface)s);
                }
            }
        }

        /// <summary>
        /// Disposes all pooled surfaces and empties both queues before the base releases its own
        /// resources.
        /// </summary>
        protected override void DisposeInternal()
        {
            ClearSurfaces();
            base.DisposeInternal();
        }
    }
}
