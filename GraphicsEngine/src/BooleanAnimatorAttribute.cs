using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Animates a boolean value using the given fromValue and toValue. It proposes
    ///  the fromValue for position smaller than 0.5 and toValue for the rest.
    /// </summary>
    /// <remarks></remarks>
    public class BooleanAnimatorAttribute : GraphicsAnimatorAttribute
    {
        /// <summary>
        /// The switch happens at the midpoint: 0.49 gives fromValue and 0.5 gives toValue. Both
        /// values are converted with Visual Basic rules, so strings such as "True" are accepted.
        /// </summary>
        public override object Animate(float position, object fromValue, object toValue)
        {
            bool vFromValue = Conversions.ToBoolean(fromValue);
            bool vToValue = Conversions.ToBoolean(toValue);

            if (position >= 0.5f)
            {
                return vToValue;
            }
            else
            {
                return vFromValue;
            }
        }
    }
}
