/*
 * Draws a filled and stroked triangle on the object's surface. By default it is isosceles, with
 * its apex at the top centre; when m_RightAngle is set, the right angle is at the bottom-left
 * corner. New triangles start with a green fill and no right angle.
 */
using System;

namespace GraphicsEngine
{
	public abstract class TriangleObjectBase : StrokeObjectBase
	{
		public TriangleObjectBase(GraphicsCompositionBase c) : base(c)
		{
			this.m_RightAngle = false;
			this.Fill.Color = ColorF.Green;
		}

		/// <summary>
		/// Finds how far a stroke of width sw pushes in from a triangle's edges. halfAngle is half
		/// the apex angle, and 1.5707963267948966 is π/2. For width 200 and height 100, halfAngle
		/// is 45°, so sw 10 gives insets of about 7.07 each and a rectangle of (7.07, 7.07, 14.14,
		/// 12.07).
		/// </summary>
		private GraphicsRectangleF CalculatePadding(GraphicsRectangleF r, float sw)
		{
			sw /= 2f;
			float halfAngle = (float)Math.Atan2(r.Width / 2f, r.Height);
			float verticalInset = (float)(sw / Math.Sin(halfAngle));
			double a = 1.5707963267948966 - halfAngle;
			float horizontalInset = (float)(sw / Math.Sin(a));
			return new GraphicsRectangleF(horizontalInset, verticalInset, horizontalInset * 2f, verticalInset + sw);
		}

		protected override void OnRender(GraphicsContext ctx)
		{
			GraphicsDrawShapeProperties graphicsDrawShapeProperties = new GraphicsDrawShapeProperties();
			graphicsDrawShapeProperties.FillBrush = this.Fill;
			graphicsDrawShapeProperties.StrokeBrush = this.StrokeBrush;
			graphicsDrawShapeProperties.StrokeWidth = this.StrokeThickness;
			graphicsDrawShapeProperties.StrokeStyle = this.StrokeStyle;
			GraphicsRectangleF graphicsRectangleF = new GraphicsRectangleF(0f, 0f, this.RenderWidth, this.RenderHeight);
			// Nothing is drawn when either render dimension is zero or negative.
			if (graphicsRectangleF.Width > 0f & graphicsRectangleF.Height > 0f)
			{
				using (GraphicsShape graphicsShape = new GraphicsShape(this.m_Composition))
				{
					GraphicsShapeProperties graphicsShapeProperties = new GraphicsShapeProperties();
					if (this.m_RightAngle)
					{
						graphicsShapeProperties.Points = new GraphicsVector2[]
						{
							new GraphicsVector2(graphicsRectangleF.Left, graphicsRectangleF.Top),
							new GraphicsVector2(graphicsRectangleF.Left, graphicsRectangleF.Bottom),
							new GraphicsVector2(graphicsRectangleF.Right, graphicsRectangleF.Bottom)
						};
					}
					else
					{
						graphicsShapeProperties.Points = new GraphicsVector2[]
						{
							new GraphicsVector2(graphicsRectangleF.Left, graphicsRectangleF.Bottom),
							new GraphicsVector2(graphicsRectangleF.Right, graphicsRectangleF.Bottom),
							new GraphicsVector2(graphicsRectangleF.X + graphicsRectangleF.Width / 2f, graphicsRectangleF.Top)
						};
					}
					graphicsShape.FromProperties(graphicsShapeProperties);
					graphicsDrawShapeProperties.Shape = graphicsShape;
					// The surface is cleared to transparent first, so earlier drawing does not
					// show around the triangle.
					ctx.Clear(this.Surface, ColorF.Transparent);
					ctx.BeginRender(this.Surface);
					ctx.DrawFillShape(graphicsDrawShapeProperties);
					ctx.EndRender();
				}
			}
		}

		protected bool m_RightAngle;
	}
}
