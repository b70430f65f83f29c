/*
 * Registers a transition named None whose build step adds nothing to the timeline.
 */
namespace GraphicsEngine
{
    [GraphicsAnimationBuilderXML("None", GraphicsAnimationBuilderType.All, true)]
    public class NoneTransition : GraphicsAnimationBuilder
    {
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
           
        }

        public NoneTransition(GraphicsCompositionBase c) : base(c) { }
    }
}
