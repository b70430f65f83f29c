namespace GraphicsEngine
{
    /// <summary>
    /// 定义位图或绘图图面的 Alpha 格式类型，即如何处理 Alpha 通道数据。
    /// </summary>
    public enum GraphicsAlphaType
    {
        /// <summary>
        /// 红色、绿色和蓝色颜色组件被认为与 alpha 通道的值成比例。
        /// 当使用该类对像素颜色进行设置时，
        /// alpha 通道值必须大于等于红色、绿色和蓝色颜色组件的最大值。
        /// </summary>
        Premultiplied = 0,

        /// <summary>
        /// 位图或绘图图面中的颜色数据不与 alpha 通道的值成比例。
        /// 因此，在渲染时 Alpha 通道将与使用了剪裁或缩放的图形一起使用。
        /// <para>
        /// 当使用 System.Windows.Media.Imaging.BitmapSource.WritePixels 
        /// 方法向非预乘"ed 位图写入时，此值存储 alpha 值。
        /// </para>
        /// </summary>
        Straight = 1
    }
}
