using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI渲染目标.
    /// </summary>
    public class GDIRenderTarget : GraphicsRenderTarget
    {
        /// <summary>
        /// 初始化 GDI渲染目标.
        /// </summary>
        /// <param name="s">表面.</param>
        /// <param name="q">质量.</param>
        /// <param name="alphaType">透明度模式.</param>
        public GDIRenderTarget(GraphicsSurface s, GraphicsQuality q, GraphicsAlphaType alphaType) : base(s, q, alphaType)
        {
        }
    }
}
