/*
 * Font slant styles, numbered 0 to 2 in declaration order: normal, oblique and italic.
 */
namespace GraphicsEngine
{
    public enum GraphicsFontStyle
    {
        Normal,
        Oblique,
        Italic,
    }
}
