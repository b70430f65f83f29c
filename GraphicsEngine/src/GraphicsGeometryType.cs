/*
 * Primitive shapes for 3D geometry, each with a display label in its Description attribute.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsGeometryType
    {
        [Description("平面")]
        Plane,
        [Description("立方体")]
        Cube,
        [Description("三角形")]
        Triangle
       
    }
}
