/*
 * Sequentially laid-out struct of six 3D vectors for a transform: pan, scale, owner scale,
 * rotation, rotation origin and center offset.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsTransformProperties
    {
        public GraphicsVector Pan;
        public GraphicsVector Scale;
        public GraphicsVector OwnerScale;
        public GraphicsVector Rotate;
        public GraphicsVector RotateOrigin;
        public GraphicsVector CenterOffset;
    }
}
