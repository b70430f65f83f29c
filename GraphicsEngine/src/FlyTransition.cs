/*
 * Animates Location from a point just outside the composition to the object's stored location,
 * reversing for outgoing transitions. The two switches set the vertical and horizontal start
 * separately. Diagonal directions therefore move on both axes, and Center moves on neither.
 */
using System;
using Microsoft.VisualBasic;

namespace GraphicsEngine
{
    [GraphicsAnimationBuilderXMLAttribute("Fly", GraphicsAnimationBuilderType.Fixed)]
    public class FlyTransition : DirectionBuilder
    {
        public FlyTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation a = CreateAnimation();

            var p = o.GetProperty("Location");

            a.Property = p.Name;

            object loc = p.StaticValue;
            GraphicsVector v;
            if (loc == null)
            {
                v = new GraphicsVector();
            }
            else
            {
                v = (GraphicsVector)loc;
            }

            // offScreen starts as the stored location, so any axis the direction does not touch
            // keeps its final value.
            GraphicsVector offScreen = v;
            GraphicsSize size = o.OwnerComposition.Size;

            GraphicsRectangleF bounds = o.DisplayBounds;

            var displayOffset = o.DisplayOffset;

            switch (Direction)
            {
                case GraphicsDirection.Top:
                case GraphicsDirection.TopLeft:
                case GraphicsDirection.TopRight:
                    {
                        // Subtracting DisplayOffset converts the target into location space: with
                        // bounds height 80 and DisplayOffset.Y 0, Top starts at Y = -80, just
                        // above the visible area.
                        offScreen.Y = -bounds.Height - displayOffset.Y;
                        break;
                    }

                case GraphicsDirection.Bottom:
                case GraphicsDirection.BottomLeft:
                case GraphicsDirection.BottomRight:
                    {
                        // Bottom starts at the composition height minus the offset, for example Y
                        // = 1080 for a 1080-high composition with zero offset, just below the
                        // visible area.
                        offScreen.Y = size.Height-displayOffset.Y;
                        break;
                    }
            }

            switch (Direction)
            {
                case GraphicsDirection.TopLeft:
                case GraphicsDirection.BottomLeft:
                case GraphicsDirection.Left:
                    {
                        // The same rule applies horizontally: Left starts a full bounds width
                        // beyond the left edge, and Right starts at the composition width.
                        offScreen.X = -bounds.Width - displayOffset.X;
                        break;
                    }

                case GraphicsDirection.TopRight:
                case GraphicsDirection.BottomRight:
                case GraphicsDirection.Right:
                    {
                        offScreen.X = size.Width-displayOffset.X;
                        break;
                    }
            }

            a.To = v;
            a.From = offScreen;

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
