/*
 * Holds a Direct2D stroke style as an engine resource and disposes it with the resource.
 */
using GraphicsEngine;
using D2D = SharpDX.Direct2D1;

namespace D2DEngine
{
    public class D2D1StrokeStyle : GraphicsStrokeStyleResource
    {
        private D2D.StrokeStyle m_StrokeStyle;
        public D2D.StrokeStyle StrokeStyle
        {
            get { return m_StrokeStyle; }
        }
        public D2D1StrokeStyle(D2D.StrokeStyle d):base()
        {
            m_StrokeStyle = d;
        }
        protected override void DisposeInternal()
        {
            if (m_StrokeStyle != null)
            {
                m_StrokeStyle.Dispose();
                // Nulling it makes repeated disposal skip the inner Dispose.
                m_StrokeStyle=null;
            }
            base.DisposeInternal();
        }
    }
}
