/*
 * Device stroke style resource type, adding nothing to GraphicsResource.
 */
namespace GraphicsEngine
{
	public class GraphicsStrokeStyleResource : GraphicsResource
	{
	}
}
