/*
 * Interpolates floats linearly, returning from plus the difference times position. For example, 2
 * to 6 at 0.25 gives 3.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public class SingleAnimatorAttribute : GraphicsAnimatorAttribute
	{

		public override object Animate(float position, object fromValue, object toValue)
		{
			float f = Conversions.ToSingle(fromValue);
			float t = Conversions.ToSingle(toValue);

			return f + ((t - f) * position);
		}
	}
}
