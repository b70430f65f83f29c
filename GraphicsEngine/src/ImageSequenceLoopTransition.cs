using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Transition for "ImageSequence" visual object
    /// </summary>
    [GraphicsAnimationBuilderXML("ImageSequenceLoop", GraphicsAnimationBuilderType.Continuous, true)]
    public class ImageSequenceLoopTransition : GraphicsAnimationBuilder
    {
        /// <summary>
        /// The object associated with the active animation
        /// </summary>
        private GraphicsAnimation m_Animation;

        /// <summary>
        /// The bitmap source being animated
        /// </summary>
        private GraphicsBitmapSource _m_Source;

        public virtual GraphicsBitmapSource m_Source
        {
            get { return _m_Source; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // A fresh delegate that wraps the same method and target compares equal, so the -=
                // removes the handler added earlier.
                var SourceChanged = new GraphicsBitmapSource.SourceChangedEventHandler(this.m_Source_SourceChanged);
                if ((_m_Source != null))
                {
                    _m_Source.SourceChanged -= SourceChanged;
                }

                _m_Source = value;
                if ((_m_Source != null))
                {
                    _m_Source.SourceChanged += SourceChanged;
                }
            }
        }

        /// <summary>
        /// Occurs when the bitmap source object changes
        /// </summary>
        /// <param name="sender">The object that raised the event</param>
        /// <param name="e">(EventArgs) The event parameters</param>
        private void m_Source_SourceChanged(object sender, EventArgs e)
        {
            ConfigureAnimation();
        }

        /// <summary>
        /// Set up the animation based on rules
        /// </summary>
        private void ConfigureAnimation()
        {
            // Both the animation and the source are needed, since the source can change before
            // BuildInternal runs or after disposal.
            if (!(m_Animation != null & m_Source != null))
            {
                return;
            }

            float v = Speed;
            // If positive speed
            if (v > 0f)
            {
                float c = m_Source.FrameCount;
                if (c > 0)
                {
                    // Adjust the rate to pass through the sequence at a rate
                    // equal to the natural speed
                    m_Animation.Change = 1 / (float) c * v;
                }
            }
        }

        /// <summary>
        /// Create the animation for the specified object
        /// </summary>
        /// <param name="t"></param>
        /// <param name="e"></param>
        /// <param name="o"></param>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            if (o != null && (o is ImageObject))
            {
                var i = (ImageObject) o;
                // Storing the source subscribes to SourceChanged, so a later change in frame count
                // recomputes the rate.
                m_Source = (GraphicsBitmapSource) i.Bitmap;
                if (m_Source != null)
                {
                    // Create an animation to progress through the animation
                    GraphicsAnimation a = CreateAnimation();
                    GraphicsProperty p = m_Source.GetProperty("Position");
                    a.Property = "Bitmap." + p.Name;
                    a.StartPosition = 0;
                    // The stop position of 1000 is far beyond the playing range, so in practice
                    // the loop runs continuously.
                    a.StopPosition = 1000;
                    m_Animation = a;
                    ConfigureAnimation();
                    t.Animations.Add(a);
                }
            }
        }

        /// <summary>
        /// Release managed resources
        /// </summary>
        protected override void DisposeInternal()
        {
            // Setting the property to null unsubscribes the handler, so the source no longer holds
            // a reference to this builder.
            m_Source = null;
            base.DisposeInternal();
        }

        /// <summary>
        /// Initializes a new instance of the ImageSequenceLoopTransition class
        /// </summary>
        /// <param name="c"></param>
        public ImageSequenceLoopTransition(GraphicsCompositionBase c) : base(c)
        {
            m_Animation = null;
            m_Source = null;
        }
    }
}
