/*
 * Surface options, where Shared is the only defined bit, 0x0001.
 */
namespace GraphicsEngine
{
    public enum GraphicsSurfaceFlags
    {
        None = 0,
        Shared = 0x0001
    }
}
