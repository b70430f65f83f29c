/*
 * Sequentially laid-out struct for a line segment from Point0 to Point1, with its brush, stroke
 * width and stroke style.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsLineProperties
    {
        public GraphicsVector2 Point0;
        public GraphicsVector2 Point1;
        public GraphicsBrush Brush;
        public float StrokeWidth;
        public GraphicsStrokeStyle StrokeStyle;
    }
}
