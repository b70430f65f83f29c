/*
 * Drives one property of one object along a timeline. Render takes the timeline position and
 * decides whether it is before, inside or after the StartPosition..StopPosition window. It then
 * normalises the position to 0..1 and calls Animate, which eases it and writes either a From-To
 * interpolation or a relative Change into the target property. Settings live in the named property
 * table, and Interpolation is also cached in a field by OnPropertyChanged. m_Active and
 * m_RenderCompleted track the end frame, Finish raises ActiveChanged, and Begin rearms the
 * animation for another pass.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Animation", true)]
    public class GraphicsAnimation : GraphicsPropertyReference, ICloneable, IChangeSource
    {
        /// <summary>
        /// True while Render is writing values; cleared by Finish.
        /// </summary>
        private bool m_Active;
        /// <summary>
        /// Set when Animate receives position 1. Past the end, it stops Render from reactivating a
        /// finished animation until Begin clears it.
        /// </summary>
        private bool m_RenderCompleted;

        public const string STARTPOSITION_PROPERTY = "StartPosition";

        public const string STOPPOSITION_PROPERTY = "StopPosition";

        public const string LOOP_PROPERTY = "Loop";

        public const string FOREVER_PROPERTY = "Forever";

        public const string FROM_PROPERTY = "From";

        public const string TO_PROPERTY = "To";

        public const string INTERPOLATION_PROPERTY = "Interpolation";

        public const string PREACTION_PROPERTY = "PreAction";

        public const string POSTACTION_PROPERTY = "PostAction";

        public const string CHANGE_PROPERTY = "Change";

        public const string CHANGE_MAXIMUM_PROPERTY = "ChangeMaximum";

        /// <summary>
        /// When StopPosition equals this value, Render skips windowing and passes the raw timeline
        /// position to Animate.
        /// </summary>
        public const float INFINITE_DURATION = 1000f;

        /// <summary>
        /// Cache of the Interpolation property, so Animate avoids a lookup and conversion each
        /// frame; OnPropertyChanged keeps it in step.
        /// </summary>
        private GraphicsInterpolation m_Interpolation;

        /// <summary>
        /// When set, Change is applied through this converter instead of plain addition.
        /// </summary>
        private GraphicsChangeConverter m_ChangeConverter;

        private ActiveChangedEventHandler ActiveChangedEvent;

        public GraphicsChangeConverter ChangeConverter
        {
            get
            {
                return m_ChangeConverter;
            }
            set
            {
                m_ChangeConverter = value;
            }
        }

        public GraphicsAnimationAction PreAction
        {
            get
            {
                // Stored values come back as object and go through the VB runtime's integer
                // conversion before the enum cast.
                return (GraphicsAnimationAction) Conversions.ToInteger(GetProperty( PREACTION_PROPERTY).Value);
            }
            set
            {
                GetProperty( PREACTION_PROPERTY).Value = value;
            }
        }

        public GraphicsAnimationAction PostAction
        {
            get
            {
                return (GraphicsAnimationAction) Conversions.ToInteger(GetProperty( POSTACTION_PROPERTY).Value);
            }
            set
            {
                GetProperty( POSTACTION_PROPERTY).Value = value;
            }
        }

        public string DisplayName
        {
            get
            {
                // Gives "Name.Property", for example "Box.Opacity", once both the object and the
                // property are resolved.
                if ((m_Object is object) && (m_Property is object))
                {
                    return m_Object.Name + "." + m_Property.Name;
                }

                return "Animation";
            }
        }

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
                return Conversions.ToBoolean(GetProperty( FOREVER_PROPERTY).Value);
            }
            set
            {
                GetProperty( FOREVER_PROPERTY).Value = value;
            }
        }

        public float StartPosition
        {
            get
            {
                return Conversions.ToSingle(GetProperty( STARTPOSITION_PROPERTY).Value);
            }
            set
            {
                GetProperty( STARTPOSITION_PROPERTY).Value = value;
            }
        }

        public float StopPosition
        {
            get
            {
                return Conversions.ToSingle(GetProperty( STOPPOSITION_PROPERTY).Value);
            }
            set
            {
                GetProperty( STOPPOSITION_PROPERTY).Value = value;
            }
        }

        public object From
        {
            get
            {
                return GetProperty( FROM_PROPERTY).Value;
            }
            set
            {
                GetProperty( FROM_PROPERTY).Value = value;
            }
        }

        public object Change
        {
            get
            {
                return GetProperty( CHANGE_PROPERTY).Value;
            }
            set
            {
                GetProperty( CHANGE_PROPERTY).Value = value;
            }
        }

        public object To
        {
            get
            {
                return GetProperty( TO_PROPERTY).Value;
            }
            set
            {
                GetProperty( TO_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Always Stop minus Start. Render divides by it only inside the window, where Start &lt;
        /// Stop makes it positive.
        /// </summary>
        public float Duration
        {
            get
            {
                return StopPosition - StartPosition;
            }
        }

        public event ActiveChangedEventHandler ActiveChanged
        {
            add
            {
                // Lock-free subscribe: combine with the delegate last read, swap it in only if no
                // other thread changed it meanwhile, and retry otherwise. Remove uses the same
                // loop.
                ActiveChangedEventHandler activeChangedEvent = ActiveChangedEvent;

                ActiveChangedEventHandler eh;
                do
                {
                    eh = activeChangedEvent;
                    ActiveChangedEventHandler comparand = (ActiveChangedEventHandler)Delegate.Combine(eh, value);
                    activeChangedEvent = System.Threading.Interlocked.CompareExchange(ref ActiveChangedEvent, comparand, eh);
                }
                while ((object)activeChangedEvent != (object)eh);
            }

            remove
            {
                ActiveChangedEventHandler activeChangedEvent = ActiveChangedEvent;

                ActiveChangedEventHandler eh;
                do
                {
                    eh = activeChangedEvent;
                    ActiveChangedEventHandler comparand = (ActiveChangedEventHandler)Delegate.Remove(eh, value);
                    activeChangedEvent = System.Threading.Interlocked.CompareExchange(ref ActiveChangedEvent, comparand, eh);
                }
                while ((object)activeChangedEvent != (object)eh);
            }
        }

        public GraphicsAnimation(GraphicsCompositionBase c) : base(c)
        {
            m_Active = false;
            m_RenderCompleted = false;

            // Starts equal to the Interpolation default registered below.
            m_Interpolation = GraphicsInterpolation.Linear;

            AddProperty( STARTPOSITION_PROPERTY, 0.0f);
            AddProperty( STOPPOSITION_PROPERTY, 0.0f);
            AddProperty( LOOP_PROPERTY, 0);
            AddProperty( FOREVER_PROPERTY, false);
            AddProperty( FROM_PROPERTY, typeof(object));
            AddProperty( TO_PROPERTY, typeof(object));
            AddProperty( INTERPOLATION_PROPERTY, GraphicsInterpolation.Linear);
            AddProperty( PREACTION_PROPERTY, GraphicsAnimationAction.None);
            AddProperty( POSTACTION_PROPERTY, GraphicsAnimationAction.None);
            AddProperty( CHANGE_PROPERTY, typeof(object));
        }

        public void Begin()
        {
            m_RenderCompleted = false;
        }

        /// <summary>
        /// Swaps From and To; the transition builders call it for outgoing transitions so the same
        /// values play backwards.
        /// </summary>
        public void Reverse()
        {
            object prevFrom = From;
            object prevTo = To;

            From = prevTo;
            To = prevFrom;
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (Operators.CompareString(e.Property.Name, INTERPOLATION_PROPERTY, false) == 0)
            {
                m_Interpolation = (GraphicsInterpolation) Conversions.ToInteger(e.Property.Value);
            }

            base.OnPropertyChanged(e);
        }

        protected void Animate(float position)
        {
            // Only the exact value 1 marks the end frame; Render passes 1 explicitly at and after
            // StopPosition.
            if (position == 1.0f)
            {
                m_RenderCompleted = true;
            }

            position = GraphicsAnimationHelper.Interpolate(m_Interpolation, position);

            object r = null;

            GraphicsProperty p = m_Property;
            if (p is null)
                return;

            // A non-null Change makes the animation relative. Each call adds Change to the
            // property's current value, so the eased position is unused and the total depends on
            // how many frames run: value 10 with Change 2 becomes 16 after three calls.
            object cv = Change;
            if (cv is object)
            {
                r = p.Value;
                if (r is object)
                {
                    if (m_ChangeConverter is object)
                    {
                        m_Property.SetValue(m_ChangeConverter.Convert(r, cv), this, false);
                    }
                    else
                    {
                        // Without a converter, the addition uses the VB runtime's late-bound add,
                        // so both values must be of addable types.
                        m_Property.SetValue(Operators.AddObject(r, cv), this, false);
                    }
                }
            }
            else
            {
                // Otherwise, the property type's animator interpolates From to To at the eased
                // position; types without an animator are left unchanged.
                GraphicsAnimatorAttribute a = GraphicsAnimatorAttribute.GetAnimator(p.Type);
                if (a is object)
                {
                    r = a.Animate(position, From, To);
                    if (r is object)
                    {
                        m_Property.SetValue(r, this, false);
                    }
                }
            }
        }

        public virtual void Render(GraphicsTimeline t, float position)
        {
            float p;
            if (StopPosition == INFINITE_DURATION)
            {
                m_Active = true;
                Animate(position);
                return;
            }
            else
            {
                // Looping maps the position into one cycle. With a property duration of 2 and Loop
                // 1, position 3 becomes 1, and positions past 4 return without writing anything.
                int l = Loop;
                if (l > 0)
                {
                    float d = t.GetDurationByProperty(Property);
                    if (position / d > l + 1)
                        return;
                    position %= d;
                }
            }

            p = StopPosition;
            // Inside the window the position is normalised: Start 1, Stop 3 and position 2 give (2
            // - 1) / 2 = 0.5. The clamp keeps the result within 0..1.
            if (position >= StartPosition && position < p)
            {
                m_Active = true;
                position -= StartPosition;
                position /= Duration;

                if (position < 0)
                    position = 0;
                else if (position > 1)
                    position = 1;
                Animate(position);
            }
            else if (position >= p)
            {
                if (!m_RenderCompleted)
                {
                    m_Active = true;
                }

                if (position == p)
                {
                    Animate(1);
                }
                else
                {
                    if (m_Active)
                    {
                        Animate(1);

                        if (PostAction != GraphicsAnimationAction.Hold)
                        {
                            Finish();
                        }
                    }
                }
            }
            else if (position < StartPosition && PreAction == GraphicsAnimationAction.Hold)
            {
                Animate(0);
            }
        }

        public void Finish()
        {
            m_Active = false;

            OnAnimationStopped();
        }

        public object Clone()
        {
            return Clone(Object);
        }

        /// <summary>
        /// Copies the object name, target property, From, To, timing, Loop and Forever.
        /// Interpolation, both actions, Change and the converter keep their defaults in the copy.
        /// </summary>
        internal GraphicsAnimation Clone(string objectName)
        {
            return new GraphicsAnimation(m_Composition)
            {
                Object = objectName, 
                Property = Property,
                From = From,
                To = To,
                StartPosition = StartPosition,
                StopPosition = StopPosition,
                Loop = Loop,
                Forever = Forever
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Raised only from Finish, with empty event args.
        /// </summary>
        protected void OnAnimationStopped()
        {
            ActiveChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        internal bool IsActive()
        {
            return m_Active;
        }

        bool IChangeSource.IsActive()
        {
            return IsActive();
        }

        protected override void DisposeInternal()
        {
            m_Object = null;
            base.DisposeInternal();
        }
    }
}
