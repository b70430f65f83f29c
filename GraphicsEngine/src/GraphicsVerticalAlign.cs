/*
 * Vertical text alignment: top, center or bottom.
 */
namespace GraphicsEngine
{
    public enum GraphicsVerticalAlign
    {
        Top,
        Center,
        Bottom
    }
}
