using System;
using System.Collections.Generic;

namespace GraphicsEngine
{
    /// <summary>
    /// One open title being played: its composition, registered with the factory's renderer, which
    /// each frame ticks the clock and renders (Render), composes the layers into the instance's
    /// target (Compose) and hands the frame to the destinations (Present). Disposing it takes it off
    /// the renderer and disposes the composition and the document.
    /// </summary>
    public class GraphicsInstance : GraphicsBase
    {
        private readonly GraphicsFactory m_Factory;
        private readonly GraphicsComposition m_Composition;
        private readonly List<GraphicsDestination> m_Destinations = new List<GraphicsDestination>();
        private GraphicsRenderTarget m_RenderTarget;
        private GraphicsSharedDestination m_SharedDst;
        private bool m_Composed;

        public GraphicsComposition Composition
        {
            get { return m_Composition; }
        }

        public GraphicsSize Size
        {
            get { return m_Composition.Size; }
        }

        /// <summary>
        /// While false the renderer skips this instance: the clock stands still and no frames go out.
        /// </summary>
        public bool AllowRender { get; set; } = true;

        public GraphicsInstance(GraphicsFactory f, GraphicsDocument doc)
        {
            m_Factory = f;
            m_Composition = new GraphicsComposition(f.Device, doc);
            m_Composition.TimelinesCompleted += Composition_TimelinesCompleted;
            AddDisp(doc);
            AddDisp(m_Composition);
            CreateOrRemoveSharedDst();
            // the editor's channel to the renderer process works on the process's (first) instance
            if (SignalGTTitleClient.Instance == null)
                SignalGTTitleClient.Instance = this;
            f.Renderer.AddInstance(this);
        }

        private void Composition_TimelinesCompleted(object sender, EventArgs e)
        {
            foreach (GraphicsDestination d in GetDestinations())
            {
                d.TimelineCompleted();
            }
        }

        private GraphicsDestination[] GetDestinations()
        {
            lock (m_Destinations)
            {
                return m_Destinations.ToArray();
            }
        }

        public void AddDestination(GraphicsDestination d)
        {
            lock (m_Destinations)
            {
                if (d != null && !m_Destinations.Contains(d))
                    m_Destinations.Add(d);
            }
        }

        public void RemoveDestination(GraphicsDestination d)
        {
            lock (m_Destinations)
            {
                m_Destinations.Remove(d);
            }
        }

        public void Invalidate()
        {
            m_Composition.Invalidate();
        }

        /// <summary>
        /// Makes the shared destination follow SignalGTTitleClient.SharedHandle: one for the handle
        /// the renderer process sent, none when it has sent none.
        /// </summary>
        public void CreateOrRemoveSharedDst()
        {
            IntPtr h = SignalGTTitleClient.SharedHandle;
            GraphicsSharedDestination old;
            lock (m_Destinations)
            {
                old = m_SharedDst;
                if (old != null && old.SharedHandle == h)
                    return;
                m_SharedDst = h == IntPtr.Zero ? null : new GraphicsSharedDestination(m_Factory.Device, h);
            }
            old?.Dispose();
        }

        /// <summary>
        /// Copies the last frame into the surface shared with the renderer process.
        /// </summary>
        public void WriteSharedSurface()
        {
            GraphicsSharedDestination d = m_SharedDst;
            if (d != null && AllowRender && m_Composed && m_RenderTarget != null)
            {
                d.FrameRendered(m_RenderTarget);
            }
        }

        /// <summary>
        /// Advances the clock (and with it the timelines) and renders the objects that changed.
        /// </summary>
        public void Render()
        {
            if (!AllowRender || IsDisposed)
                return;
            m_Composition.GetClock()?.Tick();
            m_Composition.RenderObjects();
        }

        /// <summary>
        /// Composes the layers into the instance's render target, made again when the size changed.
        /// </summary>
        public void Compose()
        {
            m_Composed = false;
            if (!AllowRender || IsDisposed)
                return;
            GraphicsSize sz = m_Composition.Size;
            if (sz.Width <= 0 || sz.Height <= 0)
                return;
            if (m_RenderTarget == null || m_RenderTarget.Surface == null || m_RenderTarget.Surface.Properties.Size != sz)
            {
                m_RenderTarget?.Dispose();
                m_RenderTarget = m_Composition.CreateRenderTarget(GraphicsPixelFormat.BGRA);
                if (m_RenderTarget == null)
                    return;
                m_RenderTarget.ViewPortSize = sz;
            }
            m_Composition.BeginCompose(m_RenderTarget);
            m_Composition.ComposeObjects();
            m_Composition.EndCompose();
            m_Composed = true;
        }

        /// <summary>
        /// Hands the composed frame to every destination; true when a frame went out.
        /// </summary>
        public bool Present()
        {
            if (!m_Composed)
                return false;
            GraphicsDestination[] l = GetDestinations();
            foreach (GraphicsDestination d in l)
            {
                d.FrameRendered(m_RenderTarget);
            }
            return l.Length > 0;
        }

        protected override void DisposeInternal()
        {
            m_Factory.Renderer?.RemoveInstance(this);
            if (SignalGTTitleClient.Instance == this)
                SignalGTTitleClient.Instance = null;
            m_Composition.TimelinesCompleted -= Composition_TimelinesCompleted;
            m_SharedDst?.Dispose();
            m_SharedDst = null;
            m_RenderTarget?.Dispose();
            m_RenderTarget = null;
            base.DisposeInternal();
        }
    }
}
