/*
 * Horizontal text alignment, including justified lines.
 */
namespace GraphicsEngine
{
    public enum GraphicsTextAlign
    {
        Left,
        Center,
        Right,
        Justified
    }
}
