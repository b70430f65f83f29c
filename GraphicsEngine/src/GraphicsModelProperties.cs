/*
 * Struct that gathers what is needed to draw a model: vertex buffer and surface, transform and
 * opacity, dimensions, location and perspective, aspect ratio, compositing and mask modes, and
 * crop and wrap.
 */
using System;
using System.Runtime.InteropServices;

namespace GraphicsEngine
{
    /// <summary>
    /// With sequential layout and 4-byte packing, field order sets the marshaled offsets, so
    /// reordering or inserting fields changes the layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GraphicsModelProperties
    {
        public GraphicsVertexBufferResource Buffer;
        public GraphicsSurface Surface;

        public GraphicsTransform Transform;
        public float Opacity;

        public GraphicsVector Dimensions;
        public GraphicsVector Location;
        public GraphicsPerspective Perspective;

        public float AspectRatio;

        public GraphicsCompositingMode CompositingMode;

        public GraphicsMaskMode MaskMode;

        public GraphicsCrop Crop;
        public GraphicsWrap Wrap;
    }
}
