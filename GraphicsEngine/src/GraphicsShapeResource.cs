/*
 * Base for device shapes, keeping the properties they were built from for later reading.
 */
namespace GraphicsEngine
{
	public abstract class GraphicsShapeResource : GraphicsResource
	{
		protected GraphicsShapeProperties m_Properties;
		public GraphicsShapeProperties Properties {
			get	{
				return m_Properties;
			}
		}
		public GraphicsShapeResource(GraphicsShapeProperties props)
		{
			m_Properties = props;
		}
	}
}
