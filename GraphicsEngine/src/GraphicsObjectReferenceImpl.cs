/*
 * XML-tagged concrete form of GraphicsObjectReference that adds no behavior of its own.
 */
namespace GraphicsEngine
{
    [GraphicsXMLAttribute("ObjectReference", false)]
    public class GraphicsObjectReferenceImpl : GraphicsObjectReference
    {
        public GraphicsObjectReferenceImpl(GraphicsCompositionBase c)
            : base(c)
        {
        }
    }
}
