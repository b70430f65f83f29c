/*
 * Wraps a System.Drawing bitmap as a graphics bitmap resource.
 */
using System.Drawing;
using D2D1 = SharpDX.Direct2D1;
using GraphicsEngine;

namespace D2DEngine
{
    public class GDIBitmap : GraphicsBitmapResource
    {
        private bool m_TakeOwnership = false;
        private Bitmap? m_Bitmap;

        internal Bitmap? Bitmap
        {
            get { return m_Bitmap; }
        }

        public GDIBitmap(GraphicsSize sz, string src, Bitmap b, bool bTakeOwnership) : base(sz, src)
        {
            m_Bitmap = b;
            m_TakeOwnership = bTakeOwnership;
        }

        protected override void DisposeInternal()
        {
            // The bitmap is disposed only when the constructor was told to take ownership.
            // Otherwise the caller stays responsible for it, and the reference is kept.
            if (m_TakeOwnership && m_Bitmap != null)
            {
                m_Bitmap.Dispose();
                m_Bitmap = null;
            }
            base.DisposeInternal();
        }
    }
}
