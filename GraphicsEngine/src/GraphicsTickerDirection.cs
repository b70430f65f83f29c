/*
 * Directions a ticker scrolls toward, each with a display label in its Description attribute.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsTickerDirection
    {
        [Description("向左")]
        Left,
        [Description("向右")]
        Right,
        [Description("向上")]
        Top,
        [Description("向下")]
        Bottom,
    }
}
