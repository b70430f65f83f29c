/*
 * Default transform resource whose projection ignores the viewport and places the given size at
 * the origin.
 */
namespace GraphicsEngine
{
	public class GraphicsTransformResource : GraphicsResource
	{
		public virtual GraphicsRectangleF ProjectRectangle(GraphicsSize vp, GraphicsSize sz)
		{
			return new GraphicsRectangleF(0F, 0F, sz.Width, sz.Height);
		}
	}
}
