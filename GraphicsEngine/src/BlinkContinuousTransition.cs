namespace GraphicsEngine
{
    /// <summary>
    /// Defines a continues timeline that makes an object blink (alternate between
    ///  visible and invisible).
    /// </summary>
    /// <remarks></remarks>
    [GraphicsAnimationBuilderXML("Blink", GraphicsAnimationBuilderType.Continuous, true)]
    public class BlinkContinuousTransition : GraphicsAnimationBuilder
    {
        /// <summary>
        /// Initializes a new Blink object.
        /// </summary>
        /// <param name="c">Owner object.</param>
        /// <remarks></remarks>
        public BlinkContinuousTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        /// <summary>
        /// Drives Visible through BlinkChangeConverter, using the speed as the change per step, so
        /// a higher speed blinks faster.
        /// </summary>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation a = CreateAnimation();

            a.Property = "Visible";
            // Long enough to do all the blikning
            a.StopPosition = 1000;

            float s = GetSpeed();
            a.Change = s;
            // The converter keeps its accumulated phase, so each build gets a fresh one and
            // timelines never share a phase.
            a.ChangeConverter = new BlinkChangeConverter();

            t.Animations.Add(a);
        }
    }
}
