/*
 * Struct with sequential layout packed on 4-byte boundaries, holding the surface an effect draws
 * onto.
 */
namespace GraphicsEngine
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4)] 
    public struct GraphicsDrawEffectProperties
    {
        public GraphicsEffectSurface Surface;
    }
}
