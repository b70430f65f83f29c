/*
 * Builds a continuous rotation from Direction. It prepares X, Y and Z rotate animations that each
 * run to stop position 1000. Only the axes the chosen direction needs are added to the timeline.
 * Every added animation changes by the same amount, one full turn scaled by GetSpeed(), with a
 * sign picked per direction.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	[GraphicsAnimationBuilderXML("RotateContinuous", GraphicsAnimationBuilderType.Continuous, true)]
	public class RotateContinuousTransition : DirectionBuilder
	{
		public RotateContinuousTransition(GraphicsCompositionBase c) : base(c)
		{
		}

		protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
		{
			//time animation.
			GraphicsAnimation xAni = this.CreateAnimation();
			xAni.Property = "Transform.Rotate.X";
			xAni.StopPosition = 1000f;

			GraphicsAnimation yAni = this.CreateAnimation();
			yAni.Property = "Transform.Rotate.Y";
			yAni.StopPosition = 1000f;

			GraphicsAnimation zAni = this.CreateAnimation();
			zAni.Property = "Transform.Rotate.Z";
			zAni.StopPosition = 1000f;

			// For example, if GetSpeed() returns 0.5, v is 0.5 × 2π ≈ 3.14 radians per animation.
			float v = this.GetSpeed() * GraphicsHelper.DegreesToRadians(360);

			switch (Direction)
			{
				case GraphicsDirection.Center:
					// Center spins about Z by subtracting v from the new animation's Change
					// through late-bound object arithmetic.
					zAni.Change = Operators.SubtractObject(zAni.Change, v);
					t.Animations.Add(zAni);
					break;
				case GraphicsDirection.TopLeft:
					yAni.Change = -v;
					t.Animations.Add(yAni);

					xAni.Change = -v;
					t.Animations.Add(xAni);
					break;
				case GraphicsDirection.TopRight:
					yAni.Change = -v;
					t.Animations.Add(yAni);

					xAni.Change =v;
					t.Animations.Add(xAni);
					break;
				case GraphicsDirection.BottomLeft:
					yAni.Change = v;
					t.Animations.Add(yAni);

					xAni.Change = -v;
					t.Animations.Add(xAni);
					break;
				case GraphicsDirection.BottomRight:
					yAni.Change = v;
					t.Animations.Add(yAni);

					xAni.Change = v;
					t.Animations.Add(xAni);
					break;
				case GraphicsDirection.Bottom:
					yAni.Change = v;
					t.Animations.Add(yAni);
					break;
				case GraphicsDirection.Top:
					yAni.Change = -v;
					t.Animations.Add(yAni);
					break;
				case GraphicsDirection.Right:
					xAni.Change = v;
					t.Animations.Add(xAni);
					break;
				// Left has no case of its own, so it and any other unlisted value rotate about X
				// by -v.
				default:
					xAni.Change = -v;
					t.Animations.Add(xAni);
					break;
			}
		}
	}
}
