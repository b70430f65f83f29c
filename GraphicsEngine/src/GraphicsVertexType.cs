/*
 * Vertex topologies: triangle strip or triangle list.
 */
namespace GraphicsEngine
{
    public enum GraphicsVertexType
    {
        TriangleStrip,
        TriangleList,
    }
}
