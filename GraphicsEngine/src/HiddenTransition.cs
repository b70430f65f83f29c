using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Transition for "Hidden" visual object
    /// </summary>
    [GraphicsAnimationBuilderXML("Hidden", GraphicsAnimationBuilderType.Fixed, true)]
    public class HiddenTransition : GraphicsAnimationBuilder
    {
        /// <summary>
        /// Create the animation for the specified object
        /// </summary>
        /// <param name="t"></param>
        /// <param name="e"></param>
        /// <param name="o"></param>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            // Visible is held false both before and after the animation, so the object stays
            // hidden for the whole event.
            GraphicsAnimation a = CreateAnimation();
            GraphicsProperty p = o.GetProperty("Visible");
            a.Property = p.Name;
            a.From = false;
            a.To = false;
            a.PreAction = GraphicsAnimationAction.Hold;
            a.PostAction = GraphicsAnimationAction.Hold;
            t.Animations.Add(a);
        }

        /// <summary>
        /// Initializes a new instance of the HiddenTransition class
        /// </summary>
        /// <param name="c"></param>
        public HiddenTransition(GraphicsCompositionBase c) : base(c)
        {
        }
    }
}
