using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// The X, Y and Z of a vector property as properties of their own, so that a property path such
    /// as "Location.X" can be animated; a change to one of them is written back into the vector
    /// with the same change source.
    /// </summary>
    [GraphicsXMLAttribute("Vector", false)]
    public class GraphicsVectorProperties : GraphicsProperties
    {
        private readonly GraphicsProperty m_Property;

        public GraphicsVectorProperties(GraphicsProperty p)
        {
            m_Property = p;
            GraphicsVector v = p.Value == null ? new GraphicsVector() : (GraphicsVector)p.Value;
            AddProperty("X", v.X);
            AddProperty("Y", v.Y);
            AddProperty("Z", v.Z);
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsVector v = m_Property.Value == null ? new GraphicsVector() : (GraphicsVector)m_Property.Value;
            float f = Conversions.ToSingle(e.Property.Value);
            switch (e.Property.Name)
            {
                case "X":
                    v.X = f;
                    break;
                case "Y":
                    v.Y = f;
                    break;
                case "Z":
                    v.Z = f;
                    break;
            }
            m_Property.SetValue(v, e.Source);
            base.OnPropertyChanged(e);
        }
    }
}
