using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Line visual object
    /// </summary>
    [GraphicsXMLAttribute("Line", true)]
    public class LineObject : StrokeObjectBase
    {
        /// <summary>
        /// Constant for the "StartPoint" property
        /// </summary>
        public const String START_POINT_PROPERTY = "StartPoint";

        /// <summary>
        /// Constant for the "EndPoint" property
        /// </summary>
        public const String END_POINT_PROPERTY = "EndPoint";

        /// <summary>
        /// Gets/sets the starting point of the line
        /// </summary>
        public GraphicsVector2 StartPoint
        {
            get
            {
                object _StartPoint = this.GetProperty(START_POINT_PROPERTY).Value;
                if (_StartPoint == null)
                {
                    return new GraphicsVector2();
                }
                return (GraphicsVector2) _StartPoint;
            }
            set { this.GetProperty(START_POINT_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Gets/sets the ending point of the line
        /// </summary>
        public GraphicsVector2 EndPoint
        {
            get
            {
                object _EndPoint = this.GetProperty(END_POINT_PROPERTY).Value;
                if (_EndPoint == null)
                {
                    return new GraphicsVector2();
                }
                return (GraphicsVector2) _EndPoint;
            }
            set { this.GetProperty(END_POINT_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the LineObject class
        /// </summary>
        /// <param name="c">The composition owner</param>
        public LineObject(GraphicsCompositionBase c) : base(c)
        {
            this.AddProperty(START_POINT_PROPERTY, new GraphicsVector2(0, 0));
            // The points are fractions of the object's dimensions. The default line runs along the
            // top edge from left to right.
            this.AddProperty(END_POINT_PROPERTY, new GraphicsVector2(1, 0));
            this.StrokeBrush.Color = ColorF.Red;
            this.StrokeThickness = 2;
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx">The graphic surface to use to draw the object</param>
        protected override void OnRender(GraphicsContext ctx)
        {
            ctx.Clear(Surface, ColorF.Transparent);

            ctx.BeginRender(Surface);

            var lp = new GraphicsLineProperties();
            lp.Brush = this.StrokeBrush;
            lp.StrokeWidth = this.StrokeThickness;
            lp.StrokeStyle = this.StrokeStyle;

            GraphicsVector d = Dimensions;

            // Inset the drawing to prevent a clipped drawing
            d.X -= lp.StrokeWidth * 2;
            d.Y -= lp.StrokeWidth * 2;

            lp.Point0 = StartPoint;
            lp.Point0.X *= d.X;
            lp.Point0.Y *= d.Y;
            lp.Point0.X += lp.StrokeWidth;
            lp.Point0.Y += lp.StrokeWidth;

            lp.Point1 = EndPoint;
            lp.Point1.X *= d.X;
            lp.Point1.Y *= d.Y;
            lp.Point1.X += lp.StrokeWidth;
            lp.Point1.Y += lp.StrokeWidth;

            // Draw line outline
            if (lp.StrokeWidth > 0)
            {
                lp.Brush = this.StrokeBrush;
                if (lp.Brush != null)
                {
                    ctx.DrawLine(lp);
                }
            }

            ctx.EndRender();
        }
    }
}
