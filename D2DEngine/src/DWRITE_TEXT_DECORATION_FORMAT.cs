using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// One text decoration (underline or strikethrough) as the DirectWrite renderers draw it. The
    /// default value is disabled.
    /// </summary>
    public struct DWRITE_TEXT_DECORATION_FORMAT
    {
        public bool enabled;
        public GraphicsTextDecorationLocation location;
        public D2D1Brush fill;
        public D2D1Brush stroke;
        public D2D1StrokeStyle style;
        public float thickness;
    }
}
