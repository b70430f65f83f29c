using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// Converts an animation from (true) to (false) and back at a specified
    ///  fequency.
    /// </summary>
    /// <remarks></remarks>
    public class BlinkChangeConverter : GraphicsChangeConverter
    {
        /// <summary>
        /// Change accumulated across calls and kept between frames, so one converter instance must
        /// serve only one animation.
        /// </summary>
        float m_Value;

        /// <summary>
        /// Initializes a new BlinkChangeConverter instance.
        /// </summary>
        /// <remarks></remarks>
        public BlinkChangeConverter()
        {
            m_Value = 0.0f;
        }

        /// <summary>
        /// Converts the animation.
        /// </summary>
        /// <param name="value">Original animation value.</param>
        /// <param name="change">Delta animation value.</param>
        /// <returns>Converted animation value.</returns>
        /// <remarks></remarks>
        public override object Convert(object value, object change)
        {
            // Only a bool value with a float change blinks. Example: an accumulated 1.3 has
            // fraction 0.3 and gives true, while 1.7 gives false, so each whole unit is one
            // visible-then-hidden cycle.
            if (value is bool && change is float)
            {
                m_Value = Conversions.ToSingle(Operators.AddObject(m_Value, change));
                return (bool)(m_Value - Math.Truncate((double)m_Value) >= 0.5 ? false : true);
            }
            else
            {
                // Any other pairing falls back to late-bound addition.
                return Operators.AddObject(value, change);
            }
        }
    }
}
