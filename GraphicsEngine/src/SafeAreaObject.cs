/*
 * Draws a safe-area guide. It clears the surface to transparent, then outlines a white rectangle
 * with stroke width 2, inset by 5% of the surface on every side.
 */
using System;

namespace GraphicsEngine
{
	[GraphicsXMLAttribute("SafeArea", true)]
	public class SafeAreaObject : GraphicsObject
	{
		public SafeAreaObject(GraphicsCompositionBase c) : base(c)
		{
		}

		protected override void OnRender(GraphicsContext ctx)
		{
			ctx.Clear(this.Surface, ColorF.Transparent);

			ctx.BeginRender(this.Surface);
			using (GraphicsBrush b = new GraphicsBrush(this.m_Composition))
			{
				b.Type = GraphicsBrushType.Color;
				b.Color = ColorF.White;

				using (GraphicsStrokeStyle ss = new GraphicsStrokeStyle(this.m_Composition))
				{
					GraphicsRectangleProperties p = new GraphicsRectangleProperties();
					p.StrokeStyle = ss;
					p.Brush = b;
					p.StrokeWidth = 2;

					// Offset 5% and size 90% leave equal margins. On a 1920×1080 surface the
					// rectangle starts at 96,54 and measures 1728×972.
					p.Rectangle = new GraphicsRectangleF(System.Convert.ToSingle(this.Surface.Size.Width * 0.05), System.Convert.ToSingle(this.Surface.Size.Height * 0.05), System.Convert.ToSingle(this.Surface.Size.Width * 0.9), System.Convert.ToSingle(this.Surface.Size.Height * 0.9));
					ctx.DrawRectangle(p);
				}
			}
			ctx.EndRender();
		}
	}
}
