namespace GraphicsEngine
{
    /// <summary>
    /// Creates a timeline that makes an element bounce from a outside position with a
    ///  left-most or top-most border arround the center of the element.
    /// </summary>
    /// <remarks></remarks>
    [GraphicsAnimationBuilderXML("Bounce", GraphicsAnimationBuilderType.Fixed, true)]
    public class BounceTransition : FlyTransition
    {
        /// <summary>
        /// Initializes a new Bounce object.
        /// </summary>
        /// <param name="c">Owner object.</param>
        /// <remarks></remarks>
        public BounceTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        /// <summary>
        /// Adds a vertical bounce on top of the Fly motion that the base class builds first.
        /// </summary>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            // Build Fly
            base.BuildInternal(t, e, o);

            // Create animation
            GraphicsAnimation a;
            a = CreateAnimation();
            {
                var withBlock = a;
                // A missing dimension or location falls back to a zero vector, which makes the
                // bounce height zero.
                GraphicsVector ds = (GraphicsVector)(o.GetProperty("Dimensions").StaticValue ?? new GraphicsVector());
                GraphicsVector loc = (GraphicsVector)(o.GetProperty("Location").StaticValue ?? new GraphicsVector());

                withBlock.Property = "Location.Y";
                // Starts one third of the element's height above its resting Y. Example: Y 300 and
                // height 90 animate from 270 to 300.
                withBlock.From = loc.Y - ds.Y / 3.0f;
                withBlock.To = loc.Y;

                // Reversed events play the animation backward with BounceIn and hold the final
                // value afterwards; forward events hold the start value until the animation
                // begins.
                if (GetReverse(e))
                {
                    withBlock.Interpolation = GraphicsInterpolation.BounceIn;
                    withBlock.PostAction = GraphicsAnimationAction.Hold;
                    withBlock.Reverse();
                }
                else
                {
                    withBlock.Interpolation = GraphicsInterpolation.BounceOut;
                    withBlock.PreAction = GraphicsAnimationAction.Hold;
                }
            }

            // Add animation
            t.Animations.Add(a);
        }
    }
}
