/*
 * Scrolls an object's Location from fully outside one edge of the composition to fully outside the
 * opposite edge. Points come from the composition size and the object's display bounds. Straight
 * directions keep the other axis at the object's current X or Y, and Z is never changed. Both ends
 * are held, and a reversed event flips the path.
 */
using System;
using System.Linq;

namespace GraphicsEngine
{
	[GraphicsAnimationBuilderXML("Scroll", GraphicsAnimationBuilderType.Fixed, true)]
	public class ScrollTransition : DirectionBuilder
	{
		public ScrollTransition(GraphicsCompositionBase c) : base(c)
		{
			// Bottom is the starting direction and is handled by the default case.
			this.Direction = GraphicsDirection.Bottom;
		}

		protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
		{
			GraphicsAnimation xa = this.CreateAnimation();
			xa.Property = "Location";
			GraphicsRectangleF r = o.DisplayBounds;
			switch (Direction)
			{
				case GraphicsDirection.Top:
					// Top starts one object-height above the composition and ends at its bottom
					// edge, so the object moves downward.
					xa.From = new GraphicsVector(o.X, -r.Height, o.Z);
					xa.To = new GraphicsVector(o.X, this.m_Composition.Height, o.Z);
					break;
				case GraphicsDirection.Left:
					xa.From = new GraphicsVector(-r.Width, o.Y, o.Z);
					xa.To = new GraphicsVector(this.m_Composition.Width, o.Y, o.Z);
					break;
				case GraphicsDirection.Right:
					xa.From = new GraphicsVector(this.m_Composition.Width, o.Y, o.Z);
					xa.To = new GraphicsVector(-r.Width, o.Y, o.Z);
					break;
				case GraphicsDirection.TopLeft:
					xa.From = new GraphicsVector(-r.Width, -r.Height, o.Z);
					xa.To = new GraphicsVector(this.m_Composition.Width, this.m_Composition.Height, o.Z);
					break;
				case GraphicsDirection.TopRight:
					xa.From = new GraphicsVector(this.m_Composition.Width, -r.Height, o.Z);
					xa.To = new GraphicsVector(-r.Width, this.m_Composition.Height, o.Z);
					break;
				case GraphicsDirection.BottomLeft:
					xa.From = new GraphicsVector(-r.Width, this.m_Composition.Height, o.Z);
					xa.To = new GraphicsVector(this.m_Composition.Width, -r.Height, o.Z);
					break;
				case GraphicsDirection.BottomRight:
					xa.From = new GraphicsVector(this.m_Composition.Width, this.m_Composition.Height, o.Z);
					xa.To = new GraphicsVector(-r.Width, -r.Height, o.Z);
					break;
				// Bottom
				default:
					xa.From = new GraphicsVector(o.X, this.m_Composition.Height, o.Z);
					xa.To = new GraphicsVector(o.X, -r.Height, o.Z);
					break;
			}

			// Holding both ends keeps the object at the start point before the animation and at
			// the end point after it.
			xa.PreAction = GraphicsAnimationAction.Hold;
			xa.PostAction = GraphicsAnimationAction.Hold;

			if (this.GetReverse(e))
			{
				xa.Reverse();
			}
			t.Animations.Add(xa);
		}
	}
}
