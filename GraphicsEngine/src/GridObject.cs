using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// "Grid" visual object for background
    /// </summary>
    /// <remarks>Displays checkered pattern that is sometimes used in video editing software</remarks>
    [GraphicsXMLAttribute("Grid", false)]
    public class GridObject : GraphicsObject
    {
        /// <summary>
        /// Constant for the "LightColor" property
        /// </summary>
        public const String LIGHT_COLOR_PROPERTY = "LightColor";

        /// <summary>
        /// Constant for the "DarkColor" property
        /// </summary>
        public const String DARK_COLOR_PROPERTY = "DarkColor";

        /// <summary>
        /// Gets/sets the lighter color in the checkered pattern
        /// </summary>
        public ColorF LightColor
        {
            get
            {
                // A missing value reads as a default ColorF instead of failing the cast.
                object v = this.GetProperty(LIGHT_COLOR_PROPERTY).Value;
                if (v == null)
                {
                    return new ColorF();
                }
                return (ColorF) (v);
            }
            set { this.GetProperty(LIGHT_COLOR_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Gets/sets the darker color in the checkered pattern
        /// </summary>
        public ColorF DarkColor
        {
            get
            {
                object v = this.GetProperty(DARK_COLOR_PROPERTY).Value;
                if (v == null)
                {
                    return new ColorF();
                }
                return (ColorF) (v);
            }
            set { this.GetProperty(DARK_COLOR_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of this class
        /// </summary>
        /// <param name="c">The composition that will own this object</param>
        public GridObject(GraphicsCompositionBase c) : base(c)
        {
            this.AddProperty(LIGHT_COLOR_PROPERTY, typeof(ColorF));
            this.AddProperty(DARK_COLOR_PROPERTY, typeof(ColorF));
            // The properties must be registered before these setters run, since the setters look
            // them up by name.
            this.LightColor = ColorF.LightestGray;
            this.DarkColor = ColorF.DarkGray;
        }

        /// <summary>
        /// Occurs when a property changes on this object
        /// </summary>
        /// <param name="e">(EventArgs) The event parameters</param>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsProperty p = e.Property;
            // The non-short-circuit | is harmless here because both operands are plain
            // comparisons.
            if (string.CompareOrdinal(p.Name, LIGHT_COLOR_PROPERTY) == 0 | string.CompareOrdinal(p.Name, DARK_COLOR_PROPERTY) == 0)
            {
                this.Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx"></param>
        protected override void OnRender(GraphicsContext ctx)
        {
            // The surface is cleared first so that partial cells at the right and bottom edges
            // never show stale pixels.
            ctx.Clear(Surface, ColorF.Transparent);
            ctx.BeginRender(Surface);
            GraphicsSize s = Surface.Size;
            bool bCheck = false;
            bool bCheckRow = false;

            int x = 0;
            int y = 0;
            // The cells are fixed at 24 pixels and do not scale with the object size. A 50x30
            // surface gets 3x2 cells, the last ones overhanging the edges.
            int z = 24;

            var rp = new GraphicsRectangleProperties();

            using (GraphicsBrush lightBrush = new GraphicsBrush(m_Composition), darkBrush = new GraphicsBrush(m_Composition))
            {
                lightBrush.Type = GraphicsBrushType.Color;
                lightBrush.Color = LightColor;
                darkBrush.Type = GraphicsBrushType.Color;
                darkBrush.Color = DarkColor;

                while (y < s.Height)
                {
                    // Each row starts with the opposite colour of the row above, which gives the
                    // checkerboard. The first row starts dark.
                    bCheckRow = !bCheckRow;
                    bCheck = bCheckRow;

                    while (x < s.Width)
                    {
                        rp.Rectangle = new GraphicsRectangleF(x, y, z, z);
                        if (bCheck)
                        {
                            rp.Brush = darkBrush;
                        }
                        else
                        {
                            rp.Brush = lightBrush;
                        }

                        ctx.FillRectangle(rp);

                        // A checked addition throws on overflow instead of wrapping to a negative
                        // value, which would make the loop run forever.
                        x = checked(x + z);
                        bCheck = !bCheck;
                    }

                    y = checked(y + z);
                    // x is reset here rather than at the top of the loop, so the first row relies
                    // on the initial value of 0.
                    x = 0;
                }
            }

            ctx.EndRender();

            base.OnRender(ctx);
        }
    }
}
