/*
 * Holds a color as four float components in which the named constants and the text form treat 1.0
 * as full intensity. Colors can be built from components, inverted, compared exactly, and
 * converted to and from the "#AARRGGBB" text that ToString writes and FromString reads. A color
 * survives that text round trip only to the nearest 1/255.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Attaching ColorFAnimatorAttribute here gives this struct the animator whose Animate blends
    /// two colors per component.
    /// </summary>
    [ColorFAnimator]
    public struct ColorF
    {
        /// <summary>
        /// Red componnet.
        /// </summary>
        /// <remarks></remarks>
        public float R;

        /// <summary>
        /// Green component.
        /// </summary>
        /// <remarks></remarks>
        public float G;

        /// <summary>
        /// Blue component.
        /// </summary>
        /// <remarks></remarks>
        public float B;

        /// <summary>
        /// Alpha component.
        /// </summary>
        /// <remarks></remarks>
        public float A;

        /// <summary>
        /// Arguments run red, green, blue, alpha, unlike FromARGB, which takes alpha first.
        /// </summary>
        public ColorF(float rr, float gg, float bb, float aa)
        {
            this = new ColorF();
            R = rr;
            G = gg;
            B = bb;
            A = aa;
        }

        public static bool operator !=(ColorF x, ColorF y)
        {
            if ((x == y))
                return false;
            return true;
        }

        /// <summary>
        /// Equality compares all four floats exactly, so a parsed 128/255 and 0.5f are unequal even
        /// though both print as "80".
        /// </summary>
        public static bool operator ==(ColorF x, ColorF y)
        {
            if ((x.R == y.R) && x.G == y.G && x.B == y.B && x.A == y.A)
                return true;
            return false;
        }

        /// <summary>
        /// Creates a ColorF from its alpha, red, green and blue components.
        /// </summary>
        /// <returns>The value as ColorF.</returns>
        public static ColorF FromARGB(float aa, float rr, float gg, float bb)
        {
            var cf = new ColorF();
            cf.A = aa;
            cf.R = rr;
            cf.G = gg;
            cf.B = bb;
            return cf;
        }

        /// <summary>
        /// Creates an inverted color.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public static ColorF Invert(ColorF c)
        {
            // Only red, green and blue are flipped around 1.0 and alpha is copied, so (0.2, 0.5,
            // 1, 0.8) becomes (0.8, 0.5, 0, 0.8).
            ColorF cf = new ColorF();
            cf.R = 1.0f - c.R;
            cf.G = 1.0f - c.G;
            cf.B = 1.0f - c.B;
            cf.A = c.A;
            return cf;
        }

        /// <summary>
        /// Creates a ColorF from a HTML color (#AARRGGBB).
        /// </summary>
        /// <param name="htmlColor">Color string.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public static ColorF FromHTML(string htmlColor)
        {
            // Text that FromString does not accept leaves the all-zero default, so the result
            // equals Transparent.
            ColorF cf = new ColorF();
            cf.FromString(htmlColor);
            return cf;
        }

        public static readonly ColorF White = new ColorF(1, 1, 1, 1);

        public static readonly ColorF Red = new ColorF(1, 0, 0, 1);

        public static readonly ColorF Black = new ColorF(0, 0, 0, 1);

        /// <summary>
        /// The default struct value, with every component zero.
        /// </summary>
        public static readonly ColorF Transparent = new ColorF();

        public static readonly ColorF Blue = new ColorF(0, 0, 1, 1);

        public static readonly ColorF Green = new ColorF(0, 1, 0, 1);

        public static readonly ColorF Yellow = new ColorF(1, 1, 0, 1);

        public static readonly ColorF DarkGray = new ColorF(0.6627451f, 0.6627451f, 0.6627451f, 1.0f);

        public static readonly ColorF MediumGray = new ColorF(0.7490196f, 0.7490196f, 0.7490196f, 1.0f);

        public static readonly ColorF LightGray = new ColorF(0.827451f, 0.827451f, 0.827451f, 1.0f);

        public static readonly ColorF LightestGray = new ColorF(0.88235295f, 0.88235295f, 0.88235295f, 1.0f);

        public static readonly ColorF DarkerGray = new ColorF(0.2509804f, 0.2509804f, 0.2509804f, 1.0f);

        public static readonly ColorF DarkGreen = new ColorF(0.0f, 0.6627451f, 0.0f, 1.0f);

        public static readonly ColorF DarkBlue = new ColorF(0.0f, 0.0f, 0.6627451f, 1.0f);

        /// <summary>
        /// Each component is scaled by 255, rounded to even at midpoints and clamped before being
        /// written as two uppercase hex digits in alpha, red, green, blue order. A red of 0.5 gives
        /// 127.5, which rounds to 128 and is written "80"; Red prints as "#FFFF0000".
        /// </summary>
        public override string ToString()
        {
            // ARGB in 0..255
            int[] cs = { Convert.ToInt32(System.Math.Round(A * 255.0f)), Convert.ToInt32(System.Math.Round(R * 255.0f)), Convert.ToInt32(System.Math.Round(G * 255.0f)), Convert.ToInt32(System.Math.Round(B * 255.0f)) };

            // ARGB components need to be clamped into 0..255 range to avoid an error.
            {
                int loopTo = cs.Length - 1;
                for (int i = 0; i <= loopTo; i++)
                {
                    if (cs[i] > 255)
                        cs[i] = 255;
                    if (cs[i] < 0)
                        cs[i] = 0;
                }
            }
            return "#" + cs[0].ToString("X2") + cs[1].ToString("X2") + cs[2].ToString("X2") + cs[3].ToString("X2");
        }

        /// <summary>
        /// Parses a string value into a color.
        /// </summary>
        /// <param name="value">String with #AARRGGBB format.</param>
        public void FromString(string value)
        {
            // Only a nine-character string starting with # is read, and anything else, including
            // null, leaves the color unchanged. Non-hex digits make Convert.ToInt32 throw
            // FormatException. "#80FF0000" gives alpha 128/255, red 1, green 0 and blue 0. Because
            // this method mutates the struct, calling it on a copy leaves the original as it was.
            if (value is object && value.Length > 0 && Operators.CompareString(Conversions.ToString(value[0]), "#", false) == 0 && value.Length == 9)
            {
                A = (float)(Convert.ToInt32(value.Substring(1, 2), 16) / (double)255);
                R = (float)(Convert.ToInt32(value.Substring(3, 2), 16) / (double)255);
                G = (float)(Convert.ToInt32(value.Substring(5, 2), 16) / (double)255);
                B = (float)(Convert.ToInt32(value.Substring(7, 2), 16) / (double)255);
            }
        }
    }
}
