using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI特效表面.
    /// </summary>
    public class GDIEffectSurface : GraphicsEffectSurface
    {
        /// <summary>
        /// GDI表面.
        /// </summary>
        private GDISurface m_Surface;

        /// <summary>
        /// GDI表面.
        /// </summary>
        public GDISurface Surface
        {
            get
            {
                return m_Surface;
            }
        }

        /// <summary>
        /// 获取矩形.
        /// </summary>
        /// <returns>矩形.</returns>
        public override GraphicsRectangleF GetRectangle()
        {
            // The rectangle always starts at the origin and covers the whole surface.
            return new GraphicsRectangleF(0, 0, m_Surface.Size.Width, m_Surface.Size.Height);
        }

        /// <summary>
        /// 初始化 GDI特效表面.
        /// </summary>
        /// <param name="s">曲面.</param>
        public GDIEffectSurface(GDISurface s)
        {
            m_Surface = s;
        }
    }
}
