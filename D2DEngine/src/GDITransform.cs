using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI变形.
    /// </summary>
    public class GDITransform : GraphicsTransformResource
    {
        /// <summary>
        /// 属性.
        /// </summary>
        private GraphicsTransformProperties m_Props;

        /// <summary>
        /// 初始化GDI变形.
        /// </summary>
        /// <param name="props">属性.</param>
        public GDITransform(GraphicsTransformProperties props)
        {
            // The stored properties are only kept.
            m_Props = props;
        }
    }
}
