/*
 * Sequentially laid-out struct for a rectangle shape: its bounds, a corner radius on both axes,
 * brush, stroke width, stroke style and corner style, packed on 4-byte boundaries.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsRectangleProperties
    {
        public GraphicsRectangleF Rectangle;
        public GraphicsVector2 Radius;
        public GraphicsBrush Brush;
        public float StrokeWidth;
        public GraphicsStrokeStyle StrokeStyle;
        public GraphicsCornerStyle CornerStyle;
    }
}
