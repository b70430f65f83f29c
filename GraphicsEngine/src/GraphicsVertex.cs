/*
 * Vertex layout in memory order: a 3D position, then a 2D texture coordinate, then a 3D normal.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsVertex
    {
        public GraphicsVector Position;
        public GraphicsVector2 Texture;
        public GraphicsVector Normal;
    }
}
