/*
 * Sequentially laid-out struct for a text decoration line, with Location choosing underline or
 * strikethrough, separate fill and stroke brushes, a stroke style and a stroke thickness.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GraphicsTextDecorationProperties
    {
        public GraphicsTextDecorationLocation Location;
        public GraphicsBrush FillBrush;
        public GraphicsBrush StrokeBrush;
        public GraphicsStrokeStyle StrokeStyle;
        public float StrokeThickness;
    }

    public enum GraphicsTextDecorationLocation
    {
        Underline,
        Strikethrough,
    }
}
