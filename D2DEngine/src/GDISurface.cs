using GraphicsEngine;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace D2DEngine
{
    /// <summary>
    /// GDI表面.
    /// </summary>
    public class GDISurface : GraphicsSurface
    {
        /// <summary>
        /// GDI位图.
        /// </summary>
        private Bitmap m_Bitmap;
        private BitmapData m_Locked;
        /// <summary>
        /// GDI 位图.
        /// </summary>
        internal Bitmap Bitmap
        {
            get
            {
                return m_Bitmap;
            }
        }

        /// <summary>
        /// 初始化 GDI表面.
        /// </summary>
        /// <param name="props">属性.</param>
        public GDISurface(GraphicsSurfaceProperties props):base(props)
        {
            // The bitmap is registered with AddDisp so it is released together with the surface.
            m_Bitmap = new Bitmap(props.Size.Width, props.Size.Height);
            AddDisp(m_Bitmap);
        }

        /// <summary>
        /// Locks the bitmap's 32-bit ARGB pixels for reading and writing; Stride is the row pitch.
        /// Each Lock must be matched by an Unlock.
        /// </summary>
        public override System.IntPtr Lock()
        {
            m_Locked = m_Bitmap.LockBits(new Rectangle(0, 0, m_Bitmap.Width, m_Bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            m_Stride = m_Locked.Stride;
            return m_Locked.Scan0;
        }

        public override void Unlock()
        {
            m_Bitmap.UnlockBits(m_Locked);
            m_Locked = null;
        }

        /// <summary>
        /// 转为流.
        /// </summary>
        /// <param name="s">流.</param>
        public override void ToStream(Stream s)
        {
            // The image is saved as PNG, which keeps the alpha channel.
            m_Bitmap.Save(s, ImageFormat.Png);
        }
    }
}
