namespace GraphicsEngine
{
    /// <summary>
    /// 指定如何在有虚线的线条的两端绘制每个虚线。
    /// </summary>
    public enum GraphicsDashCap
    {
        /// <summary>
        /// 自定义虚线和空线绘制，两端都不采用终点。
        /// </summary>
        Flat = 0,

        /// <summary>
        /// 自定义虚线和空线绘制，两端都采用方形终点。
        /// </summary>
        Square,

        /// <summary>
        /// 自定义虚线和空线绘制，两端都采用圆形终点。
        /// </summary>
        Round,

        /// <summary>
        /// 自定义虚线和空线绘制，两端都采用三角形终点。
        /// </summary>
        Triangle
    }
}
