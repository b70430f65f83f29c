/*
 * Text reading directions, each with a display label in its Description attribute.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsReadingDirection
    {
        [Description("左->右")]
        LeftToRight,
        [Description("右->左")]
        RightToLeft,
    }

}
