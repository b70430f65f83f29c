namespace GraphicsEngine
{
    /// <summary>
    /// 指定如何合成两个图像。
    /// </summary>
    public enum GraphicsCompositingMode
    {
        /// <summary>
        /// 指定将在源颜色和背景颜色之间将混合的颜色写入到背景。
        /// </summary>
        Blend = 0,

        /// <summary>
        /// 指定覆盖背景颜色的颜色写入到背景。
        /// </summary>
        Replace,

        /// <summary>
        /// 当渲染素材库使用真实时，将混合的颜色写入到背景。
        /// </summary>
        Additive
    }
}
