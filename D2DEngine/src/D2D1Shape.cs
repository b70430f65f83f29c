/*
 * Holds a Direct2D path geometry for a shape resource and disposes it with the resource.
 */
using GraphicsEngine;
using Direct2D1 = SharpDX.Direct2D1;

namespace D2DEngine
{
    public class D2D1Shape : GraphicsShapeResource
    {
        private Direct2D1.PathGeometry m_Geometry; 
        public Direct2D1.PathGeometry Geometry
        {
            get { return m_Geometry; }
        }
        public D2D1Shape(GraphicsShapeProperties p, Direct2D1.PathGeometry g) : base(p)
        {
            m_Geometry = g;
        }
        protected override void DisposeInternal()
        {
            if (m_Geometry != null)
            {
                m_Geometry.Dispose();
            }
            // Nulled whether or not it was set, so later reads of Geometry return null.
            m_Geometry = null;
            base.DisposeInternal();
        }
    }
}
