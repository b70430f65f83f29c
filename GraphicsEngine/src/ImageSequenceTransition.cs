using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Transition for "ImageSequence" visual object
    /// </summary>
    [GraphicsAnimationBuilderXML("ImageSequence", GraphicsAnimationBuilderType.Fixed, true)]
    public class ImageSequenceTransition : GraphicsAnimationBuilder
    {
        /// <summary>
        /// Create the animation for the specified object
        /// </summary>
        /// <param name="t"></param>
        /// <param name="e"></param>
        /// <param name="o"></param>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            if (o == null || !(o is ImageObject))
            {
                return;
            }

            var s = (GraphicsBitmapSource)((ImageObject)o).Bitmap;
            if (s != null)
            {
                // Create an animation to progress through the animation
                GraphicsAnimation a = CreateAnimation();
                GraphicsProperty p = s.GetProperty("Position");
                a.Property = "Bitmap." + p.Name;
                a.From = 0;
                a.To = 1;
                a.PreAction = GraphicsAnimationAction.Hold;
                a.PostAction = GraphicsAnimationAction.Hold;
                // When reversed, the sequence plays from the last frame to the first.
                if (GetReverse(e))
                {
                    a.Reverse();
                }

                t.Animations.Add(a);
            }
        }

        /// <summary>
        /// Initializes a new instance of the ImageSequenceTransition class
        /// </summary>
        /// <param name="c"></param>
        public ImageSequenceTransition(GraphicsCompositionBase c) : base(c)
        {
        }
    }
}
