/*
 * Steps without blending: returns the from value until position reaches 1, then the to value.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public class SimpleAnimatorAttribute : GraphicsAnimatorAttribute
	{

		public override object Animate(float position, object fromValue, object toValue)
		{
			if (position < 1)
			{
				return fromValue;
			}
			else
			{
				return toValue;
			}
		}
	}
}
