/*
 * Sequentially laid-out struct that sets up a render target through its size, quality level, alpha
 * type and pixel format.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GraphicsRenderTargetProperties
    {
        public GraphicsSize Size;
        public GraphicsQuality Quality;
        public GraphicsAlphaType AlphaType;
        public GraphicsPixelFormat PixelFormat;
    }
}
