using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI的特效.
    /// </summary>
    public class GDIEffect : GraphicsEffectResource
    {
        /// <summary>
        /// 获取输出.
        /// </summary>
        /// <returns>输出.</returns>
        public override GraphicsEffectSurface GetOutput()
        {
            // The effect passes its input through unchanged.
            return m_Input;
        }

        /// <summary>
        /// 输入.
        /// </summary>
        private GraphicsEffectSurface m_Input;
        /// <summary>
        /// 设置输入.
        /// </summary>
        /// <param name="index">索引.</param>
        /// <param name="src">输入.</param>
        public override void SetInput(int index, GraphicsEffectSurface src)
        {
            // The index is not read; each call replaces the single input.
            m_Input = src;
        }

        /// <summary>
        /// 初始化 GDI 特效.
        /// </summary>
        /// <param name="props">属性.</param>
        public GDIEffect(GraphicsEffectProperties props):base(props)
        {
        }
    }
}
