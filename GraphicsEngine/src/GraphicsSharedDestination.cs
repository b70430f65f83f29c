/*
 * Opens a surface from a shared handle and copies every rendered frame into it, then flushes. If
 * opening does not give a GraphicsSurface, Target stays null and frames are skipped.
 */
using System;

namespace GraphicsEngine
{
	public class GraphicsSharedDestination : GraphicsDestination
	{
		private GraphicsSurface m_Surface;
		private GraphicsContext m_Context;
		private GraphicsRenderTarget m_GraphicsRenderTarget;
		public GraphicsRenderTarget Target {
			get {
				return m_GraphicsRenderTarget;
			}
		}
		public nint SharedHandle {
			get;
			private set;
		}
		public GraphicsSharedDestination(GraphicsDevice dev, nint handle) : base(dev)
		{
			SharedHandle = handle;
			// The as-cast gives null for any other result type, which disables the destination.
			m_Surface = dev.OpenShared2(handle) as GraphicsSurface;
			m_Context = dev.GetContext();
			if (m_Surface != null) {
				m_GraphicsRenderTarget = new GraphicsRenderTarget(m_Surface, GraphicsQuality.High, GraphicsAlphaType.Straight);
			}
		}
        public override void FrameRendered(GraphicsRenderTarget rt)
        {
            if (m_Surface != null) {
                m_Context.CopySurface(rt.Surface, m_Surface);
                m_Context.Flush();
            }
        }
	}
}
