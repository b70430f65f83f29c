/*
 * Mask modes for a drawn model: no mask, reading a mask, or writing one.
 */
namespace GraphicsEngine
{
    public enum GraphicsMaskMode
    {
        None,
        Read,
        Write
    }
}
