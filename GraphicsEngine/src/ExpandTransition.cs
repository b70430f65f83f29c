/*
 * Builds two animations for the object. One grows its Dimensions from a collapsed size to the
 * stored size. The other moves its Location so the chosen edge or centre appears to stay fixed
 * while the object grows. Both take their timing from CreateAnimation and are reversed together
 * for outgoing transitions.
 */
using System;
using Microsoft.VisualBasic;

namespace GraphicsEngine
{
    [GraphicsAnimationBuilderXMLAttribute("Expand", GraphicsAnimationBuilderType.Fixed)]
    public class ExpandTransition : DirectionBuilder
    {
        public ExpandTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation a = CreateAnimation();

            var p = o.GetProperty("Dimensions");
            // A missing stored value falls back to a default vector instead of failing the cast.
            var dimension = p.StaticValue == null ? new GraphicsVector() : (GraphicsVector)p.StaticValue;
            var clipped = GraphicsVector.Zero;

            a.Property = p.Name;
            // Top and Bottom collapse only the height, and Left and Right only the width; every
            // other direction leaves clipped at Zero, so both axes grow from nothing.
            switch (Direction)
            {
                case GraphicsDirection.Top:
                case GraphicsDirection.Bottom:
                    clipped = dimension;
                    clipped.Y = 0;
                    break;
                case GraphicsDirection.Left:
                case GraphicsDirection.Right:
                    clipped = dimension;
                    clipped.X = 0;
                    break;
            }

            a.From = clipped;
            a.To = dimension;
            // Reversed builds swap From and To and hold the end value afterwards. Forward builds
            // hold the start value before the animation begins, so the object stays collapsed
            // during the delay.
            if (GetReverse(e))
            {
                a.PostAction = GraphicsAnimationAction.Hold;
                a.Reverse();
            }
            else
            {
                a.PreAction = GraphicsAnimationAction.Hold;
            }

            t.Animations.Add(a);

            {
                var p2 = o.GetProperty("Location");
                var location = p2.StaticValue == null ? new GraphicsVector() : (GraphicsVector)p2.StaticValue;
                var clipped2 = location;

                a = CreateAnimation();

                a.Property = p2.Name;
                // Example with Location (10, 20) and Dimensions (100, 50): Center gives From (60,
                // 45), the middle of the final box, and Bottom gives From (10, 70). Directions not
                // listed start at Location, so the top-left corner stays put.
                switch (Direction)
                {
                    case GraphicsDirection.Bottom:
                    case GraphicsDirection.BottomLeft:
                        clipped2.Y = location.Y + dimension.Y;
                        break;
                    case GraphicsDirection.TopRight:
                    case GraphicsDirection.Right:
                        clipped2.X = location.X + dimension.X;
                        break;
                    case GraphicsDirection.BottomRight:
                        clipped2.X = location.X + dimension.X;
                        clipped2.Y = location.Y + dimension.Y;
                        break;
                    case GraphicsDirection.Center:
                        clipped2.X = location.X + dimension.X / 2;
                        clipped2.Y = location.Y + dimension.Y / 2;
                        break;

                    default:
                        break;
                }

                a.From = clipped2;
                a.To = location;
                if (GetReverse(e))
                {
                    a.PostAction = GraphicsAnimationAction.Hold;
                    a.Reverse();
                }
                else
                {
                    a.PreAction = GraphicsAnimationAction.Hold;
                }

                t.Animations.Add(a);
            }
        }
    }
}
