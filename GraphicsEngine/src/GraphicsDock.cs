/*
 * Docking positions for a graphic inside its container, each with a display label in its
 * Description attribute.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsDock
    {
        [Description("无")]
        None,
        [Description("填充")]
        Fill,
        [Description("顶部")]
        Top,
        [Description("左部")]
        Left,
        [Description("右部")]
        Right,
        [Description("底部")]
        Bottom
    }
}
