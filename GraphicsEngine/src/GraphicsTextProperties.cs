/*
 * Plain set of font, brush and stroke fields for text, all filled by its one constructor.
 */
namespace GraphicsEngine
{
	public class GraphicsTextProperties : GraphicsTextPropertiesBase
	{
		public GraphicsBrush StrokeBrush;

		public float StrokeThickness;

		public GraphicsStrokeStyle StrokeStyle;

		public GraphicsBrush FillBrush;

		public bool IgnoreOverhang;

		public GraphicsTextProperties(string name, float sz, GraphicsFontWeight weight, GraphicsFontStyle style, GraphicsBrush sBrush, GraphicsStrokeStyle sStyle, float sWidth, GraphicsBrush fBrush, float w, float h)
		{
			// The 1.0 set here is replaced by sWidth below, so only the argument decides the
			// thickness.
			this.StrokeThickness = 1.0f;
			this.IgnoreOverhang = false;
			this.FontFamily = name;
			this.FontSize = sz;
			this.FontWeight = weight;
			this.FontStyle = style;
			this.StrokeBrush = sBrush;
			this.StrokeThickness = sWidth;
			this.StrokeStyle = sStyle;
			this.FillBrush = fBrush;
			this.Width = w;
			this.Height = h;
		}
	}
}
