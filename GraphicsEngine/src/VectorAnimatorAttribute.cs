/*
 * Linearly interpolates each of X, Y and Z between two 3D vectors at the given position, with a
 * null endpoint counting as the zero vector. The position is not clamped, so values outside 0 to 1
 * extrapolate beyond the endpoints.
 */
namespace GraphicsEngine
{
	public class VectorAnimatorAttribute : GraphicsAnimatorAttribute
	{
		public override object Animate(float position, object fromValue, object toValue)
		{
			GraphicsVector graphicsVector = (fromValue == null) ? default(GraphicsVector) : ((GraphicsVector)fromValue);
			GraphicsVector graphicsVector2 = (toValue == null) ? default(GraphicsVector) : ((GraphicsVector)toValue);
			return new GraphicsVector
			{
				X = graphicsVector.X + (graphicsVector2.X - graphicsVector.X) * position,
				Y = graphicsVector.Y + (graphicsVector2.Y - graphicsVector.Y) * position,
				Z = graphicsVector.Z + (graphicsVector2.Z - graphicsVector.Z) * position
			};
		}
	}
}
