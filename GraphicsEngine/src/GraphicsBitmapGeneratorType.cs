namespace GraphicsEngine
{
    /// <summary>
    /// 代码
    /// </summary>
    public enum GraphicsBitmapGeneratorType
    {
        /// <summary>
        /// None is 0, the default value.
        /// </summary>
        None = 0,
        /// <summary>
        /// 类型为二维码
        /// </summary>
        QRCode = 1,
    }

    /// <summary>
    /// 指示如何划分拉伸后的图像
    /// 。
    /// </summary>
    public enum GraphicsBitmapPositionMode
    {
        /// <summary>
        /// 到达边缘后返回到起始值
        /// </summary>
        Looped = 0,

        /// <summary>
        /// 拉伸量均匀分布在整个图像
        /// </summary>
        Stretched = 1,

        /// <summary>
        /// 仅拉伸 是文本区域
        /// </summary>
        Once = 2
    }

    /// <summary>
    /// 指示有关位图的信息。
    /// </summary>
    public struct GraphicsBitmapProperties
    {
        /// <summary>
        /// In a default instance, all fields hold their type defaults.
        /// </summary>
        public GraphicsBitmapResource Bitmap;
        /// <summary>
        /// Opacity is 0 in a default instance, so it has to be set explicitly.
        /// </summary>
        public float Opacity;
        public GraphicsRectangleF Source;
        public GraphicsRectangleF Destination;
    }

    /// <summary>
    /// 控制 System.Windows.Controls.Image对象中的图像大小调
    /// 整和对齐。
    /// </summary>
    public enum GraphicsBitmapSizeMode
    {
        /// <summary>
        /// 图像被放置在 System.Windows.Controls.Image控件的左上角。
        /// 如果图像太大而无法装入 System.Windows.Controls.Image
        /// ，则该图像将被剪裁。
        /// </summary>
        [System.ComponentModel.Description("正常")]
        Normal = 0,

        /// <summary>
        /// 根据 Height 和 Width 属性的值调整大小。
        /// 当 Height 和 Width 属性均设置为 Auto（布局系统默认设置）时，图像大小即默认为原始图像分辨率乘以屏幕的 DPI。
        /// 当 Height 和 Width 属性均设置为某个值时，
        /// 根据这两个值中最小的值与固有非 DPI 相关图像大小的比值调整图像大小。
        /// 比值即为缩放因子。
        /// </summary>
        [System.ComponentModel.Description("拉伸")]
        Stretch = 1,

        /// <summary>
        /// 如果图形比此图像控件大，则此图像将被剪裁。
        /// </summary>
        [System.ComponentModel.Description("居中")]
        Centered = 2
    }
}
