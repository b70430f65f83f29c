/*
 * Registers an XML-mapped triangle object that is set to right-angled when constructed.
 */
namespace GraphicsEngine
{
	[GraphicsXMLAttribute("RightTriangle", true)]
	public class RightTriangleObject : TriangleObjectBase
	{
		public RightTriangleObject(GraphicsCompositionBase c) : base(c)
		{

			m_RightAngle = true;
		}
	}
}
