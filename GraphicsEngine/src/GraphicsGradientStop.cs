/*
 * One stop of a gradient: a position and a colour kept in the property bag, with a factory method
 * and a copy.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("GradientStop", true)]
    public class GraphicsGradientStop : GraphicsProperties, ICloneable
    {
        public const string POSITION_PROPERTY = "Position";
        public const string COLOR_PROPERTY = "Color";

        /// <summary>
        /// Read through Conversions.ToSingle, so a stored number of another type or a numeric
        /// string still reads as a float.
        /// </summary>
        public float Position
        {
            get { return Conversions.ToSingle(GetProperty(POSITION_PROPERTY).Value); }
            set { GetProperty(POSITION_PROPERTY).Value = value; }
        }

        public ColorF Color
        {
            get { object o = GetProperty(COLOR_PROPERTY).Value; if (o == null) return default(ColorF); return (ColorF)o; }
            set { GetProperty(COLOR_PROPERTY).Value = value; }
        }

        public GraphicsGradientStop()
        {
            // Defaults are position 0 and a transparent colour; Create and Clone overwrite both
            // once the entries exist.
            AddProperty(POSITION_PROPERTY, 0.0f);
            AddProperty(COLOR_PROPERTY, ColorF.Transparent);
        }

        public static GraphicsGradientStop Create(float pos, ColorF col)
        {
            return new GraphicsGradientStop()
            {
                Position = pos,
                Color = col
            };
        }

        /// <summary>
        /// Builds a separate stop with the same position and colour.
        /// </summary>
        public object Clone()
        {
            return new GraphicsGradientStop()
            {
                Position = this.Position,
                Color = this.Color
            };
        }
    }
}
