/*
 * Interpolates linearly between two colors for animation. Each end is taken as a ColorF or,
 * failing that, parsed from its text with ColorF.FromString, so text not in #AARRGGBB form counts
 * as all zeros.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class ColorFAnimatorAttribute : GraphicsAnimatorAttribute
    {
        public override object Animate(float position, object fromValue, object toValue)
        {
            ColorF cFrom = new ColorF();
            ColorF cTo = new ColorF();

            if (fromValue is ColorF)
            {
                cFrom = (ColorF)fromValue;
            }
            else
            {
                cFrom.FromString(Conversions.ToString(fromValue));
            }

            if (toValue is ColorF)
            {
                cTo = (ColorF)toValue;
            }
            else
            {
                cTo.FromString(Conversions.ToString(toValue));
            }

            // All four components, alpha included, move by position; going from Black to White at
            // 0.25 gives a gray of 0.25 with alpha 1.
            return new ColorF { R = cFrom.R + (cTo.R - cFrom.R) * position, G = cFrom.G + (cTo.G - cFrom.G) * position, B = cFrom.B + (cTo.B - cFrom.B) * position, A = cFrom.A + (cTo.A - cFrom.A) * position };
        }
    }
}
