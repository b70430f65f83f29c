/*
 * Surface roles as distinct powers of two (1, 2, 4, 8), so values can be combined with OR.
 */
namespace GraphicsEngine
{
    public enum GraphicsSurfaceType
    {
        None = 0,
        RenderTarget = 1,
        Read = 2,
        Write = 4,
        SwapChain = 8
    }
}
