/*
 * Wraps a surface with the settings used to render into it: quality, alpha type, pan/zoom vector,
 * background colour and viewport size. Quality, alpha type and surface are fixed at construction.
 * Pan/zoom changes only through SetPanZoom.
 */
namespace GraphicsEngine
{
	public class GraphicsRenderTarget : GraphicsBase
    {
        protected GraphicsQuality m_Quality;
		protected GraphicsSurface m_Surface;
		protected GraphicsAlphaType m_AlphaType;
		protected GraphicsVector m_PanZoom;
		protected ColorF m_BackgroundColor;
		protected GraphicsSize m_ViewPortSize;
		public GraphicsSize ViewPortSize {
			get	{
				return m_ViewPortSize;
			}
			set	{
				m_ViewPortSize = value;
			}
		}
		public GraphicsAlphaType AlphaType {
			get	{
				return m_AlphaType;
			}
		}
		public GraphicsSurface Surface {
			get	{
				return m_Surface;
			}
		}
		public GraphicsQuality Quality {
			get	{
				return m_Quality;
			}
		}
		public GraphicsVector PanZoom {
			get	{
				return m_PanZoom;
			}
		}
		public ColorF BackgroundColor {
			get	{
				return m_BackgroundColor;
			}
			set	{
				m_BackgroundColor = value;
			}
		}
		public GraphicsRenderTarget(GraphicsSurface s, GraphicsQuality quality, GraphicsAlphaType alphaType)
        {
            // Starts at (0, 0, 1), with a transparent background.
            m_PanZoom = new GraphicsVector(0, 0, 1);
			m_BackgroundColor = ColorF.Transparent;
			m_Surface = s;
			// Writes the alpha type into the surface's own properties so the surface and the
			// target agree on it.
			m_Surface.AlphaType = alphaType;
			m_Quality = quality;
			m_AlphaType = alphaType;
			// Hands the surface to AddDisp together with the target.
			AddDisp(m_Surface);
		}
		public void SetPanZoom(GraphicsVector z)
		{
			m_PanZoom = z;
		}
	}
}
