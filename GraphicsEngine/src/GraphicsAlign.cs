/*
 * Alignment choices labelled through Description attributes. Values 1 to 3 are horizontal, 4 to 6
 * are vertical, and None is zero.
 */
using System.ComponentModel;

namespace GraphicsEngine
{
    public enum GraphicsAlign
    {
        [Description("")]
        None = 0,
        [Description("左对齐")]
        Left = 1,
        [Description("水平居中")]
        Center = 2,
        [Description("右对齐")]
        Right = 3,
        [Description("顶部对齐")]
        Top = 4,
        [Description("垂直居中")]
        Middle = 5,
        [Description("底部对齐")]
        Bottom = 6
    }
}
