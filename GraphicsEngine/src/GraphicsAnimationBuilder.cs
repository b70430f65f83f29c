/*
 * Base for transitions that turn one object's settings into GraphicsAnimation entries on a
 * timeline. Build resolves the referenced object and, only if one is found, hands it to the
 * subclass's BuildInternal. That method typically calls CreateAnimation for timing, sets the
 * target property with From and To, and uses GetReverse to flip the animation for outgoing events.
 * Settings are stored in the named property table and read back through GetProperty.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public abstract class GraphicsAnimationBuilder : GraphicsObjectReference, ICloneable
    {
        public const string DELAY_PROPERTY = "Delay";
        public const string DURATION_PROPERTY = "Duration";
        public const string REVERSE_PROPERTY = "Reverse";
        public const string INTERPOLATION_PROPERTY = "Interpolation";
        public const string SPEED_PROPERTY = "Speed";
        public const string LOOP_PROPERTY = "Loop";

        protected abstract void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o);

        public GraphicsInterpolation Interpolation
        {
            get
            {
                return (GraphicsInterpolation) Conversions.ToInteger(GetProperty( INTERPOLATION_PROPERTY).Value);
            }
            set
            {
                GetProperty( INTERPOLATION_PROPERTY).Value = value;
            }
        }

        public float Speed
        {
            get
            {
                return GetPropertySingle( SPEED_PROPERTY);
            }
            set
            {
                SetPropertySingle( SPEED_PROPERTY, value);
            }
        }

        public float Delay
        {
            get
            {
                return GetPropertySingle( DELAY_PROPERTY);
            }
            set
            {
                SetPropertySingle( DELAY_PROPERTY, value);
            }
        }

        public float Duration
        {
            get
            {
                return GetPropertySingle( DURATION_PROPERTY);
            }
            set
            {
                SetPropertySingle( DURATION_PROPERTY, value);
            }
        }

        public bool Reverse
        {
            get
            {
                return Conversions.ToBoolean(GetProperty( REVERSE_PROPERTY).Value);
            }
            set
            {
                GetProperty( REVERSE_PROPERTY).Value = value;
            }
        }

        public int Loop
        {
            get
            {
                return Conversions.ToInteger(GetProperty( LOOP_PROPERTY).Value);
            }
            set
            {
                GetProperty( LOOP_PROPERTY).Value = value;
            }
        }

        public bool Forever
        {
            get
            {
                return Conversions.ToBoolean(GetProperty( "Forever").Value);
            }
            set
            {
                GetProperty( "Forever").Value = value;
            }
        }

        /// <summary>
        /// Defaults: no delay, duration 1, speed 1, linear interpolation, not reversed, no looping.
        /// </summary>
        public GraphicsAnimationBuilder(GraphicsCompositionBase c) : base(c)
        {
            AddProperty( DELAY_PROPERTY, 0.0f);
            AddProperty( DURATION_PROPERTY, 1.0f);
            AddProperty( REVERSE_PROPERTY, false);
            AddProperty( INTERPOLATION_PROPERTY, GraphicsInterpolation.Linear);
            AddProperty( SPEED_PROPERTY, 1.0f);
            AddProperty( LOOP_PROPERTY, 0);
            AddProperty( "Forever", false);
        }

        protected virtual void InnerCopyTo(GraphicsAnimationBuilder b)
        {
        }

        /// <summary>
        /// Copies the seven shared settings, then lets a subclass copy its own through InnerCopyTo;
        /// the object reference is not copied.
        /// </summary>
        public void CopyTo(GraphicsAnimationBuilder b)
        {
            b.Delay = Delay;
            b.Duration = Duration;
            b.Reverse = Reverse;
            b.Interpolation = Interpolation;
            b.Speed = Speed;
            b.Loop = Loop;
            b.Forever = Forever;

            InnerCopyTo(b);
        }

        public void Build(GraphicsTimeline t, GraphicsEventType e)
        {
            // RefreshObject runs before CurrentObject is read; when no object is resolved, nothing
            // is added to the timeline.
            RefreshObject();

            GraphicsObject o = CurrentObject;
            if (!(o is null))
                BuildInternal(t, e, o);
        }

        protected float GetFPS()
        {
            return m_Composition.GetClock().FPS.ToFPS();
        }

        protected float GetSpeed()
        {
            // Per-frame step: Speed 1 at 60 fps gives 1/60.
            return Speed / GetFPS();
        }

        protected bool GetReverse(GraphicsEventType e)
        {
            // Outgoing transitions and incoming data changes invert the Reverse setting, so with
            // Reverse off an out-transition plays from the final value back to the start value.
            if (e == GraphicsEventType.TransitionOut || e == GraphicsEventType.DataChangeIn)
                return !Reverse;

            return Reverse;
        }

        /// <summary>
        /// Timing comes from the builder: Delay 0.5 and Duration 1 give an animation active from
        /// 0.5 to 1.5. CurrentObject must be set, and Build ensures this before BuildInternal runs.
        /// </summary>
        protected GraphicsAnimation CreateAnimation()
        {
            return new GraphicsAnimation(m_Composition)
            {
                Interpolation = Interpolation,
                StartPosition = Delay,
                StopPosition = Delay + Duration,
                Object = CurrentObject.Name,
                Loop = Loop,
                Forever = Forever
            };
        }

        /// <summary>
        /// Like CreateAnimation, but with explicit timing and interpolation and without Loop or
        /// Forever.
        /// </summary>
        protected GraphicsAnimation GetAnimation(float startPosition, float stopPosition, GraphicsInterpolation interpolation)
        {
            return new GraphicsAnimation(m_Composition)
            {
                Interpolation = interpolation,
                StartPosition = startPosition,
                StopPosition = stopPosition,
                Object = CurrentObject.Name
            };
        }

        public override string ToString()
        {
            // Shows the registered XML tag, such as "Fade", when the class carries one.
            GraphicsXMLAttribute x = GraphicsXMLAttribute.GetAttribute(this);
            if (!(x is null))
            {
                return x.TypeName;
            }

            return base.ToString();
        }

        public object Clone()
        {
            return GraphicsXML.Clone(this, m_Composition);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
