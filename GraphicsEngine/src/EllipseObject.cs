/*
 * Renders an ellipse that fills the object's width and height, red-filled by default, with an
 * optional stroke drawn over the fill.
 */
using System;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Ellipse", true)]
    public class EllipseObject : StrokeObjectBase
    {
        public EllipseObject(GraphicsCompositionBase c) : base(c)
        {
            Fill.Color = ColorF.Red;
        }

        protected override void OnRender(GraphicsContext ctx)
        {
            var g = new GraphicsEllipseProperties();
            g.Brush = Fill;
            g.Point.X = Width / 2f;
            g.Point.Y =Height / 2f;
            g.Radius.X = Width / 2f;
            g.Radius.Y = Height / 2f;
            g.StrokeWidth = StrokeThickness;
            g.StrokeStyle = StrokeStyle;

            // A visible stroke is centred on the outline, so the radii shrink by half its width to
            // keep it inside the bounds: Width 100 and stroke 10 give radius 45, with the stroke
            // spanning 40 to 50 from the centre.
            if (StrokeBrush is object && StrokeBrush.Type != GraphicsBrushType.Transparent && g.StrokeWidth > 0)
            {
                // Make sure the stroke scales inward towards the middle of the shape
                g.Radius.X -= g.StrokeWidth / 2f;
                g.Radius.Y -= g.StrokeWidth / 2f;
            }

            ctx.Clear(Surface, ColorF.Transparent);
            ctx.BeginRender(Surface);

            if (g.Brush is object)
            {
                ctx.FillEllipse(g);
            }

            if (g.StrokeWidth > 0)
            {
                // The same properties are reused for the outline with only the brush swapped, so
                // centre and radii match the fill.
                g.Brush = StrokeBrush;
                
                if (g.Brush is object)
                {
                    ctx.DrawEllipse(g);
                }
            }

            ctx.EndRender();
        }
    }
}
