/*
 * Interpolates a GraphicsRange linearly, component by component, taking a null endpoint as a
 * default-constructed range. Example: X0 going from 0.2 to 0.6 at position 0.5 gives 0.4.
 */
namespace GraphicsEngine
{
    public class RangeAnimatorAttribute : GraphicsAnimatorAttribute
    {
        public override object Animate(float position, object fromValue, object toValue)
        {
            var fr = (fromValue == null) ? new GraphicsRange() : (GraphicsRange)fromValue;
            var tr = (toValue == null) ? new GraphicsRange() : (GraphicsRange)toValue;

            return new GraphicsRange
            {
                X0 = fr.X0 + ((tr.X0 - fr.X0) * position),
                Y0 = fr.Y0 + ((tr.Y0 - fr.Y0) * position),
                X1 = fr.X1 + ((tr.X1 - fr.X1) * position),
                Y1 = fr.Y1 + ((tr.Y1 - fr.Y1) * position)
            };
        }
    }
}
