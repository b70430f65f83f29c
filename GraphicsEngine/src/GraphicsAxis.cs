using System.ComponentModel;

namespace GraphicsEngine
{
    /// <summary>
    /// 指定可应用到轴点上的方向限制。
    /// </summary>
    public enum GraphicsAxis
    {
        /// <summary>
        /// X 轴和 Y 轴均可用
        /// </summary>
        [Description("XY轴")]
        Both = 0,
        /// <summary>
        /// 仅 X 轴可用
        /// </summary>
        [Description("X轴")]
        X = 1,
        /// <summary>
        /// 仅 Y 轴可用
        /// </summary>
        [Description("Y轴")]
        Y = 2
    }
}
