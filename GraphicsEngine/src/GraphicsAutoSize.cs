/*
 * Sizing modes labelled through Description attributes: fixed, automatic width, automatic height,
 * content shrink, or automatic width and height.
 */
using System.ComponentModel;

namespace GraphicsEngine
{
    /// <summary>
    /// GraphicsAutoSize
    /// </summary>
    public enum GraphicsAutoSize
    {
        [Description("正常")]
        Fixed = 0,

        [Description("自动宽度")]
        Width = 1,

        [Description("自动高度")]
        Height = 2,

        [Description("内容自动收缩")]
        Shrink = 3,

        [Description("内容自适应")]
        WidthAndHeight = 4
    }
}
