/*
 * Registers the plain triangle shape under the XML name "Triangle", with all drawing inherited
 * from TriangleObjectBase.
 */
namespace GraphicsEngine
{
	[GraphicsXML("Triangle", true)]
	public class TriangleObject : TriangleObjectBase
	{
		public TriangleObject(GraphicsCompositionBase c) : base(c)
		{
		}
	}
}
