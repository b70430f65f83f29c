/*
 * Turns each rendered frame into bytes at a fixed size. The frame is drawn onto a render surface
 * of m_Size, copied to a readable surface, and serialized with ToStream. GetData returns the
 * latest bytes, waiting up to 2 seconds for the first frame. Both surfaces are created once, on
 * the first frame.
 */
using System;
using System.IO;
using System.Threading;

namespace GraphicsEngine
{
	public class GraphicsScaledDestination : GraphicsDestination
	{
		private GraphicsSize m_Size;
		private GraphicsSurface m_System;
		private GraphicsSurface m_RenderTarget;
		private GraphicsContext m_Context;
		private byte[] m_Data;
		private System.Threading.AutoResetEvent m_WaitEvent;
		public GraphicsScaledDestination(GraphicsDevice dev, GraphicsSize sz) : base(dev)
		{
			m_Size = sz;
			m_Context = m_Device.GetContext();
			m_WaitEvent = new System.Threading.AutoResetEvent(false);
			AddDisp(m_WaitEvent);
		}
		private void CreateSurfaces(GraphicsRenderTarget rt)
        {
            if (m_System == null)
            {
				// GraphicsSurfaceProperties is a struct, so these edits change a copy and leave
				// the source target's surface untouched.
				GraphicsSurfaceProperties props = rt.Surface.Properties;
				props.Size = m_Size;
				props.Quality = GraphicsQuality.Low;
				m_RenderTarget = m_Device.CreateSurface(props);
				AddDisp(m_RenderTarget);
				// The second surface keeps the same size and quality but is of Read type, so its
				// contents can be serialized.
				props.Type = GraphicsSurfaceType.Read;
				m_System = m_Device.CreateSurface(props);
				AddDisp(m_System);
			}
		}
		public byte[] GetData()
		{
			if (m_Data == null)	{
				// Waits only while no frame has arrived yet. After 2000 ms without one, it returns
				// null.
				m_WaitEvent.WaitOne(2000);
			}
			return m_Data;
		}
        public override void FrameRendered(GraphicsRenderTarget rt)
        {
            CreateSurfaces(rt);
            using (var bmp = (GraphicsBitmapResource)m_Device.CreateBitmap(rt.Surface)) {
                m_Context.BeginRender(m_RenderTarget);
                GraphicsBitmapProperties p;
                p = new GraphicsBitmapProperties();
                p.Bitmap = bmp;
                p.Opacity = 1f;
                p.Source = new GraphicsRectangleF(0f, 0f, (float)1, (float)1);
                p.Destination = new GraphicsRectangleF(0f, 0f, (float)1, (float)1);
                m_Context.DrawBitmap(p);
                m_Context.EndRender();
                // The draw happens on the render surface, and the result is copied to the Read
                // surface before serializing.
                m_Context.CopySurface(m_RenderTarget, m_System);
                using(var ms = new MemoryStream()) {
                    m_System.ToStream(ms);
                    // Replaced on every frame. Callers get the most recent bytes, not a queue.
                    m_Data = ms.ToArray();
                }
                // Releases one waiting GetData call.
                m_WaitEvent.Set();
            }
        }
	}
}
