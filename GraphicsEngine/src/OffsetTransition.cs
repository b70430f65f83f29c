/*
 * Builds one animation that shifts a named brush's Offset, with Direction and the speed taken from
 * the DirectionBuilder base. Each derived transition fixes the brush property name through its
 * constructor. Objects that lack that property, or hold a null brush in it, get no animation.
 */
namespace GraphicsEngine
{
    public abstract class OffsetTransition : DirectionBuilder
    {
        private string m_BrushName;

        public OffsetTransition(GraphicsCompositionBase c, string brushName) : base(c)
        {
            m_BrushName = brushName;
        }

        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsProperty p = o.GetProperty(m_BrushName);
            if (p != null && (GraphicsBrush)p.Value != null)
            {
                GraphicsAnimation a = CreateAnimation();
                a.Property = m_BrushName + ".Offset";

                float speed = GetSpeed();
                GraphicsVector2 change = GraphicsVector2.Zero;

                // Maps Direction to a change vector. Example with speed 2: TopLeft gives (2, 2),
                // BottomRight gives (-2, -2) and Right gives (-2, 0), while Left and any unlisted
                // direction fall to the default (2, 0).
                switch (Direction)
                {
                    case GraphicsDirection.TopLeft:
                        change = new GraphicsVector2(speed, speed);
                        break;

                    case GraphicsDirection.TopRight:
                        change = new GraphicsVector2(-speed, speed);
                        break;

                    case GraphicsDirection.BottomLeft:
                        change = new GraphicsVector2(speed, -speed);
                        break;

                    case GraphicsDirection.BottomRight:
                        change = new GraphicsVector2(-speed, -speed);
                        break;

                    case GraphicsDirection.Top:
                        change = new GraphicsVector2(0.0f, speed);
                        break;

                    case GraphicsDirection.Bottom:
                        change = new GraphicsVector2(0.0f, -speed);
                        break;

                    case GraphicsDirection.Right:
                        change = new GraphicsVector2(-speed, 0.0f);
                        break;

                    default:
                        change = new GraphicsVector2(speed, 0.0f);
                        break;
                }

                a.Change = change;
                // The change is spread over positions 0 to 1000.
                a.StartPosition = 0.0f;
                a.StopPosition = 1000.0f;

                t.Animations.Add(a);
            }
        }
    }
}
