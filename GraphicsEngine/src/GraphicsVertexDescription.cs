namespace GraphicsEngine
{
    /// <summary>
    /// Vertices of a model, how they form triangles, and whether back faces are culled.
    /// </summary>
    public class GraphicsVertexDescription
    {
        private GraphicsVertex[] m_Vertices;
        private bool m_CullBack;
        private GraphicsVertexType m_Type;

        public GraphicsVertex[] Vertices
        {
            get { return m_Vertices; }
        }

        public bool CullBack
        {
            get { return m_CullBack; }
        }

        public GraphicsVertexType Type
        {
            get { return m_Type; }
        }

        public GraphicsVertexDescription(GraphicsVertex[] v, bool cullBack, GraphicsVertexType t)
        {
            m_Vertices = v;
            m_CullBack = cullBack;
            m_Type = t;
        }
    }
}
