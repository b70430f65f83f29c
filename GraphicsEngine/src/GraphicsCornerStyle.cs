namespace GraphicsEngine
{
    /// <summary>
    /// 定义了可与弄圆的角上一起使使用的样式。
    /// </summary>
    public enum GraphicsCornerStyle
    {
        /// <summary>
        /// 弄圆的角被表示为圆。 角的大小是由指定 Radius X 和 Radius Y 参数。
        /// </summary>
        Rounded = 0,

        /// <summary>
        /// 弄圆的角被表示为角。 反均衡.
        /// </summary>
        Square
    }
}
