/*
 * Linearly interpolates between two 2D vectors at the given position. A null endpoint counts as
 * the zero vector, so from (0,10) to (10,30) at 0.5 gives (5,20).
 */
namespace GraphicsEngine
{
	public class Vector2AnimatorAttribute : GraphicsAnimatorAttribute
	{
		public override object Animate(float position, object fromValue, object toValue)
		{
			GraphicsVector2 graphicsVector = (fromValue == null) ? default(GraphicsVector2) : ((GraphicsVector2)fromValue);
			GraphicsVector2 graphicsVector2 = (toValue == null) ? default(GraphicsVector2) : ((GraphicsVector2)toValue);
			return new GraphicsVector2
			{
				X = graphicsVector.X + (graphicsVector2.X - graphicsVector.X) * position,
				Y = graphicsVector.Y + (graphicsVector2.Y - graphicsVector.Y) * position
			};
		}
	}
}
