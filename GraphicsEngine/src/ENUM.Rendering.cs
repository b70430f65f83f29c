using NortaRix.IPC;

namespace GraphicsEngine
{
    /// <summary>
    /// 限制对图像执行渲染时所应用的对齐和缩放类型
    /// 。可以在<see cref="GraphicsBitmapSizeMode"/> 
    /// 包含控件上设置或 <see cref="GraphicsBitmapSizeMode"/> 枚举中的值。
    /// </summary>
    public enum GraphicsAlignmentMode
    {
        /// <summary>
        /// Members after None take implicit values 1 to 9 in order, so inserting one renumbers all
        /// later members.
        /// </summary>
        None = 0,
        Location,
        TopSize,
        BottomSize,
        LeftSize,
        RightSize,
        TopLeftSize,
        TopRightSize,
        BottomLeftSize,
        BottomRightSize,
    }
}
