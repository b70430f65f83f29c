/*
 * Word wrapping modes: wrap, or no wrapping.
 */
namespace GraphicsEngine
{
    public enum GraphicsWordWrapping
    {
        Wrap,
        NoWrap,
    }
}
