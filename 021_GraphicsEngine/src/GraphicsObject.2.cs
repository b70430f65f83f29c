using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// "Grid" visual object for background
    /// </summary>
    /// <remarks>Displays checkered pattern that is sometimes used in video editing software</remarks>
    [GraphicsXMLAttribute("Grid", false)]
    public class GridObject : GraphicsObject
    {
        /// <summary>
        /// Constant for the "LightColor" property
        /// </summary>
        public const String LIGHT_COLOR_PROPERTY = "LightColor";

        /// <summary>
        /// Constant for the "DarkColor" property
        /// </summary>
        public const String DARK_COLOR_PROPERTY = "DarkColor";

        /// <summary>
        /// Gets/sets the lighter color in the checkered pattern
        /// </summary>
        public ColorF LightColor
        {
            get
            {
                // A missing value reads as a default ColorF instead of failing the cast.
                object v = this.GetProperty(LIGHT_COLOR_PROPERTY).Value;
                if (v == null)
                {
                    return new ColorF();
                }
                return (ColorF) (v);
            }
            set { this.GetProperty(LIGHT_COLOR_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Gets/sets the darker color in the checkered pattern
        /// </summary>
        public ColorF DarkColor
        {
            get
            {
                object v = this.GetProperty(DARK_COLOR_PROPERTY).Value;
                if (v == null)
                {
                    return new ColorF();
                }
                return (ColorF) (v);
            }
            set { this.GetProperty(DARK_COLOR_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of this class
        /// </summary>
        /// <param name="c">The composition that will own this object</param>
        public GridObject(GraphicsCompositionBase c) : base(c)
        {
            this.AddProperty(LIGHT_COLOR_PROPERTY, typeof(ColorF));
            this.AddProperty(DARK_COLOR_PROPERTY, typeof(ColorF));
            // The properties must be registered before these setters run, since the setters look
            // them up by name.
            this.LightColor = ColorF.LightestGray;
            this.DarkColor = ColorF.DarkGray;
        }

        /// <summary>
        /// Occurs when a property changes on this object
        /// </summary>
        /// <param name="e">(EventArgs) The event parameters</param>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsProperty p = e.Property;
            // The non-short-circuit | is harmless here because both operands are plain
            // comparisons.
            if (string.CompareOrdinal(p.Name, LIGHT_COLOR_PROPERTY) == 0 | string.CompareOrdinal(p.Name, DARK_COLOR_PROPERTY) == 0)
            {
                this.Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx"></param>
        protected override void OnRender(GraphicsContext ctx)
        {
            // The surface is cleared first so that partial cells at the right and bottom edges
            // never show stale pixels.
            ctx.Clear(Surface, ColorF.Transparent);
            ctx.BeginRender(Surface);
            GraphicsSize s = Surface.Size;
            bool bCheck = false;
            bool bCheckRow = false;

            int x = 0;
            int y = 0;
            // The cells are fixed at 24 pixels and do not scale with the object size. A 50x30
            // surface gets 3x2 cells, the last ones overhanging the edges.
            int z = 24;

            var rp = new GraphicsRectangleProperties();

            using (GraphicsBrush lightBrush = new GraphicsBrush(m_Composition), darkBrush = new GraphicsBrush(m_Composition))
            {
                lightBrush.Type = GraphicsBrushType.Color;
                lightBrush.Color = LightColor;
                darkBrush.Type = GraphicsBrushType.Color;
                darkBrush.Color = DarkColor;

                while (y < s.Height)
                {
                    // Each row starts with the opposite colour of the row above, which gives the
                    // checkerboard. The first row starts dark.
                    bCheckRow = !bCheckRow;
                    bCheck = bCheckRow;

                    while (x < s.Width)
                    {
                        rp.Rectangle = new GraphicsRectangleF(x, y, z, z);
                        if (bCheck)
                        {
                            rp.Brush = darkBrush;
                        }
                        else
                        {
                            rp.Brush = lightBrush;
                        }

                        ctx.FillRectangle(rp);

                        // A checked addition throws on overflow instead of wrapping to a negative
                        // value, which would make the loop run forever.
                        x = checked(x + z);
                        bCheck = !bCheck;
                    }

                    y = checked(y + z);
                    // x is reset here rather than at the top of the loop, so the first row relies
                    // on the initial value of 0.
                    x = 0;
                }
            }

            ctx.EndRender();

            base.OnRender(ctx);
        }
    }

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

    /// <summary>
    /// Bitmap visual object
    /// </summary>
    [GraphicsXMLAttribute("Image", true)]
    public class ImageObject : GraphicsObject
    {
        /// <summary>
        /// Constant for the "Bitmap" property
        /// </summary>
        private const String BITMAP_PROPERTY = "Bitmap";

        /// <summary>
        /// Constant for the SizeMode property
        /// </summary>
        public const String BITMAP_SIZE_MODE_PROPERTY = "SizeMode";

        /// <summary>
        /// This is the key the bitmap data is stored under in the object's data store.
        /// </summary>
        private const String DATA_NAME = "Source";

        /// <summary>
        /// The object that stores the data for the bitmap
        /// </summary>
        private GraphicsDataBitmap m_BitmapData;

        /// <summary>
        /// Gets/sets bitmap resource
        /// </summary>
        public GraphicsBitmap Bitmap
        {
            get { return (GraphicsBitmap) this.GetProperty(BITMAP_PROPERTY).Value; }
            set { this.GetProperty(BITMAP_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Gets/sets the size to render the image
        /// </summary>
        public GraphicsBitmapSizeMode SizeMode
        {
            // The value is converted through Int32 because it may be stored as an enum or as a
            // boxed integer after loading.
            get { return (GraphicsBitmapSizeMode) (Convert.ToInt32(this.GetProperty(BITMAP_SIZE_MODE_PROPERTY).Value)); }
            set { this.GetProperty(BITMAP_SIZE_MODE_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the ImageObject class
        /// </summary>
        /// <param name="c">The composition that will own this object</param>
        public ImageObject(GraphicsCompositionBase c) : base(c)
        {
            this.AddProperty(BITMAP_PROPERTY, typeof(GraphicsBitmapSource));
            // The default is Centered, which keeps the image's aspect ratio.
            this.AddProperty(BITMAP_SIZE_MODE_PROPERTY, GraphicsBitmapSizeMode.Centered);

            // Create a place to store data
            this.CreateData(GraphicsDataFlags.None);
            // Set up an object to store the data
            this.m_BitmapData = new GraphicsDataBitmap(m_Data, this.GetProperty(BITMAP_PROPERTY), DATA_NAME, this);
            // Provide a default initial value
            this.Bitmap = new GraphicsBitmapSource(c);
        }

        /// <summary>
        /// Occurs when property of this object changes
        /// </summary>
        /// <param name="e">(EventArgs) The event parameters</param>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsProperty p = e.Property;
            if (string.CompareOrdinal(p.Name, BITMAP_PROPERTY) == 0)
            {
                this.Invalidate(InvalidatedType.Render);
                // The constructor's Bitmap assignment fires this handler before m_BitmapData
                // exists; the null check covers that case.
                if (this.m_BitmapData != null)
                {
                    m_BitmapData.Update();
                }
            }
            else if (string.CompareOrdinal(p.Name, BITMAP_SIZE_MODE_PROPERTY) == 0)
            {
                this.Invalidate(InvalidatedType.Render);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Occurs when we are to process data for this object
        /// </summary>
        /// <param name="i">The items to process</param>
        protected override void OnProcessData(IGraphicsDataItem[] i)
        {
            this.m_BitmapData.ProcessPending(i);
            base.OnProcessData(i);
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx"></param>
        protected override void OnRender(GraphicsContext ctx)
        {
            ctx.Clear(Surface, ColorF.Transparent);

            ctx.BeginRender(Surface);

            // If we have a bitmap to render
            var bp = new GraphicsBitmapProperties();
            // A Bitmap that is not a GraphicsBitmapResource throws on this cast rather than
            // yielding null.
            bp.Bitmap = (GraphicsBitmapResource)Bitmap.GetResource();  // Might be null
            if (bp.Bitmap != null)
            {
                GraphicsVector d = this.Dimensions;

                GraphicsBitmapSizeMode mode = this.SizeMode;
                switch (mode)
                {
                    case GraphicsBitmapSizeMode.Normal:
                        // Destination coordinates are fractions of the object size. Normal mode
                        // draws at the bitmap's pixel size, so a 200-pixel-wide bitmap in a
                        // 400-unit object gets a width of 0.5.
                        bp.Source = new GraphicsRectangleF(0, 0, 1, 1);
                        float w = (bp.Bitmap.Size.Width / (float)d.X);
                        float h = (bp.Bitmap.Size.Height / (float)d.Y);
                        bp.Destination = new GraphicsRectangleF(0, 0, w, h);
                        break;

                    case GraphicsBitmapSizeMode.Centered:
                        bp.Source = new GraphicsRectangleF(0, 0, 1, 1);
                        // This is letterboxing. With an object aspect of 2.0 and an image aspect
                        // of 1.0, f = 1 - 0.5 = 0.5, so the image fills the middle half
                        // horizontally, starting at 0.25.
                        float fOuterRatio = d.X / (float)d.Y;
                        float fInnerRatio = (bp.Bitmap.Size.Width / (float)bp.Bitmap.Size.Height);
                        if (fOuterRatio >= fInnerRatio)
                        {
                            float f = 1 - (1 / fOuterRatio * fInnerRatio);
                            bp.Destination = new GraphicsRectangleF(f / 2, 0, 1 - f, 1);
                        }
                        else
                        {
                            // With an object aspect of 1.0 and an image aspect of 2.0, f = 0.5,
                            // and the image spans the full width from 0.25 to 0.75 vertically. A
                            // zero dimension gives an infinite or NaN ratio.
                            float f = 1 - (fOuterRatio / fInnerRatio);
                            bp.Destination = new GraphicsRectangleF(0, f / 2, 1, 1 - f);
                        }

                        break;

                    default:
                        bp.Source = new GraphicsRectangleF(0, 0, 1, 1);
                        bp.Destination = new GraphicsRectangleF(0, 0, 1, 1);
                        break;
                }

                bp.Opacity = 1;
                ctx.DrawBitmap(bp);
            }

            ctx.EndRender();
        }

        internal override IGraphicsData GetData()
        {
            return this.m_Data;
        }
    }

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

    /// <summary>
    /// Contains parameters of the "Invalidated" event
    /// </summary>
    public class InvalidatedEventArgs : EventArgs
    {
        /// <summary>
        /// The type of change, or invalidation, that occurred
        /// </summary>
        private InvalidatedType m_Type;

        /// <summary>
        /// Gets the type of change that occurred
        /// </summary>
        /// <returns>One of the values of the InvalidatedType enum.</returns>
        public InvalidatedType Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Initializes a new instance of the InvalidatedEventArgs class
        /// </summary>
        /// <param name="t">Type of change that occurred</param>
        public InvalidatedEventArgs(InvalidatedType t)
        {
            m_Type = t;
        }
    }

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

    /// <summary>
    /// Layer visual object
    /// </summary>
    [GraphicsXMLAttribute("Layer", false)]
    public class LayerObject : GraphicsObject
    {
        public const String COMPOSITION_PROPERTY = "Composition";
        private GraphicsCompositionLayer m_CompositionRender;
        private bool m_SurfaceInvalidated;

        /// <summary>
        /// Gets the composition object used to render this layer
        /// </summary>
        public GraphicsCompositionLayer Composition
        {
            get { return m_CompositionRender; }
        }

        /// <summary>
        /// Initializes a new instance of the LayerObject class
        /// </summary>
        /// <param name="c">The composition that will own this object</param>
        public LayerObject(GraphicsCompositionBase c) : base(c)
        {
            m_SurfaceInvalidated = false;
            this.AddProperty(COMPOSITION_PROPERTY, typeof(GraphicsCompositionLayer));
            m_CompositionRender = new GraphicsCompositionLayer(c);
            m_CompositionRender.SetOwner(this);
            // The layer's inner composition is sized in whole pixels by rounding. A width of 99.5
            // rounds to 100 under banker's rounding, and so does 100.5.
            m_CompositionRender.Resize(new GraphicsSize((int)Math.Round(this.Width), (int)Math.Round(this.Height)), c.Aspect);
            GetProperty(COMPOSITION_PROPERTY).Value = m_CompositionRender;
        }

        protected override bool GetDefaultLockedValue()
        {
            // Layers start locked, which blocks the editor's resize and bounds changes below until
            // they are unlocked.
            return true;
        }

        /// <summary>
        /// Create our drawing surface
        /// </summary>
        protected override void CreateSurface()
        {
            // The surface is rebuilt when it is missing, when the composition has been replaced,
            // or when the layer has been resized.
            if (this.m_Surface == null || m_SurfaceInvalidated || m_Surface.Size != this.m_CompositionRender.Size)
            {
                this.m_SurfaceInvalidated = false;
                this.m_CompositionRender.UpdateRenderTarget(ref this.m_Surface);
            }
        }

        /// <summary>
        /// Get the editing rectangle associated with this object
        /// </summary>
        /// <returns></returns>
        public override GraphicsCubeF GetEditBounds()
        {
            return base.GetEditBounds();
        }

        /// <summary>
        /// Set the editing bounds of this object
        /// </summary>
        /// <param name="c">The bounds</param>
        public override void SetEditBounds(GraphicsCubeF c)
        {
            if (Locked)
                return;
            Location = c.Location;
            Dimensions = c.Dimensions;
        }

        /// <summary>
        /// Indicate that this item is being resized
        /// </summary>
        /// <param name="c">The new bounds of the object</param>
        /// <remarks>If we aren't locked then move all the current child objects</remarks>
        public override void EditResize(GraphicsCubeF c)
        {
            if (Locked)
                return;

            GraphicsCubeF oldCube = this.GetEditBounds();

            GraphicsCubeF delta = new GraphicsCubeF(
                new GraphicsVector(c.X - oldCube.X, c.Y - oldCube.Y, c.Z - oldCube.Z),
                new GraphicsVector(c.Width - oldCube.Width, c.Height - oldCube.Height, c.Depth - oldCube.Depth)
            );
            GraphicsObject[] l = this.m_CompositionRender.Objects;
            // Adjust the location of the child objects
            if (delta.Location != GraphicsVector.Zero)
            {
                foreach (GraphicsObject item in l)
                {
                    // Children are unlocked only briefly so they can move, and then get their own
                    // lock state back.
                    var locked = item.Locked;
                    item.Locked = false;
                    GraphicsVector p = item.Location;
                    // Moving the layer by +d shifts each child by -d, so the children stay in
                    // place on screen.
                    p.X -= delta.X;
                    p.Y -= delta.Y;
                    item.SetEditLocation(p);
                    item.Locked = locked;
                }
            }

            base.EditResize(c);
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx"></param>
        protected override void OnRender(GraphicsContext ctx)
        {
            if ((m_CompositionRender != null))
            {
                // Only the inner composition renders. Its output reaches the surface through the
                // render target bound in CreateSurface.
                m_CompositionRender.Render();
            }
        }

        /// <summary>
        /// Draw according to current animation state
        /// </summary>
        /// <param name="ctx">The draw context</param>
        protected override void OnCompose(GraphicsContext ctx)
        {
            base.OnCompose(ctx);
        }

        /// <summary>
        /// Occurs when a property changes on this object
        /// </summary>
        /// <param name="e">(EventArgs) The event parameters</param>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            GraphicsProperty p = e.Property;
            if (string.CompareOrdinal(p.Name, DIMENSIONS_PROPERTY) == 0)
            {
                this.m_CompositionRender.Resize(new GraphicsSize((int)Math.Round(this.Width), (int)Math.Round(this.Height)), this.OwnerComposition.Aspect);
            }
            else if (string.CompareOrdinal(p.Name, COMPOSITION_PROPERTY) == 0)
            {
                this.m_CompositionRender = (GraphicsCompositionLayer)GetProperty(COMPOSITION_PROPERTY).Value;
                this.m_SurfaceInvalidated = true;
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Release managed resources
        /// </summary>
        protected override void DisposeInternal()
        {
            // The base is disposed first, while the layer composition is still alive.
            base.DisposeInternal();
            if ((m_CompositionRender != null))
            {
                m_CompositionRender.Dispose();
                m_CompositionRender = null;
            }
        }

        /// <summary>
        /// Adjust the size of a layer so it is smaller and encompasses only its child objects
        /// </summary>
        public void CropLayer()
        {
            var c = (GraphicsComposition)m_Composition.GetRootComposition();
            // Waits up to 500 ms for a render to finish, so the child extents are current. If the
            // wait times out, it goes on anyway.
            if (c != null)
                c.Editor.WaitForRender(500);
            GraphicsRectangleF r = GetExtent(this.m_CompositionRender.Objects, true);
            // If the child object extent goes to the far left corner
            if (r.X < 0)
            {
                // The extent is clamped to start at 0, trimming the part that lies left of or
                // above the layer.
                r.Width += r.X;
                r.X = 0;
            }

            // If the child object extent goes to the top left corner
            if (r.Y < 0)
            {
                r.Height += r.Y;
                r.Y = 0;
            }

            X += r.X;
            Y += r.Y;
            Width = r.Width;
            Height = r.Height;
            // Shift the child objects in
            foreach (GraphicsObject i in m_CompositionRender.Objects)
            {
                // The children are shifted back by the new origin so they keep their on-screen
                // position.
                i.X -= r.X;
                i.Y -= r.Y;
            }
        }
    }

    /// <summary>
    /// Line visual object
    /// </summary>
    [GraphicsXMLAttribute("Line", true)]
    public class LineObject : StrokeObjectBase
    {
        /// <summary>
        /// Constant for the "StartPoint" property
        /// </summary>
        public const String START_POINT_PROPERTY = "StartPoint";

        /// <summary>
        /// Constant for the "EndPoint" property
        /// </summary>
        public const String END_POINT_PROPERTY = "EndPoint";

        /// <summary>
        /// Gets/sets the starting point of the line
        /// </summary>
        public GraphicsVector2 StartPoint
        {
            get
            {
                object _StartPoint = this.GetProperty(START_POINT_PROPERTY).Value;
                if (_StartPoint == null)
                {
                    return new GraphicsVector2();
                }
                return (GraphicsVector2) _StartPoint;
            }
            set { this.GetProperty(START_POINT_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Gets/sets the ending point of the line
        /// </summary>
        public GraphicsVector2 EndPoint
        {
            get
            {
                object _EndPoint = this.GetProperty(END_POINT_PROPERTY).Value;
                if (_EndPoint == null)
                {
                    return new GraphicsVector2();
                }
                return (GraphicsVector2) _EndPoint;
            }
            set { this.GetProperty(END_POINT_PROPERTY).Value = value; }
        }

        /// <summary>
        /// Initializes a new instance of the LineObject class
        /// </summary>
        /// <param name="c">The composition owner</param>
        public LineObject(GraphicsCompositionBase c) : base(c)
        {
            this.AddProperty(START_POINT_PROPERTY, new GraphicsVector2(0, 0));
            // The points are fractions of the object's dimensions. The default line runs along the
            // top edge from left to right.
            this.AddProperty(END_POINT_PROPERTY, new GraphicsVector2(1, 0));
            this.StrokeBrush.Color = ColorF.Red;
            this.StrokeThickness = 2;
        }

        /// <summary>
        /// Occurs when we are asked to render
        /// </summary>
        /// <param name="ctx">The graphic surface to use to draw the object</param>
        protected override void OnRender(GraphicsContext ctx)
        {
            ctx.Clear(Surface, ColorF.Transparent);

            ctx.BeginRender(Surface);

            var lp = new GraphicsLineProperties();
            lp.Brush = this.StrokeBrush;
            lp.StrokeWidth = this.StrokeThickness;
            lp.StrokeStyle = this.StrokeStyle;

            GraphicsVector d = Dimensions;

            // Inset the drawing to prevent a clipped drawing
            d.X -= lp.StrokeWidth * 2;
            d.Y -= lp.StrokeWidth * 2;

            lp.Point0 = StartPoint;
            lp.Point0.X *= d.X;
            lp.Point0.Y *= d.Y;
            lp.Point0.X += lp.StrokeWidth;
            lp.Point0.Y += lp.StrokeWidth;

            lp.Point1 = EndPoint;
            lp.Point1.X *= d.X;
            lp.Point1.Y *= d.Y;
            lp.Point1.X += lp.StrokeWidth;
            lp.Point1.Y += lp.StrokeWidth;

            // Draw line outline
            if (lp.StrokeWidth > 0)
            {
                lp.Brush = this.StrokeBrush;
                if (lp.Brush != null)
                {
                    ctx.DrawLine(lp);
                }
            }

            ctx.EndRender();
        }
    }
}
