/*
 * Ticker modes that replace shown content or add to it, each with a display label.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsTickerType
    {
        [Description("替换")]
        Replace,
        [Description("添加")]
        Add
    }
}
