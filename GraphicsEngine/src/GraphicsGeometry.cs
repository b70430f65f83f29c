/*
 * Describes a mesh by a built-in shape type or by a custom vertex description, and turns it into a
 * vertex buffer on the composition's device.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// 描述几何体的类
    /// </summary>
    [GraphicsXMLAttribute("Geometry", true)]
    public class GraphicsGeometry : GraphicsResourceProperties
    {
        public const string TYPE_PROPERTY = "Type";
        /// <summary>
        /// Held as a plain field outside the property bag; when set it overrides Type in
        /// CreateResource.
        /// </summary>
        private GraphicsVertexDescription m_CustomVertexDescription;

        public GraphicsVertexDescription CustomVertexDescription
        {
            get { return m_CustomVertexDescription; }
            // Setting it calls Invalidate; Type changes go through the property bag instead.
            set { m_CustomVertexDescription = value; Invalidate(); }
        }

        public GraphicsGeometryType Type
        {
            get { return (GraphicsGeometryType)Conversions.ToInteger(GetProperty(TYPE_PROPERTY).Value); }
            set { GetProperty(TYPE_PROPERTY).Value = value; }
        }
        public GraphicsGeometry(GraphicsCompositionBase c)
            : base(c)
        {
            AddProperty(TYPE_PROPERTY, GraphicsGeometryType.Plane);
        }
        protected override GraphicsResource CreateResource()
        {
            // A custom description takes priority; Type is consulted only when none is set.
            if (m_CustomVertexDescription != null)
            {
                return m_Composition.Device.CreateVertexBuffer(m_CustomVertexDescription);
            }
            switch (this.Type)
            {
                case GraphicsGeometryType.Cube:
                    return m_Composition.Device.CreateVertexBuffer(GraphicsVertexBufferResource.CreateCube());
                case GraphicsGeometryType.Triangle:
                    return m_Composition.Device.CreateVertexBuffer(GraphicsVertexBufferResource.CreateTriangle());
                // Any Type value without its own case, including values outside the enum, builds
                // the plane.
                default:
                case GraphicsGeometryType.Plane:
                    return m_Composition.Device.CreateVertexBuffer(GraphicsVertexBufferResource.CreatePlane());
            }
        }

        public override object Clone()
        {
            // Only Type is copied into the new geometry, which shares this geometry's composition.
            return new GraphicsGeometry(this.m_Composition)
            {
                Type = this.Type
            };
        }

        public override string ToString()
        {
            return this.Type.ToString();
        }
    }
}
