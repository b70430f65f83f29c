using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Defines an object with a flat color fill.
    /// </summary>
    /// <remarks></remarks>
    [GraphicsXMLAttribute("Color", true)]
    public class ColorObject : GraphicsObject
    {
        /// <summary>
        /// Name for the Color property.
        /// </summary>
        /// <remarks></remarks>
        public const string COLOR_PROPERTY = "Color";

        /// <summary>
        /// Gets and sets the fill color.
        /// </summary>
        /// <remarks></remarks>
        public ColorF Color
        {
            get
            {
                object c;
                c = GetProperty(COLOR_PROPERTY).Value;
                // An unset property reads as Transparent, not null.
                if (c is null)
                {
                    return new ColorF();
                }
                return (ColorF)c;
            }

            set
            {
                GetProperty(COLOR_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// A flat fill needs no detail, so the render surface is a fixed 32x32.
        /// </summary>
        protected override int RenderWidth
        {
            get
            {
                return 32;
            }
        }

        protected override int RenderHeight
        {
            get
            {
                return 32;
            }
        }

        /// <summary>
        /// Initializes a new ColorObject instance.
        /// </summary>
        /// <param name="c">Owner object.</param>
        /// <remarks></remarks>
        public ColorObject(GraphicsCompositionBase c) : base(c)
        {
            AddProperty(COLOR_PROPERTY, typeof(ColorF));
            // Default blue
            Color = ColorF.Blue;
        }

        /// <summary>
        /// Only a Color change forces a re-render.
        /// </summary>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (Operators.CompareString(e.Property.Name, COLOR_PROPERTY, false) == 0)
            {
                Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// The whole surface is cleared to the color, which forms the entire rendering.
        /// </summary>
        protected override void OnRender(GraphicsContext ctx)
        {
            ctx.Clear(Surface, Color);
        }

        /// <summary>
        /// Gets the representative color.
        /// </summary>
        /// <returns>Representative color.</returns>
        /// <remarks></remarks>
        public override ColorF GenerateColor()
        {
            return Color;
        }
    }
}
