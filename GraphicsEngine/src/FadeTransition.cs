/*
 * Animates Opacity from 0 up to the object's stored opacity, reversing for outgoing transitions in
 * the same way as the other builders.
 */
using System;

namespace GraphicsEngine
{
    [GraphicsAnimationBuilderXMLAttribute("Fade", GraphicsAnimationBuilderType.Fixed)]
    public class FadeTransition : GraphicsAnimationBuilder
    {
        public FadeTransition(GraphicsCompositionBase c) : base(c)
        {
        }

        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsAnimation a = CreateAnimation();

            var p = o.GetProperty("Opacity");

            a.Property = p.Name;
            a.From = 0;
            // To takes the stored value as is, so an object saved at 0.8 fades to 0.8, not to 1.
            a.To = p.StaticValue;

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
