/*
 * Sequentially laid-out struct that pairs a dash style with the cap drawn at the ends of dashes.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsStrokeStyleProperties
    {
        public GraphicsDashStyle DashStyle;
        public GraphicsDashCap DashCap;
    }
}
