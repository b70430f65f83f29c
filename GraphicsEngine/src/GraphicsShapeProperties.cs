/*
 * Plain holder for a shape's points handed to the device.
 */
namespace GraphicsEngine
{
	public class GraphicsShapeProperties
	{
		public GraphicsVector2[] Points;
	}
}
