/*
 * Cursor shapes labelled through Description attributes: the normal pointer, plus four sizing
 * arrows for the two diagonals, vertical and horizontal.
 */
using System.ComponentModel;

namespace GraphicsEngine
{
    /// <summary>
    /// 显示的光标类型
    /// </summary>
    public enum GraphicsCursor
    {
        [Description("正常")]
        Pointer = 0,
        [Description("斜右往下")]
        SizeNWSE,
        [Description("直线往下")]
        SizeNS,
        [Description("斜右往上")]
        SizeNESW,
        [Description("直线往右")]
        SizeWE
    }
}
