/*
 * Concrete property reference registered for XML as "PropertyReference", adding nothing to its
 * base.
 */
namespace GraphicsEngine
{
	[GraphicsXMLAttribute("PropertyReference", false)]
	public class GraphicsPropertyReferenceImpl : GraphicsPropertyReference
	{
		public GraphicsPropertyReferenceImpl(GraphicsCompositionBase c) : base(c)
		{
		}
	}
}
