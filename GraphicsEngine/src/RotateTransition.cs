/*
 * Builds a one-shot spin that ends on the object's current static rotation. The first switch adds
 * a Y turn for top-side and bottom-side directions, in opposite senses. The second adds an X turn
 * for left-side and right-side directions, also opposed, or a Z turn for Center. Corners therefore
 * get both a Y and an X animation.
 */
using System;
using System.Linq;

namespace GraphicsEngine
{
	[GraphicsAnimationBuilderXML("Rotate", GraphicsAnimationBuilderType.Fixed, true)]
	public class RotateTransition : DirectionBuilder
	{
		public RotateTransition(GraphicsCompositionBase c) : base(c)
		{
		}

		protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
		{
			object rotationObj = o.Transform.GetProperty("Rotate").StaticValue;
			GraphicsVector rotation = new GraphicsVector();
			// With no static Rotate value, the rotation stays a new default vector.
			if (!(rotationObj == null))
			{
				rotation = (GraphicsVector)rotationObj;
			}

			switch (this.Direction)
			{
				case GraphicsDirection.Top:
				case GraphicsDirection.TopLeft:
				case GraphicsDirection.TopRight:
					t.Animations.Add(this.CreateRotateAnimation(e, o, "Y", rotation.Y, 360));
					break;
				case GraphicsDirection.Bottom:
				case GraphicsDirection.BottomLeft:
				case GraphicsDirection.BottomRight:
					t.Animations.Add(this.CreateRotateAnimation(e, o, "Y", rotation.Y, -360));
					break;
			}

			switch (this.Direction)
			{
				case GraphicsDirection.TopLeft:
				case GraphicsDirection.BottomLeft:
				case GraphicsDirection.Left:
					t.Animations.Add(this.CreateRotateAnimation(e, o, "X", rotation.X, 360));
					break;
				case GraphicsDirection.Center:
					t.Animations.Add(this.CreateRotateAnimation(e, o, "Z", rotation.Z, 360));
					break;
				case GraphicsDirection.TopRight:
				case GraphicsDirection.BottomRight:
				case GraphicsDirection.Right:
					t.Animations.Add(this.CreateRotateAnimation(e, o, "X", rotation.X, -360));
					break;
			}
		}

		private GraphicsAnimation CreateRotateAnimation(GraphicsEventType e, GraphicsObject o, string propName, float value, float degrees)
		{
			GraphicsAnimation ga = CreateAnimation();
			ga.Property = "Transform.Rotate." + propName;
			// Starts one full turn away from the current angle and ends on it. For example, value
			// 0 with degrees 360 gives From 2π and To 0.
			ga.From = value + GraphicsHelper.DegreesToRadians(degrees);
			ga.To = value;
			// When reversed, the animation is flipped and its end is held afterwards; otherwise
			// its start is held before it begins.
			if (this.GetReverse(e))
			{
				ga.PostAction = GraphicsAnimationAction.Hold;
				ga.Reverse();
			}
			else
			{
				ga.PreAction = GraphicsAnimationAction.Hold;
			}
			return ga;
		}
	}
}
