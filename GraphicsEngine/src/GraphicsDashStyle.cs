namespace GraphicsEngine
{
    /// <summary>
    /// 指定用于绘制虚线的样式。
    /// </summary>
    public enum GraphicsDashStyle
    {
        /// <summary>
        /// 线条没有间隔。
        /// </summary>
        Solid = 0,

        /// <summary>
        /// 带有间隔的虚线。
        /// </summary>
        Dash,

        /// <summary>
        /// 带有间隔的虚点线。
        /// </summary>
        Dot,

        /// <summary>
        /// 带有间隔交替的虚线和虚点线。
        /// </summary>
        DashDot,

        /// <summary>
        /// 带有间隔的虚线 - 虚点 - 虚点线。
        /// </summary>
        DashDotDot
    }
}
