/*
 * 3D text object that starts with depth 25 and a blue fill. Rendering fills the surface with the
 * fill brush. It then builds a text mesh from the current font, layout, effect, decoration and
 * countdown settings plus the formatted text, and assigns it to the geometry. SetText invalidates
 * only when the formatted text actually changes.
 */
namespace GraphicsEngine
{
	[GraphicsXMLAttribute("Text3D", true)]
	public class Text3DObject : TextObjectBase
	{
		private string m_Text;
		public Text3DObject(GraphicsCompositionBase c) : base(c)
		{
			Depth = 25;
			this.Fill.Color = ColorF.Blue;
		}

		protected override void OnRender(GraphicsContext ctx)
		{
			GraphicsRectangleProperties rp = new GraphicsRectangleProperties();
			rp.Brush = this.Fill;
			rp.Rectangle.X = 0;
			rp.Rectangle.Y = 0;
			rp.Rectangle.Width = this.Width;
			rp.Rectangle.Height = this.Height;

			ctx.Clear(this.Surface, ColorF.Transparent);
			ctx.BeginRender(this.Surface);
			// With no fill brush the rectangle is skipped and the surface stays transparent.
			if (rp.Brush != null)
			{
				ctx.FillRectangle(rp);
			}
			ctx.EndRender();

			GraphicsTextPropertiesBase tp = new GraphicsTextPropertiesBase();
			tp.FontFamily = this.FontFamily;
			tp.FontSize = this.FontSize;
			tp.FontStyle = base.FontStyle;
			tp.FontWeight = base.FontWeight;
			tp.VerticalAlign = this.VerticalAlign;
			tp.TextAlign = this.TextAlign;
			tp.Width = this.Width;
			tp.Height = this.Height;
			tp.Depth = this.Depth;
			tp.Effect = this.TextEffect;
			tp.LineSpacing = LineSpacing;
			tp.ImportDecorations(this.TextDecorations);
			tp.ImportCountdown(this.Countdown);
			tp.WordWrapping = this.WordWrapping;
			tp.ReadingDirection = this.ReadingDirection;
			// The text mesh is rebuilt on every render from the formatted text held in m_Text.
			Geometry.CustomVertexDescription = m_Composition.Device.CreateTextVertex(tp, m_Text);
		}

		protected override void SetText(string value)
		{
			string newValue = FormatText(value);
			if (global::Microsoft.VisualBasic.CompilerServices.Operators.CompareString(newValue, m_Text, false) != 0)
			{
				m_Text = newValue;
				Invalidate(InvalidatedType.Render);
			}
		}

		protected override void ResetText()
		{
			// Keeps the stored text and only requests a new render.
			Invalidate(InvalidatedType.Render);
		}
	}
}
