/*
 * Sequentially laid-out struct for an ellipse: a point, a two-component radius, and the brush,
 * stroke width and stroke style of its outline.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsEllipseProperties
    {
        public GraphicsVector2 Point;
        public GraphicsVector2 Radius;
        public GraphicsBrush Brush;
        public float StrokeWidth;
        public GraphicsStrokeStyle StrokeStyle;
    }
}
