/*
 * Pixel formats, where BGRA takes the default 0 and RGBA64 is set to 64.
 */
namespace GraphicsEngine
{
    public enum GraphicsPixelFormat
    {
        BGRA,
        RGBA64 = 64,
    }
}
