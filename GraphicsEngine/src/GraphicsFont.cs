/*
 * Immutable description of one font face: family name, face name, weight and style, each set once
 * in the constructor.
 */
namespace GraphicsEngine
{
    public class GraphicsFont
    {
        private string m_Name;
        public string FamilyName { get { return m_FamilyName; } }
        private GraphicsFontWeight m_Weight;
        public string Name { get { return m_Name; } }
        /// <summary>
        /// Exposes the weight as the numeric value of its GraphicsFontWeight member rather than as
        /// the enum.
        /// </summary>
        public int Weight 
        {
            get 
            {
                return (int)m_Weight; 
            }
        }
        private GraphicsFontStyle m_Style;
        public GraphicsFontStyle Style { get { return m_Style; } }
        private string m_FamilyName;
        public GraphicsFont(string szFamilyName, string szName, GraphicsFontWeight iWeight, GraphicsFontStyle iStyle)
        {
            m_FamilyName = szFamilyName;
            m_Name = szName;
            m_Weight = iWeight;
            m_Style = iStyle;
        }
    }
}
