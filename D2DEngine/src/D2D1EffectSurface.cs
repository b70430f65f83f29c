/*
 * Wraps a Direct2D image as an effect surface. It caches its bounds, and it disposes the image
 * only when it was built with takeOwnership set.
 */
using Direct2D1 = SharpDX.Direct2D1;
using GraphicsEngine;

namespace D2DEngine
{
    public class D2D1EffectSurface : GraphicsEffectSurface
    {
        private Direct2D1.Image m_Image;
        private D2D1Context m_Context;
        private bool m_TakeOwnership=false;
        private GraphicsRectangleF m_Rectangle;

        public SharpDX.Direct2D1.Image Image
        {
            get { return m_Image; }
        }
        public D2D1EffectSurface(D2D1Context ctx,Direct2D1.Image i, GraphicsRectangleF rec,bool takeOwnership)
        {
            m_Context = ctx;
            m_Image = i;
            m_TakeOwnership = takeOwnership;
            m_Rectangle = rec;
        }
        public override GraphicsRectangleF GetRectangle()
        {
            // An Empty rectangle means the bounds are unknown, so the first call asks the context
            // and caches the answer; an answer that is itself Empty is requested again on the next
            // call.
            if (m_Rectangle == GraphicsRectangleF.Empty)
            {
                m_Rectangle = m_Context.GetRectangle(m_Image);
            }
            return m_Rectangle;
        }
        protected override void DisposeInternal()
        {
            // Non-owning surfaces leave the image to whoever created it.
            if ((m_TakeOwnership == true) && (m_Image != null))
            {
                m_Image.Dispose();
                m_Image = null;
            }
            base.DisposeInternal();
        }
    }
}
