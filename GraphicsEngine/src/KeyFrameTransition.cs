using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Keyframe transition animation builder
    /// </summary>
    [GraphicsAnimationBuilderXMLAttribute("KeyFrame", GraphicsAnimationBuilderType.Fixed)]
    public class KeyFrameTransition : GraphicsAnimationBuilder
    {
        /// <summary>
        /// Get the current timeline state
        /// </summary>
        public GraphicsTimelineState GraphicsTimelineState { get; private set; }

        /// <summary>
        /// Gets/sets the child animation objects.
        /// </summary>
        public GraphicsPropertiesList Children
        {
            get { return GetProperty("Children")?.Value as GraphicsPropertiesList; }
            set
            {
                // A null assignment is ignored, so this list is never replaced with null through
                // the setter.
                if (value != null)
                {
                    GetProperty("Children").Value = value;
                }
            }
        }

        public GraphicsPropertiesList InitProperties
        {
            get { return GetProperty("InitProperties")?.Value as GraphicsPropertiesList; }
            set
            {
                if (value != null)
                {
                    GetProperty("InitProperties").Value = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the KeyframeTransition class
        /// </summary>
        /// <param name="c"></param>
        public KeyFrameTransition(GraphicsCompositionBase c) : base(c)
        {
            AddProperty("Children", new GraphicsPropertiesList());
            AddProperty("InitProperties", new GraphicsPropertiesList());
        }

        /// <summary>
        /// Release managed resources
        /// </summary>
        protected override void DisposeInternal()
        {
            Children?.Clear();
            InitProperties?.Clear();
            base.DisposeInternal();
        }

        /// <summary>
        /// Create a new animation object for this composition
        /// </summary>
        /// <returns>The animation object</returns>
        public GraphicsAnimation CreateAnimation(float startPosition, float stopPosition, GraphicsInterpolation interpolation = GraphicsInterpolation.Linear)
        {
            return new GraphicsAnimation(this.m_Composition)
            {
                Interpolation = interpolation,
                StartPosition = startPosition,
                StopPosition = stopPosition
            };
        }

        /// <summary>
        /// Create a new animation property object for this composition
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The animation property object</returns>
        public GraphicsAnimationProperty CreateAnimationProperty(string propertyName)
        {
            return new GraphicsAnimationProperty()
            {
                Property = propertyName
            };
        }

        /// <summary>
        /// Determines whether a time position is zero
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private bool IsTimeZero(float position)
        {
            // Only the upper bound is tested, so any negative position also counts as zero.
            return position - 0f < 0.000001f;
        }

        /// <summary>
        /// Create the animation for the specified object
        /// </summary>
        /// <param name="t"></param>
        /// <param name="e"></param>
        /// <param name="o"></param>
        protected override void BuildInternal(GraphicsTimeline t, GraphicsEventType e, GraphicsObject o)
        {
            GraphicsPropertiesList d = t.Animations;
            if (d == null)
            {
                return;
            }

            GraphicsPropertiesList a = Children;
            if (a == null)
            {
                return;
            }

            GraphicsAnimation c = null;
            for (int i = 0, loopTo = a.Count - 1; i <= loopTo; i++)
            {
                // Children that stop at time zero are skipped. Each remaining child is cloned and
                // bound to the current object's name.
                if (a[i] is GraphicsAnimation animation && !IsTimeZero(animation.StopPosition))
                {
                    c = animation.Clone(CurrentObject?.Name);
                    d.Add(c);
                }
            }

            // Runs after the cloning above because it returns early when no animations were added.
            SupplyDelayFrames(a, t);
        }

        private void SupplyDelayFrames(GraphicsPropertiesList children, GraphicsTimeline t)
        {
            GraphicsPropertiesList animations = t.Animations;
            if (animations == null || animations.Count < 1)
            {
                return;
            }

            GraphicsPropertiesList initProperties = InitProperties;
            if (initProperties == null || initProperties.Count < 1)
            {
                return;
            }

            // Entries that are not GraphicsAnimationProperty stay null. This array is filled but
            // not read later in this method.
            var initPropertyNames = new string[initProperties.Count];
            for (var i = 0; i < initProperties.Count; i++)
            {
                if (initProperties[i] is GraphicsAnimationProperty ap)
                {
                    initPropertyNames[i] = ap.Property;
                }
            }

            var processed = new HashSet<string>();
            for (var j = 0; j < children.Count; j++)
            {
                // Only the first animation per property is considered, so the gap is filled only
                // before that property's earliest-listed child.
                if (children[j] is GraphicsAnimation item && !processed.Contains(item.Property))
                {
                    processed.Add(item.Property);
                    if (item.StartPosition > 0.000001f)
                    {
                        // Fills the span from 0 to the child's start. For a child starting at 2.0,
                        // a 0 to 2 filler is inserted that holds the child's From value.
                        GraphicsAnimation newItem = CreateAnimation(0.0f, item.StartPosition);
                        newItem.Object = CurrentObject?.Name;
                        newItem.From = item.From;
                        newItem.To = item.From;
                        newItem.Property = item.Property;
                        // Inserting at index 0 puts the fillers before the cloned animations, in
                        // reverse order of discovery.
                        animations.Insert(0, newItem);
                    }
                }
            }
        }
    }
}
