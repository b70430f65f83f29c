/*
 * Builds a reveal transition that animates the object's Crop.Range from a fixed start range for
 * the chosen edge, corner or centre to the crop range the object holds as its static value. For
 * Center it also animates Crop.Feather from a zero range to its static value, and CenterAxis
 * selects the start range used. On reverse events both animations are reversed and hold
 * afterwards; otherwise they hold before starting.
 */
using System;

namespace GraphicsEngine
{
    [GraphicsAnimationBuilderXML("Reveal", GraphicsAnimationBuilderType.Fixed, true)]
    public class RevealTransition : DirectionBuilder
    {
        public const string CENTER_AXIS_PROPERTY = "CenterAxis";

        /// <summary>
        /// Stored as an enum value and read back through Convert.ToInt32; the constructor sets it
        /// to Both.
        /// </summary>
        public GraphicsAxis CenterAxis
        {
            get => (GraphicsAxis)(Convert.ToInt32(GetProperty(CENTER_AXIS_PROPERTY).Value));
            set => GetProperty(CENTER_AXIS_PROPERTY).Value = value;
        }

        public RevealTransition(GraphicsCompositionBase c) : base(c)
        {
            AddProperty(CENTER_AXIS_PROPERTY, GraphicsAxis.Both);
        }

        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation a = CreateAnimation();
            a.Property = "Crop.Range";

            // A null static crop range falls back to a default-constructed range.
            object cr = o.Crop.GetProperty("Range").StaticValue;

            GraphicsRange r = (cr == null) ? new GraphicsRange() : ((GraphicsRange)cr);
            a.To = r;

            // Example start ranges: Right starts from (1, 0, 1, 1), Top from (0, 0, 1, 0), and
            // Left or any unlisted direction from (0, 0, 0, 1).
            switch (Direction)
            {
                case GraphicsDirection.Center:
                    switch (CenterAxis)
                    {
                        case GraphicsAxis.X:
                            a.From = new GraphicsRange(0.5f, 0.0f, 0.5f, 1.0f);
                            break;
                        case GraphicsAxis.Y:
                            a.From = new GraphicsRange(0.0f, 0.5f, 1.0f, 0.5f);
                            break;
                        default:
                            a.From = new GraphicsRange(0.5f, 0.5f, 0.5f, 0.5f);
                            break;
                    }

                    GraphicsProperty fp = o.Crop.GetProperty("Feather");
                    GraphicsAnimation f = CreateAnimation();
                    f.Property = "Crop.Feather";
                    f.To = fp.StaticValue;
                    f.From = new GraphicsRange(0, 0, 0, 0);
                    // Feather follows the same reverse and hold rules as the range animation, so
                    // the two run in step.
                    if (GetReverse(e))
                    {
                        f.PostAction = GraphicsAnimationAction.Hold;
                        f.Reverse();
                    }
                    else
                    {
                        f.PreAction = GraphicsAnimationAction.Hold;
                    }
                    t.Animations.Add(f);
                    break;

                case GraphicsDirection.TopRight:
                    a.From = new GraphicsRange(1.0f, 0.0f, 1.0f, 0.0f);
                    break;

                case GraphicsDirection.BottomRight:
                    a.From = new GraphicsRange(1.0f, 1.0f, 1.0f, 1.0f);
                    break;

                case GraphicsDirection.BottomLeft:
                    a.From = new GraphicsRange(0.0f, 1.0f, 0.0f, 1.0f);
                    break;

                case GraphicsDirection.TopLeft:
                    a.From = new GraphicsRange(0.0f, 0.0f, 0.0f, 0.0f);
                    break;

                case GraphicsDirection.Bottom:
                    a.From = new GraphicsRange(0.0f, 1.0f, 1.0f, 1.0f);
                    break;

                case GraphicsDirection.Top:
                    a.From = new GraphicsRange(0.0f, 0.0f, 1.0f, 0.0f);
                    break;

                case GraphicsDirection.Right:
                    a.From = new GraphicsRange(1.0f, 0.0f, 1.0f, 1.0f);
                    break;

                default:
                    a.From = new GraphicsRange(0.0f, 0.0f, 0.0f, 1.0f);
                    break;
            }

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
