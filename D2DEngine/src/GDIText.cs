using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI文本.
    /// </summary>
    public class GDIText : GraphicsText
    {
        /// <summary>
        /// 尺寸.
        /// </summary>
        private GraphicsVector2 m_Dimensions;

        /// <summary>
        /// 获取尺寸.
        /// </summary>
        /// <returns>尺寸.</returns>
        public override GraphicsVector2 GetDimensions()
        {
            // Nothing assigns m_Dimensions, so this returns the default vector.
            return m_Dimensions;
        }

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="props">属性.</param>
        public GDIText(GraphicsTextProperties props) : base(props)
        {
        }
    }
}
