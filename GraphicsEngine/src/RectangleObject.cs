/*
 * Draws a rectangle layer: the corner style is kept as a named property, a change to it asks for a
 * new render, and OnRender fills and then strokes the shape on the object's surface using the
 * fill, radius and stroke values from its base. Fill and stroke share one properties struct, so
 * the stroke inset also shrinks the filled area.
 */
using System;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Rectangle", true)]
    public class RectangleObject : RadiusObjectBase
    {
        public const string CORNER_STYLE_PROPERTY = "Style";

        public GraphicsCornerStyle CornerStyle
        {
            // The stored value goes through Convert.ToInt32 before the enum cast, so the property
            // may hold either the enum or a plain integer.
            get => (GraphicsCornerStyle)Convert.ToInt32(GetProperty(CORNER_STYLE_PROPERTY).Value);
            set => GetProperty(CORNER_STYLE_PROPERTY).Value = value;
        }

        public RectangleObject(GraphicsCompositionBase c) : base(c)
        {
            // New rectangles default to a red fill with rounded corners.
            Fill.Color = ColorF.Red;

            AddProperty(CORNER_STYLE_PROPERTY, GraphicsCornerStyle.Rounded);
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            // Only the corner style is handled here; every other property is left to the base
            // handler.
            if (e.Property.Name == CORNER_STYLE_PROPERTY)
            {
                Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnRender(GraphicsContext ctx)
        {
            // The rectangle starts at the surface origin and covers the full Width and Height.
            GraphicsRectangleProperties p = default(GraphicsRectangleProperties);

            p.Brush = Fill;
            p.Rectangle.X = 0;
            p.Rectangle.Y = 0;
            p.Rectangle.Width = Width;
            p.Rectangle.Height = Height;
            p.Radius = Radius;
            p.StrokeWidth = StrokeThickness;
            p.StrokeStyle = StrokeStyle;
            p.CornerStyle = CornerStyle;

            // Insets by half the stroke width so the whole stroke stays inside the surface; a
            // 10x10 rectangle with stroke 2 becomes 8x8 at (1,1).
            if (StrokeBrush != null && StrokeBrush.Type != GraphicsBrushType.Transparent && p.StrokeWidth > 0.0f)
            {
                p.Rectangle.X = p.StrokeWidth / 2;
                p.Rectangle.Y = p.StrokeWidth / 2;
                p.Rectangle.Width -= p.StrokeWidth;
                p.Rectangle.Height -= p.StrokeWidth;
            }

            // The surface is cleared to transparent on each render, so nothing from the previous
            // frame shows through.
            ctx.Clear(Surface, ColorF.Transparent);
            ctx.BeginRender(Surface);
            if (p.Brush != null)
            {
                ctx.FillRectangle(p);
            }
            if (p.StrokeWidth > 0)
            {
                // Only the brush is swapped, so the stroke follows the same rectangle, radius and
                // corner style as the fill and is drawn on top of it.
                p.Brush = StrokeBrush;
                if (p.Brush != null)
                {
                    ctx.DrawRectangle(p);
                }
            }
            ctx.EndRender();
        }
    }
}
