/*
 * Defines the abstract base for drawable objects in a composition. Their state (name, visibility,
 * opacity, location, dimensions, transform, geometry, effects, mask, crop, lock and data flags) is
 * kept as named properties in the inherited property set. Every property change goes through
 * OnPropertyChanged, which maps it to an invalidation level and notifies the owning composition.
 * Drawing takes two passes that must run in order: Render runs only while a Render-level
 * invalidation is pending; it resizes the object's surface, lets a subclass draw into it, and runs
 * the nested effects graph to produce an optional compose surface with location and size offsets.
 * Compose then draws that compose surface, or the plain surface, as a model with mask, crop,
 * transform and opacity, while editing, docking, z-order, XML cloning and pending data processing
 * route through the composition.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace GraphicsEngine
{
    /// <summary>
    /// Base graphics object class
    /// </summary>
    public abstract class GraphicsObject : GraphicsCompositionProperties, ICloneable, IGraphicsTask, IGraphicsObject, IGraphicsInterface
    {
        #region PROPERTIES

        /// <summary>
        /// Unique name of the object
        /// </summary>
        public const string NAME_PROPERTY = "Name";

        /// <summary>
        /// Opacity property ID
        /// </summary>
        public const string OPACITY_PROPERTY = "Opacity";

        /// <summary>
        /// Dimensions property ID
        /// </summary>
        public const string DIMENSIONS_PROPERTY = "Dimensions";

        /// <summary>
        /// Location property ID
        /// </summary>
        public const string LOCATION_PROPERTY = "Location";

        /// <summary>
        /// Visible property ID
        /// </summary>
        public const string VISIBLE_PROPERTY = "Visible";

        /// <summary>
        /// Locked property ID
        /// </summary>
        public const string LOCKED_PROPERTY = "Locked";

        /// <summary>
        /// Maximum object name length
        /// </summary>
        public const int MAXIMUM_NAME_LENGTH = 15;

        /// <summary>
        /// Z perspective property
        /// </summary>
        public const string PERSPECTIVE_PROPERTY = "Perspective";

        /// <summary>
        /// Transform property ID
        /// </summary>
        public const string TRANSFORM_PROPERTY = "Transform";

        /// <summary>
        /// Geometry property ID
        /// </summary>
        public const string GEOMETRY_PROPERTY = "Geometry";

        /// <summary>
        /// Compositing mode property ID
        /// </summary>
        public const string COMPOSITING_MODE_PROPERTY = "CompositingMode";

        /// <summary>
        /// Effects property ID
        /// </summary>
        public const string EFFECTS_PROPERTY = "Effects";

        /// <summary>
        /// Crop property ID
        /// </summary>
        public const string CROP_PROPERTY = "Crop";

        /// <summary>
        /// Mask property ID
        /// </summary>
        public const string MASK_PROPERTY = "Mask";

        /// <summary>
        /// Data flags property ID; a change to it makes OnPropertyChanged refresh the flags of the
        /// attached data interface, if CreateData has already made one.
        /// </summary>
        public const string DATA_FLAGS_PROPERTY = "DataFlags";
        #endregion

        /// <summary>
        /// Invalidated type for surface rendering
        /// </summary>
        private InvalidatedType m_Invalidated;

        /// <summary>
        /// Replacement surface pointer
        /// </summary>
        private GraphicsSurface m_ReplaceSurface;

        /// <summary>
        /// Shadow surface pointer
        /// </summary>
        private GraphicsSurface m_ShadowSurface;

        /// <summary>
        /// Composition surface pointer
        /// </summary>
        private GraphicsSurface m_ComposeSurface;

        /// <summary>
        /// Composition location offset vector
        /// </summary>
        private GraphicsVector m_ComposeLocationOffset;

        /// <summary>
        /// Composition dimensions offset vector
        /// </summary>
        private GraphicsVector m_ComposeDimensionsOffset;


        /// <summary>
        /// Visible flag
        /// </summary>
        private bool m_Visible;


        /// <summary>
        /// Editing flag
        /// </summary>
        private bool m_Editing;


        /// <summary>
        /// Masking flag
        /// </summary>
        private bool m_Masking;


        /// <summary>
        /// Rendered effects graph
        /// </summary>
        private EffectsGraph m_EffectsGraph;
        /// <summary>
        /// Last name accepted by the Name branch of OnPropertyChanged, kept so the Name getter has
        /// a value to return while the property set is empty or the Name property cannot be found.
        /// </summary>
        private string m_Name = "";
        /// <summary>
        /// Graphics surface pointer
        /// </summary>
        protected GraphicsSurface m_Surface;

        /// <summary>
        /// Data interface
        /// </summary>
        protected GraphicsDataImpl m_Data;

        /// <summary>
        /// Invaliding flag
        /// </summary>
        protected bool m_IsInvaliding;

        /// <summary>
        /// Compose layer struct
        /// </summary>
        private struct ComposeLayer
        {
            /// <summary>
            /// Compose surface
            /// </summary>
            public GraphicsSurface Surface;

            /// <summary>
            /// Compose location offset
            /// </summary>
            public GraphicsVector LocationOffset;
            
            /// <summary>
            /// Compose dimensions offset
            /// </summary>
            public GraphicsVector DimensionsOffset;
        }
       
        /// <summary>
        /// Effects graph helper
        /// </summary>
        private class EffectsGraph
        {
            /// <summary>
            /// Effect source surface
            /// </summary>
            public GraphicsSurface Surface;

            /// <summary>
            /// Effect primary surface
            /// </summary>
            public GraphicsEffectSurface PrimarySurface;


            /// <summary>
            /// Effect destination surface
            /// </summary>
            public GraphicsEffectSurface DestinationSurface;


            /// <summary>
            /// Root effect source resource
            /// </summary>
            public GraphicsEffectResource RootEffect;


            /// <summary>
            /// Composition effect 1
            /// </summary>
            public GraphicsEffectResource CompositeEffect1;


            /// <summary>
            /// Composition effect 2
            /// </summary>
            public GraphicsEffectResource CompositeEffect2;

            /// <summary>
            /// Effects graph rectangle, surface relative
            /// </summary>
            public GraphicsRectangleF Bounds;

            /// <summary>
            /// Effects graph invalidated
            /// </summary>
            public bool Invalidated;

            /// <summary>
            /// Effects rendered
            /// </summary>
            public GraphicsPropertiesList Effects;


            /// <summary>
            /// Effects graph constructor
            /// </summary>
            public EffectsGraph()
            {
                // A new graph starts invalidated so the first Build call always wires the
                // resources instead of returning with nothing built.
                this.Invalidated = true;
            }


            /// <summary>
            /// Invalidate effects
            /// </summary>
            public void Invalidate()
            {
                // Setting the flag makes the next Build clear the old nodes and rewire every chain
                // from the current effects list.
                if (!Invalidated)
                {
                    Invalidated = true;
                }
            }

            /// <summary>
            /// Clear the effect resource nodes
            /// </summary>
            public void Clear()
            {
                // Drops the reference to the object's surface without disposing it, since the
                // graphics object disposes that surface itself in DisposeInternal.
                this.Surface = null;

                // Bounds are reset to an empty rectangle so no stale offsets survive until the
                // next Build measures the destination surface.
                this.Bounds = new GraphicsRectangleF();
                    
                // Each node is disposed and nulled separately because any of them may be absent;
                // the composite nodes exist only when a Shadow or Finish chain was built.
                if (PrimarySurface != null)
                {
                    PrimarySurface.Dispose();
                    PrimarySurface = null;
                }

                if (DestinationSurface != null)
                {
                    DestinationSurface.Dispose();
                    DestinationSurface = null;
                }

                if (CompositeEffect1 != null)
                {
                    CompositeEffect1.Dispose();
                    CompositeEffect1 = null;
                }

                if (CompositeEffect2 != null)
                {
                    CompositeEffect2.Dispose();
                    CompositeEffect2 = null;
                }


            }

            /// <summary>
            /// Build the effects graph mode
            /// </summary>
            /// <param name="l">Effects list</param>
            /// <param name="input">Input surface</param>
            /// <param name="mode">Effects mode</param>
            /// <returns>Output surface</returns>
            private GraphicsEffectSurface BuildEffectsGraph(GraphicsPropertiesList l, GraphicsEffectSurface input, GraphicsEffectMode mode)
            {
                GraphicsEffectSurface output = null;
                // The chain follows list order: each matching resource takes the previous output
                // as input 0, and its own output becomes the input of the next match.
                for (int i = 0; i <= l.Count - 1; i++)
                {
                    GraphicsEffect e = (GraphicsEffect)l[i];

                    // Effects whose type is None take no part in any pass.
                    if (e.Type == GraphicsEffectType.None)
                    {
                        continue;
                    }

                    // Only effects of the requested mode belong to this pass; Build calls this
                    // once each for Replace, Shadow and Finish.
                    if (e.Mode != mode)
                    {
                        continue;
                    }


                    GraphicsEffectResource r = (GraphicsEffectResource)e.GetResource();

                    // An effect without a resource is skipped and leaves the chain unbroken; the
                    // first resource found is fed the given input surface.
                    if (r != null)
                    {
                        if (output == null)
                        {
                            output = input;
                        }

                        r.SetInput(0, output);
                        output = r.GetOutput();
                    }

                    
                }

                // Null means no effect of this mode had a resource, and Build uses that to fall
                // back to the previous stage's surface.
                return output;

            }

            /// <summary>
            /// Renders the resource of every effect in the list, whatever its mode or type, so all
            /// chained nodes have fresh output before the destination is drawn.
            /// </summary>
            private void RenderEffectsResources(GraphicsPropertiesList l)
            {
                for (int i = 0; i <= l.Count - 1; i++)
                {
                    GraphicsEffect e = (GraphicsEffect)l[i];

                    GraphicsEffectResource r = (GraphicsEffectResource)e.GetResource();

                    if (r != null)
                    {
                        r.Render();
                    }


                }
            }

            /// <summary>
            /// Render the effects graph
            /// </summary>
            /// <param name="o">Graphics object</param>
            /// <param name="ctx">Graphics context</param>
            /// <param name="input">Input surface</param>
            /// <param name="output">Output surface</param>
            private void RenderEffectsGraph(GraphicsObject o, GraphicsContext ctx, GraphicsEffectSurface input, ref GraphicsSurface output)
            {
                // The output surface is sized from the destination's rectangle, which can be
                // larger than the object's surface when effects reach past its edges.
                GraphicsRectangleF bounds = input.GetRectangle();

                // Math.Round rounds halves to even, so a width of 116.5 gives 116 and 117.5 gives
                // 118; the output surface is reallocated only when that size is positive and
                // differs from the current one.
                o.CreateSurfaceInternal(ref output, (int)Math.Round(bounds.Width), (int)Math.Round( bounds.Height));

                // Clearing to transparent first means pixels the effect output does not cover stay
                // empty instead of keeping the previous frame.
                ctx.Clear(output, ColorF.Transparent);

                ctx.BeginRender(output);

                // The whole effect chain is drawn through its final node in one DrawEffect call
                // between BeginRender and EndRender.
                GraphicsDrawEffectProperties dp = new GraphicsDrawEffectProperties();
                dp.Surface = input;
                ctx.DrawEffect(dp);
                ctx.EndRender();



            }

            /// <summary>
            /// Build effects graph
            /// </summary>
            /// <param name="dev">Graphics device</param>
            /// <param name="ctx">Graphics context</param>
            /// <param name="l">Effects list</param>
            /// <param name="s">Source surface</param>
            public void Build(GraphicsDevice dev, GraphicsContext ctx, GraphicsPropertiesList l, GraphicsSurface s)
            {


                // The graph is rebuilt only after an invalidation (effects changed, surface
                // reallocated or effects cleared); otherwise the nodes from the last build are
                // reused and only re-rendered.
                if (Invalidated)
                {
                    Invalidated = false;

                    // Old composite nodes and effect surfaces are released before new ones are
                    // created, so a rebuild does not keep the previous graph alive.
                    this.Clear();
                    



                    this.Surface = s;
                    this.Effects = l;


                    // The primary effect surface is created from the object's rendered surface and
                    // is the root input of every chain.
                    this.PrimarySurface = dev.CreateEffectsSurface(this.Surface);

                    
                    // perform effects pass for REPLACE mode
                    GraphicsEffectSurface es;
                    // Replace pass. If no Replace effect applies, es falls back to the primary
                    // surface while es_r stays null, so later stages can tell the two cases apart.
                    GraphicsEffectSurface es_r = es = BuildEffectsGraph(l, this.PrimarySurface, GraphicsEffectMode.Replace);
                    if (es == null)
                    {
                        es = this.PrimarySurface;
                    }


                    // perform effects pass for SHADOW mode
                    GraphicsEffectSurface es_s = BuildEffectsGraph(l, es, GraphicsEffectMode.Shadow);

                        

                    // The composed result starts as the Replace output; it is replaced below when
                    // a Shadow chain exists.
                    GraphicsEffectSurface es_c = es_r;


                    // When a Shadow chain exists, its output becomes input 0 and the Replace-stage
                    // surface input 1 of a composite effect, whose output is the base for the
                    // Finish pass.
                    if (es_s != null)
                    {
                        GraphicsEffectProperties p = new GraphicsEffectProperties();
                        p.Type = GraphicsEffectType.Composite;
                        p.Mode = GraphicsEffectMode.Replace;


                        this.CompositeEffect1 = dev.CreateEffect(p);

                        this.CompositeEffect1.SetInput(0, es_s);
                        this.CompositeEffect1.SetInput(1, es);

                        es_c = CompositeEffect1.GetOutput();
                    }


                    // With neither Replace nor Shadow effects, the Finish pass starts from the
                    // unmodified primary surface.
                    if (es_c == null)
                    {
                        es_c = this.PrimarySurface;
                    }

                    // perform effects pass for FINISH mode
                    GraphicsEffectSurface es_f = BuildEffectsGraph(l, es_c, GraphicsEffectMode.Finish);


                    // Without Finish effects, the destination is the composed result itself.
                    GraphicsEffectSurface es_d = es_c;



                    // A Finish chain is joined with its own input through a second composite node,
                    // with the same input order as the Shadow composite.
                    if (es_f != null)
                    {
                        GraphicsEffectProperties p = new GraphicsEffectProperties();
                        p.Type = GraphicsEffectType.Composite;
                        p.Mode = GraphicsEffectMode.Replace;

                        this.CompositeEffect2 = dev.CreateEffect(p);

                        this.CompositeEffect2.SetInput(0, es_f);
                        this.CompositeEffect2.SetInput(1, es_c);

                        es_d = CompositeEffect2.GetOutput();

                    }


                    // The destination's rectangle, relative to the object's surface, becomes
                    // Bounds; Render turns it into the object's compose offsets.
                    this.DestinationSurface = es_d;
                    this.Bounds = this.DestinationSurface.GetRectangle();


                }
            }

            /// <summary>
            /// Render effects graph
            /// </summary>
            /// <param name="o"></param>
            /// <param name="ctx"></param>
            public void Render(GraphicsObject o, GraphicsContext ctx)
            {
                // Nothing is drawn until Build has produced a destination, so the object's compose
                // surface and offsets keep whatever OnRenderEffects reset them to.
                if (this.DestinationSurface != null)
                {
                    this.RenderEffectsResources(this.Effects);
                    // Writes straight into the owner's compose surface field, so GetComposeSurface
                    // returns the effect result for composing and streaming.
                    this.RenderEffectsGraph(o, ctx, this.DestinationSurface, ref o.m_ComposeSurface);
                    // Example: a destination rectangle of (-8, -8, 116, 116) on a 100 by 100
                    // object gives a location offset of (-8, -8) and a dimensions offset of (16,
                    // 16); DisplayBounds and OnCompose add these to the object's layout.
                    o.m_ComposeLocationOffset = new GraphicsVector(this.Bounds.X, this.Bounds.Y, 0);
                    o.m_ComposeDimensionsOffset = new GraphicsVector(this.Bounds.Width - o.RenderWidth , this.Bounds.Height - o.RenderHeight, 0);
                }
                
            }

        }

        /// <summary>
        /// Pending invalidation level: Render means the next Render pass redraws the surface, while
        /// Composition makes Render skip drawing.
        /// </summary>
        public InvalidatedType Invalidated
        {
            get { return this.m_Invalidated; }
        }

        /// <summary>
        /// Device identifier copied from the owner composition's device at construction.
        /// </summary>
        public string DeviceId { get; private set; }

        /// <summary>
        /// Owner composition
        /// </summary>
        public GraphicsCompositionBase OwnerComposition
        {
            get { return m_Composition; }
        }

        /// <summary>
        /// Visible state of the object
        /// </summary>
        [Category("Appearance")]
        public bool Visible
        {
            get
            {
                // Each typed accessor returns a fixed default while no property is registered, so
                // reads made before the constructor adds the defaults do not fail.
                if (PropertyCount < 1)
                {
                    return false;
                }
                // Convert is used instead of a cast, so a stored value of another convertible
                // type, such as the string "True", still reads correctly.
                return Convert.ToBoolean(GetProperty(GraphicsObject.VISIBLE_PROPERTY).Value);
            }
            set
            {
                // The setter has no count guard, so the Visible property must be registered;
                // OnPropertyChanged copies the new value into m_Visible.
                GetProperty(GraphicsObject.VISIBLE_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Opacity of the object
        /// </summary>
        [Category("Appearance")]
        public float Opacity
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return 0f;
                }
                return GetPropertySingle(GraphicsObject.OPACITY_PROPERTY);
            }
            set
            {
                SetPropertySingle(GraphicsObject.OPACITY_PROPERTY, value);
            }
        }

        /// <summary>
        /// Z perspective mode
        /// </summary>
        [Category("Appearance")]
        public GraphicsPerspective Perspective
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return GraphicsPerspective.Offset;
                }
                // Read back through Convert.ToInt32, so a boxed enum and a plain integer both
                // work.
                return (GraphicsPerspective)Convert.ToInt32(GetProperty(GraphicsObject.PERSPECTIVE_PROPERTY).Value);
            }
            set
            {
                GetProperty(GraphicsObject.PERSPECTIVE_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Effects list
        /// </summary>
        [Category("Appearance")]
        public GraphicsPropertiesList Effects
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return null;
                }
                // Returns the live list instance, the same one OnRenderEffects locks on SyncRoot
                // while building the graph.
                return (GraphicsPropertiesList)GetProperty(GraphicsObject.EFFECTS_PROPERTY).Value;
            }
            set
            {
                GetProperty(GraphicsObject.EFFECTS_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Data flags
        /// </summary>
        public GraphicsDataFlags DataFlags
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return GraphicsDataFlags.None;
                }
                return (GraphicsDataFlags)Convert.ToInt32(GetProperty(GraphicsObject.DATA_FLAGS_PROPERTY).Value);
            }
            set
            {
                GetProperty(GraphicsObject.DATA_FLAGS_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Mask of the object
        /// </summary>
        public GraphicsMask Mask
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return null;
                }
                return (GraphicsMask)GetProperty(GraphicsObject.MASK_PROPERTY).Value;
            }
            set
            {
                GetProperty(GraphicsObject.MASK_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Crop of the object
        /// </summary>
        public GraphicsCrop Crop
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return null;
                }
                return (GraphicsCrop)GetProperty(GraphicsObject.CROP_PROPERTY).Value;
            }
            set
            {
                GetProperty(GraphicsObject.CROP_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Compositing mode
        /// </summary>
        [Category("Rendering")]
        public GraphicsCompositingMode CompositingMode
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return GraphicsCompositingMode.Blend;
                }
                return (GraphicsCompositingMode)Convert.ToInt32(GetProperty(GraphicsObject.COMPOSITING_MODE_PROPERTY).Value);
            }
            set
            {
                GetProperty(GraphicsObject.COMPOSITING_MODE_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Geometry of the object
        /// </summary>
        [Category("Rendering")]
        public GraphicsGeometry Geometry
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return null;
                }
                return (GraphicsGeometry)GetProperty(GraphicsObject.GEOMETRY_PROPERTY).Value;
            }
            set
            {
                GetProperty(GraphicsObject.GEOMETRY_PROPERTY).Value = value;
            }
        }

        /// <summary>
        /// Check whether the object is being edited
        /// </summary>
        public bool Editing
        {
            get { return m_Editing; }
        }

        /// <summary>
        /// Dimensions of the object
        /// </summary>
        [Browsable(false)]
        public GraphicsVector Dimensions
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return GraphicsVector.Zero;
                }
                // Read as a vector and written back whole, so a Dimensions change is a single
                // property change, which OnPropertyChanged maps to a Render invalidation.
                return GetPropertVector(GraphicsObject.DIMENSIONS_PROPERTY);
            }
            set
            {
                SetPropertyVector(GraphicsObject.DIMENSIONS_PROPERTY, value);
            }
        }

        /// <summary>
        /// Location of the object
        /// </summary>
        [Browsable(false)]
        public GraphicsVector Location
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return GraphicsVector.Zero;
                }
                return GetPropertVector(GraphicsObject.LOCATION_PROPERTY);
            }
            set
            {
                SetPropertyVector(GraphicsObject.LOCATION_PROPERTY, value);
            }
        }

        /// <summary>
        /// Unique name of the object
        /// </summary>
        [Category(" ")]
        public string Name
        {
            get
            {
                // The Name property is looked up before the count is checked; if it is missing or
                // has an empty name, the getter falls back to the cached m_Name.
                GraphicsProperty p = GetProperty(GraphicsObject.NAME_PROPERTY);
                if (PropertyCount < 1 || string.IsNullOrEmpty(p?.Name))
                {
                    return m_Name;
                }
                return (string)p.Value;
            }
            set
            {
                // The assignment is silently ignored while the Name property is not registered.
                GraphicsProperty p = GetProperty(GraphicsObject.NAME_PROPERTY);
                if (string.IsNullOrEmpty(p?.Name))
                {
                    return;
                }

                // The owner must be a GraphicsCompositionRenderBase here, since the cast is
                // unchecked and its uniqueness check is used whenever the name changes.
                GraphicsCompositionRenderBase r = (GraphicsCompositionRenderBase)m_Composition;

                // Null and empty compare equal, so assigning the current name, or null over an
                // empty name, skips both the uniqueness check and the write.
                if (!string.Equals((string)p.Value ?? "", value ?? ""))
                {
                    // Unlike the automatic renaming in OnPropertyChanged, this path throws when
                    // another object already uses the name.
                    if (!r.CheckUniqueName(value, this))
                    {
                        throw new GraphicsException("Object already exists with name \"" + value + "\"");
                    }
                    p.Value = value;
                }
            }
        }

        /// <summary>
        /// Each layout component setter reads the full Dimensions or Location vector, replaces one
        /// axis and writes the vector back, so the other axes are kept and one change is raised per
        /// assignment.
        /// </summary>
        [Category("Layout")]
        public float Width
        {
            get { return Dimensions.X; }
            set
            {
                // The vector is read without the PropertyCount guard that Dimensions has, so the
                // property must already be registered.
                GraphicsVector v = GetPropertVector(GraphicsObject.DIMENSIONS_PROPERTY);
                v.X = value;
                SetPropertyVector(GraphicsObject.DIMENSIONS_PROPERTY, v);
            }
        }

        [Category("Layout")]
        public float Height
        {
            get { return Dimensions.Y; }
            set
            {
                GraphicsVector v = GetPropertVector(GraphicsObject.DIMENSIONS_PROPERTY);
                v.Y = value;
                SetPropertyVector(GraphicsObject.DIMENSIONS_PROPERTY, v);
            }
        }

        [Category("Layout")]
        public float Depth
        {
            get { return Dimensions.Z; }
            set
            {
                GraphicsVector v = GetPropertVector(GraphicsObject.DIMENSIONS_PROPERTY);
                v.Z = value;
                SetPropertyVector(GraphicsObject.DIMENSIONS_PROPERTY, v);
            }
        }

        /// <summary>
        /// Location components follow the same read, change one axis, write back pattern as the
        /// size components.
        /// </summary>
        [Category("Layout")]
        public float X
        {
            get { return Location.X; }
            set
            {
                GraphicsVector v = GetPropertVector(GraphicsObject.LOCATION_PROPERTY);
                v.X = value;
                SetPropertyVector(GraphicsObject.LOCATION_PROPERTY, v);
            }
        }

        [Category("Layout")]
        public float Y
        {
            get { return Location.Y; }
            set
            {
                GraphicsVector v = GetPropertVector(GraphicsObject.LOCATION_PROPERTY);
                v.Y = value;
                SetPropertyVector(GraphicsObject.LOCATION_PROPERTY, v);
            }
        }

        [Category("Layout")]
        public float Z
        {
            get { return Location.Z; }
            set
            {
                GraphicsVector v = GetPropertVector(GraphicsObject.LOCATION_PROPERTY);
                v.Z = value;
                SetPropertyVector(GraphicsObject.LOCATION_PROPERTY, v);
            }
        }

        /// <summary>
        /// Bounds of the object
        /// </summary>
        public GraphicsRectangleF Bounds
        {
            get
            {
                // Bounds use only X and Y of location and dimensions; Z and Depth are ignored.
                GraphicsVector l = Location;
                GraphicsVector d = Dimensions;
                return new GraphicsRectangleF(l.X, l.Y, d.X, d.Y);
            }
        }

        /// <summary>
        /// Bounds including the effects offsets
        /// </summary>
        public GraphicsRectangleF DisplayBounds
        {
            get
            {
                // Example: bounds (10, 20, 100, 100) with a location offset of (-8, -8) and a
                // dimensions offset of (16, 16) give display bounds (2, 12, 116, 116).
                GraphicsRectangleF r = Bounds;
                r.X += m_ComposeLocationOffset.X;
                r.Y += m_ComposeLocationOffset.Y;
                r.Width += m_ComposeDimensionsOffset.X;
                r.Height += m_ComposeDimensionsOffset.Y;
                return r;
            }
        }

        /// <summary>
        /// Offsets between bounds and display bounds
        /// </summary>
        public GraphicsRectangleF DisplayOffset
        {
            get
            {
                GraphicsRectangleF b = Bounds;
                GraphicsRectangleF d = DisplayBounds;
                // Returns the differences between the plain bounds and the display bounds, as
                // computed by GraphicsRectangleF.Offsets.
                return GraphicsRectangleF.Offsets(b, d);
            }
        }

        /// <summary>
        /// Render surface width
        /// </summary>
        protected virtual int RenderWidth
        {
            // The checked cast throws OverflowException for a width outside the int range, and
            // Math.Round rounds halves to even, so 100.5 gives 100 and 101.5 gives 102.
            get { return checked((int)Math.Round(Width)); }
        }

        /// <summary>
        /// Render surface height
        /// </summary>
        protected virtual int RenderHeight
        {
            get { return checked((int)Math.Round(Height)); }
        }

        /// <summary>
        /// Graphics surface of the object
        /// </summary>
        [Browsable(false)]
        public GraphicsSurface Surface
        {
            get { return m_Surface; }
        }

        /// <summary>
        /// Transform of the object
        /// </summary>
        [Category("Rendering")]
        public GraphicsTransform Transform
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return null;
                }
                // Transform has no setter; callers change the returned instance, which OnCompose
                // also updates with a center offset.
                return (GraphicsTransform)GetProperty(GraphicsObject.TRANSFORM_PROPERTY).Value;
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the public Visible property, so both paths go
        /// through the property set.
        /// </summary>
        bool IGraphicsObject.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c">Owner composition</param>
        public GraphicsObject(GraphicsCompositionBase c) : base(c)
        {
            // c.Device is read immediately, so the composition must already have a device.
            this.DeviceId = c.Device.DeviceId;

            // Starting at Render makes the first Render pass create the surface and draw.
            this.m_Invalidated = InvalidatedType.Render;
            this.m_Visible = true;
            this.m_Editing = false;
            this.m_Masking = false;
            // Each object owns one effects graph for its lifetime; DisposeInternal clears it.
            this.m_EffectsGraph = new EffectsGraph();

             
            // Name is registered first and given a default made from
            // DictNameAlias.EnglishToChinese of the type name followed by 1.
            this.AddProperty("Name", typeof(string));
            GetProperty(GraphicsObject.NAME_PROPERTY).Value = DictNameAlias.EnglishToChinese(this.m_TypeName)+ "1";

            // The remaining defaults are: visible, fully opaque, 100 by 100 at the origin, offset
            // perspective, blend compositing, an empty effects list and no data flags.
            this.AddProperty(GraphicsObject.VISIBLE_PROPERTY, true);
            this.AddProperty(GraphicsObject.OPACITY_PROPERTY, (float)1);
            this.AddProperty(GraphicsObject.DIMENSIONS_PROPERTY, new GraphicsVector(100, 100,0));
            this.AddProperty(GraphicsObject.LOCATION_PROPERTY, new GraphicsVector(0, 0, 0));
            this.AddProperty(GraphicsObject.PERSPECTIVE_PROPERTY, GraphicsPerspective.Offset);
            this.AddProperty(GraphicsObject.TRANSFORM_PROPERTY, new GraphicsTransform(c));
            this.AddProperty(GraphicsObject.GEOMETRY_PROPERTY, new GraphicsGeometry(c));
            this.AddProperty(GraphicsObject.EFFECTS_PROPERTY, new GraphicsPropertiesList());
            this.AddProperty(GraphicsObject.COMPOSITING_MODE_PROPERTY, GraphicsCompositingMode.Blend);
            // GetDefaultLockedValue is virtual and runs while this constructor executes, before
            // any derived constructor body, so overrides must not depend on fields that such a
            // body sets.
            this.AddProperty(GraphicsObject.LOCKED_PROPERTY, this.GetDefaultLockedValue());
            this.AddProperty(GraphicsObject.MASK_PROPERTY, new GraphicsMask(c));
            this.AddProperty(GraphicsObject.CROP_PROPERTY, new GraphicsCrop());
            this.AddProperty(GraphicsObject.DATA_FLAGS_PROPERTY, GraphicsDataFlags.None);

        }

        /// <summary>
        /// Dispose graphics object implementation
        /// </summary>
        protected override void DisposeInternal()
        {
            // Releases each surface this object holds, then the effects graph nodes, and only then
            // the base resources.
            if (this.m_Surface != null)
            {
                this.m_Surface.Dispose();
                this.m_Surface = null;
            }


            if (this.m_ReplaceSurface != null)
            {
                this.m_ReplaceSurface.Dispose();
                this.m_ReplaceSurface = null;
            }


            if (this.m_ShadowSurface != null)
            {
                this.m_ShadowSurface.Dispose();
                this.m_ShadowSurface = null;
            }

            if (this.m_ComposeSurface != null)
            {
                this.m_ComposeSurface.Dispose();
                this.m_ComposeSurface = null;
            }

            // Clear disposes the graph's own effect surfaces and composite nodes before the
            // reference is dropped.
            if (this.m_EffectsGraph != null)
            {
                this.m_EffectsGraph.Clear();
                this.m_EffectsGraph = null;
            }


            base.DisposeInternal();

        }

        /// <summary>
        /// Begin rendering the object as a mask
        /// </summary>
        public void BeginMasking()
        {
            // Read by OnCompose, which draws the object in mask write mode while this flag is set.
            m_Masking = true;
        }

        /// <summary>
        /// End rendering the object as a mask
        /// </summary>
        public void EndMasking()
        {
            m_Masking = false;
        }


        /// <summary>
        /// Optionally begin the object editing process in edit mode
        /// </summary>
        public virtual void BeginEdit(GraphicsVector2 v)
        {
            // Base edit handling only records the editing state; the point is not used here.
            m_Editing = true;
        }

        /// <summary>
        /// Optionally end the object editing process in edit mode
        /// </summary>
        public virtual void EndEdit()
        {
            m_Editing = false;
        }

        /// <summary>
        /// Check if the object supports input
        /// </summary>
        /// <returns>True if the object can be edited</returns>
        public virtual bool InputSupport()
        {
            // Objects report no input support unless a subclass overrides this.
            return false;
        }

        /// <summary>
        /// Mouse down event handler, in edit mode
        /// </summary>
        /// <param name="p">Location</param>
        public virtual void MouseDown(GraphicsVector2 p)
        {
        }

        /// <summary>
        /// Mouse move event handler, in edit mode
        /// </summary>
        /// <param name="p">Location</param>
        public virtual void MouseMove(GraphicsVector2 p)
        {
        }

        /// <summary>
        /// Mouse up event handler, in edit mode
        /// </summary>
        public virtual void MouseUp()
        {
        }

        /// <summary>
        /// Global key command
        /// </summary>
        /// <param name="key"></param>
        public virtual void KeyPress(char key)
        {
        }

        /// <summary>
        /// Global command key
        /// </summary>
        /// <param name="key"></param>
        public virtual void CommandPress(GraphicsCommandKey key)
        {
        }


        /// <summary>
        /// Hit test with screen point
        /// </summary>
        /// <param name="p">Screen location</param>
        /// <returns>True if hit, false otherwise</returns>
        public virtual bool HitTest(GraphicsVector2 p)
        {
            // Hidden objects never hit; otherwise the point is tested against the edit bounds,
            // which use the stored location and size without effect offsets or transform.
            if (this.Visible)
            {
                if (GetEditBounds().Contains(p))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Convert a screen point to object space
        /// </summary>
        /// <param name="v">Screen point</param>
        /// <returns>True if converted</returns>
        public virtual bool ConvertPoint(ref GraphicsVector2 v)
        {
     
            // Example: with edit bounds at (40, 30), screen point (50, 45) becomes (10, 15) in
            // object space; the base version always reports success.
            GraphicsCubeF r = GetEditBounds();

            v.X -= r.X;
            v.Y -= r.Y;
            
            return true;
        }


        /// <summary>
        /// Get editing bounds
        /// </summary>
        /// <returns>Object bounds</returns>
        public virtual GraphicsCubeF GetEditBounds()
        {
            // Uses StaticValue rather than Value, and a null value falls back to a zero vector so
            // the cube can still be built.
            object l = GetProperty(GraphicsObject.LOCATION_PROPERTY).StaticValue;
            object d = GetProperty(GraphicsObject.DIMENSIONS_PROPERTY).StaticValue;

            return new GraphicsCubeF(l == null ? new GraphicsVector() : (GraphicsVector)l, d == null ? new GraphicsVector() : (GraphicsVector)d);
        }

        /// <summary>
        /// Set edit bounds
        /// </summary>
        /// <param name="c">Bounding cube</param>
        public virtual void SetEditBounds(GraphicsCubeF c)
        {
            // Locked objects ignore edit moves and resizes; Location and Dimensions are set as two
            // separate property changes.
            if (!this.Locked)
            {
                this.Location = c.Location;
                this.Dimensions = c.Dimensions;
            }
            
        }

        /// <summary>
        /// Edit resize
        /// </summary>
        /// <param name="c">Bounding cube</param>
        public virtual void EditResize(GraphicsCubeF c)
        {
            // Checks the lock again and delegates to SetEditBounds, so a subclass that overrides
            // SetEditBounds also changes resize behaviour.
            if (!this.Locked)
            {
                this.SetEditBounds(c);
            }
            
        }

        /// <summary>
        /// Edit relocate
        /// </summary>
        /// <param name="c">Location</param>
        public virtual void SetEditLocation(GraphicsVector c)
        {
            // Only the position changes; the size is kept.
            if (!this.Locked)
            {
                this.Location = c;
            }
        }


        /// <summary>
        /// Invalidate object for rendering
        /// </summary>
        /// <param name="t">Invalidation type</param>
        public void Invalidate(InvalidatedType t = InvalidatedType.Render)
        {
            try
            {
                // A pending Render is never downgraded: once m_Invalidated is Render, a later
                // Composition request leaves it at Render until the Render pass consumes it.
                if (m_Invalidated != InvalidatedType.Render)
                {
                    m_Invalidated = t;
                }

                // m_IsInvaliding is true only while the composition is being notified; the finally
                // block resets it even when the notification throws.
                m_IsInvaliding = true;
                if (m_Composition != null)
                {
                    // Only render compositions are notified, and they receive the resulting level,
                    // which may differ from the requested one.
                    if (m_Composition is GraphicsCompositionRenderBase)
                    {
                        ((GraphicsCompositionRenderBase)m_Composition).ObjectInvalidated(this, new InvalidatedEventArgs(m_Invalidated));
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
            finally
            {
                this.m_IsInvaliding = false;

            }
            
        }

        /// <summary>
        /// Property changed event handler
        /// </summary>
        /// <param name="e">Event Args</param>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {

            // The default level is Composition: properties such as Location, Opacity, Transform,
            // Crop or Locked only need the object recomposed from its existing surface.
            InvalidatedType t = InvalidatedType.Composition;
            GraphicsProperty p = e.Property;

            // A size change needs a resized surface and a fresh draw, so it asks for Render.
            if (p.Name == GraphicsObject.DIMENSIONS_PROPERTY)
            {
                t = InvalidatedType.Render;
            }
            else if (p.Name == GraphicsObject.TRANSFORM_PROPERTY)
            {

            }
            else if (p.Name == EFFECTS_PROPERTY)
            {
                // The effects graph is flagged for rebuild and the object is redrawn, so the new
                // chain reads fresh content.
                this.m_EffectsGraph.Invalidate();
                t = InvalidatedType.Render;
            }
            else if (p.Name == VISIBLE_PROPERTY)
            {
                // Keeps the cached m_Visible in step. Becoming visible needs a Render because
                // Render skips drawing while hidden; hiding only needs recomposition.
                this.m_Visible = (bool)p.Value;
                if (m_Visible)
                {
                    t = InvalidatedType.Render;
                }
                
            }
            else if (p.Name == NAME_PROPERTY)
            {
                if (m_Composition != null)
                {
                    if (m_Composition is GraphicsCompositionRenderBase)
                    {
                        GraphicsCompositionRenderBase r = (GraphicsCompositionRenderBase)m_Composition;

                        // An empty name is replaced with a unique name built from the type name; a
                        // duplicate is replaced with a unique name built from the requested name.
                        if (string.IsNullOrEmpty((string)p.Value))
                        {
                            p.SetValue(r.CreateUniqueName(m_TypeName, this), null, true);
                        }
                        else
                        {
                            if (r.CheckUniqueName((string)p.Value, this) == false)
                            {
                                p.SetValue(r.CreateUniqueName((string)p.Value, this), null, true);
                            }
                        }



                        // Caches the name as it reads after any renaming, for the Name getter's
                        // fallback.
                        this.m_Name = this.Name;

                    }
                }

            }
            else if (p.Name == DATA_FLAGS_PROPERTY)
            {
                // The data interface exists only after CreateData; before that, a flags change
                // needs no refresh.
                if (m_Data != null)
                {
                    m_Data.SetFlags();
                }
            }

            // Invalidation happens before the base handler and the composition's property-changed
            // event, so those listeners see the new invalidation level already set.
            this.Invalidate(t);

            base.OnPropertyChanged(e);

            this.OnObjectPropertyChanged(e);

        }

        /// <summary>
        /// Hook for one batch of pending data items, called from OnProcessTasks; the base version
        /// ignores the batch.
        /// </summary>
        protected virtual void OnProcessData(IGraphicsDataItem[] i)
        {

        }

        /// <summary>
        /// Stores the flags and marks them as the property's default, then either creates the data
        /// interface on first use or makes the existing one re-read its flags.
        /// </summary>
        protected void CreateData(GraphicsDataFlags f)
        {
            GraphicsProperty p = GetProperty(GraphicsObject.DATA_FLAGS_PROPERTY);

            p.Value = f;
            p.SetAsDefault();

            if (m_Data == null)
            {
                m_Data = new GraphicsDataImpl(this);
            }
            else
            {
                m_Data.SetFlags();
            }
        }


        /// <summary>
        /// Raise composition object property changed event
        /// </summary>
        /// <param name="e">Event Args</param>
        private void OnObjectPropertyChanged(GraphicsPropertyEventArgs e)
        {
            // The change is forwarded only to a render composition; other composition types get no
            // object property event.
            if (m_Composition != null)
            {
                if (m_Composition is GraphicsCompositionRenderBase)
                {
                    ((GraphicsCompositionRenderBase)m_Composition).OnObjectPropertyChanged(this, e);
                }
            }

         
        }

        /// <summary>
        /// Get bounds relative to other graphics object
        /// </summary>
        /// <param name="o">Other graphics object</param>
        /// <returns>Offseted bounds of this object</returns>
        public GraphicsRectangleF GetRelativeBounds(GraphicsObject o)
        {
            // Starts from the plain bounds; offsets apply only when both objects have an owner
            // composition.
            GraphicsRectangleF r = this.Bounds;

           
            // The casts are unchecked, so each owner composition must be a render composition or
            // null.
            GraphicsCompositionRenderBase c1 = (GraphicsCompositionRenderBase)OwnerComposition;
            GraphicsCompositionRenderBase c2 = (GraphicsCompositionRenderBase)o.OwnerComposition;

            if (c1 != null)
            {
                if (c2 != null)
                {
                    GraphicsObject lc1 = null;
                    GraphicsObject lc2 = null;

                    GraphicsVector d1 = new GraphicsVector();
                    GraphicsVector d2 = new GraphicsVector();

                    // A layer object contributes no offset and no owner; any other object is
                    // offset by the location of the owner its composition returns.
                    if (!(this is LayerObject))
                    {
                        lc1 = c1.GetOwner();
                        d1 = lc1.Location;
                    }

                    if (!(o is LayerObject))
                    {
                        lc2 = c2.GetOwner();
                        d2 = lc2.Location;
                    }


                    // Example: if this object's owner is at (50, 20) and the other object is a
                    // layer, the owners differ, so bounds (5, 5, 10, 10) become (55, 25, 10, 10);
                    // objects under the same owner are left unchanged.
                    if (lc1 != lc2)
                    {

                        r.X += d1.X;
                        r.Y += d1.Y;

                        r.X -= d2.X;
                        r.Y -= d2.Y;
                    }
                }

            }

            return r;
        }

        /// <summary>
        /// Get transformed bounds
        /// </summary>
        /// <returns>Bounds</returns>
        public GraphicsRectangleF GetTransformedBounds()
        {
            // Starts from the display bounds, so effect offsets are included before the transform
            // is applied.
            GraphicsRectangleF r = this.DisplayBounds;

            GraphicsTransform t = this.Transform;
            if (t != null)
            {
                GraphicsTransformResource tr = (GraphicsTransformResource)t.GetResource();
                if (tr != null)
                {
                    // The transform resource projects a rectangle of the rounded display size
                    // within the composition size; the projected position is added as an offset,
                    // and the projected size replaces the width and height.
                    var tb = tr.ProjectRectangle(this.m_Composition.Size, new GraphicsSize((int)Math.Round(r.Width), (int)Math.Round(r.Height)));

                    r.X += tb.X;
                    r.Y += tb.Y;

                    r.Width = tb.Width;
                    r.Height = tb.Height;
                }                
            }

            return r;
        }

        /// <summary>
        /// Create graphics object surface
        /// NOTE: Must override with supporting composition
        /// </summary>
        protected virtual void CreateSurface()
        {
            // The surface is sized to the rounded render size; the effects graph is flagged when
            // the surface instance differs from the one it was built from, because its primary
            // effect surface was created from that instance.
            CreateSurfaceInternal(ref m_Surface, this.RenderWidth, this.RenderHeight);
            if (m_EffectsGraph.Surface != m_Surface)
            {
                m_EffectsGraph.Invalidate();
            }
        }

        private void CreateSurfaceInternal(ref GraphicsSurface dest, int w, int h)
        {
            // The old surface is kept until its replacement exists, then disposed.
            GraphicsSurface old = dest;

            GraphicsSize ns = new GraphicsSize(w, h);

            // Zero or negative sizes leave dest as it was, so an object shrunk to zero keeps its
            // previous surface.
            if (ns.Height > 0 & ns.Width > 0)
            {
                // Reallocates only when there is no surface or its size differs; a same-size call
                // keeps the surface and its content.
                if (dest == null || ns != dest.Size)
                {
                    GraphicsSurfaceProperties sp = new GraphicsSurfaceProperties();

                    sp.Size = ns;
                    sp.Type = GraphicsSurfaceType.RenderTarget;
                    sp.PixelFormat = GraphicsPixelFormat.BGRA;

                    dest = m_Composition.Device.CreateSurface(sp);

                    if (old != null)
                    {
                        old.Dispose();
                    }

                    // Render sets m_Invalidated to Composition before calling CreateSurface, so
                    // this call sets it back to Render and notifies the composition, and the next
                    // Render call draws again.
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Graphics render pass
        /// </summary>
        /// <param name="ctx">Graphics context</param>
        public void Render(GraphicsContext ctx)
        {
            // Only a pending Render invalidation draws; the level is lowered first, so
            // invalidations raised while drawing are not lost.
            if (m_Invalidated == InvalidatedType.Render)
            {
                m_Invalidated = InvalidatedType.Composition;

                // The surface is sized even for hidden objects, but drawing and effects are
                // skipped while hidden.
                this.CreateSurface();
                if (m_Surface != null && m_Visible)
                {


                    // Subclass drawing must come before effects, because the effects graph reads
                    // the freshly drawn surface.
                    this.OnRender(ctx);
                    this.OnRenderEffects(ctx);

                    return;

                }
            }
        }

        /// <summary>
        /// Render effects graph
        /// </summary>
        /// <param name="ctx">Graphics context</param>
        protected virtual void OnRenderEffects(GraphicsContext ctx)
        {
            // The offsets are reset each pass, so removing effects leaves no stale display
            // offsets.
            this.m_ComposeLocationOffset = new GraphicsVector();
            this.m_ComposeDimensionsOffset = new GraphicsVector();

            GraphicsPropertiesList l = this.Effects;
            // Locks the effects list so it cannot change while the graph is built and rendered
            // from it.
            lock (l.SyncRoot)
            {
           
                if (l.Count > 0)
                {
                    this.m_EffectsGraph.Build(m_Composition.Device, ctx, l, this.m_Surface);
                    this.m_EffectsGraph.Render(this, ctx);

                    return;
                }
                else
                {
                    // With no effects, the compose surface is released so GetComposeSurface falls
                    // back to the plain surface; the graph is cleared and flagged, so adding
                    // effects later triggers a full build.
                    if (this.m_ComposeSurface != null)
                    {
                        this.m_ComposeSurface.Dispose();
                        this.m_ComposeSurface = null;

                    }

                    this.m_EffectsGraph.Clear();
                    this.m_EffectsGraph.Invalidate();
                }
            }
        }

        /// <summary>
        /// Custom rendering event
        /// NOTE: This is raised in graphics thread only
        /// </summary>
        /// <param name="ctx">Graphics context</param>
        protected virtual void OnRender(GraphicsContext ctx)
        {
        }


        /// <summary>
        /// Graphics compose pass
        /// </summary>
        /// <param name="ctx">Graphics context</param>
        public void Compose(GraphicsContext ctx)
        {
            // Objects without a surface and hidden objects are not composed.
            if (m_Surface != null && m_Visible)
            {
                OnCompose(ctx);

                return;
            }
        }

        /// <summary>
        /// Custom compose event
        /// NOTE: This is raised in graphics thread only
        /// </summary>
        /// <param name="ctx">Graphics context</param>
        protected virtual void OnCompose(GraphicsContext ctx)
        {
            GraphicsModelProperties m = new GraphicsModelProperties();


            // While drawn as a mask, this object writes into the mask and does not apply its own
            // mask in that pass.
            if (this.m_Masking)
            {
                m.MaskMode = GraphicsMaskMode.Write;

            }
            else
            {
                GraphicsMask mask = this.Mask;

                if (mask != null)
                {
                    // Only a mask object in the same composition is used; it is composed in write
                    // mode just before this object, so this object reads the mask that object
                    // wrote.
                    mask.InitializeMask();

                    GraphicsObject o = mask.CurrentObject;

                    if (o != null)
                    {                        
                        if (o.OwnerComposition == this.m_Composition)
                        {
                            if (o.m_Visible)
                            {
                                o.BeginMasking();
                                o.Compose(ctx);

                                o.EndMasking();

                                m.MaskMode = GraphicsMaskMode.Read;
                            }
                            else
                            {
                                // A hidden mask object turns masking off for this object.
                                m.MaskMode = GraphicsMaskMode.None;
                            }
                        }
                    }
                }
            }

            m.Crop = this.Crop;

            // The cast needs Geometry to be present and its resource to be a vertex buffer
            // resource.
            m.Buffer = (GraphicsVertexBufferResource)this.Geometry.GetResource();

            // The effect output is preferred over the plain surface when effects are present.
            m.Surface = this.GetComposeSurface();

            m.Opacity = this.Opacity;
            
            m.Transform = this.Transform;

            GraphicsVector location = Location;
            GraphicsVector dimensions = Dimensions; 

            // Location and size are enlarged by the effect offsets so the larger effect surface
            // lines up with the object.
            m.Location = location + this.m_ComposeLocationOffset;

            m.Dimensions = dimensions + this.m_ComposeDimensionsOffset;

            // The center offset is the distance from the compose surface's center to the object's
            // own center, as a fraction of the compose size. Example: width 100, location offset 0
            // and dimensions offset 20 give a compose width of 120 and org.X = (60 - 50) / 120,
            // about 0.083; offsets of -10 and 20 give (60 - 60) / 120 = 0.
            GraphicsVector org = new GraphicsVector();
            if (dimensions.X > 0f)
            {
                org.X = ((m.Dimensions.X / 2f) - ((dimensions.X) / 2f - m_ComposeLocationOffset.X)) / m.Dimensions.X;
            }

            if (dimensions.Y > 0f)
            {
                org.Y = ((m.Dimensions.Y / 2f) - ((dimensions.Y) / 2f - m_ComposeLocationOffset.Y)) / m.Dimensions.Y;
            }

            // m.Transform is the object's own Transform instance, so the center offset is also
            // stored on that instance.
            m.Transform.SetCenterOffset(org);

            m.Perspective = this.Perspective;

            m.CompositingMode = this.CompositingMode;


            ctx.DrawModel(m);

        }

        /// <summary>
        /// Get the object compose surface
        /// </summary>
        /// <returns></returns>
        private GraphicsSurface GetComposeSurface()
        {
            if (m_ComposeSurface != null)
            {
                return m_ComposeSurface;
            }

            return m_Surface;
        }

        /// <summary>
        /// Check if the object is exportable, usually always unless layer object
        /// </summary>
        /// <returns></returns>
        public virtual bool IsExportable()
        {
            return true;
        }

        /// <summary>
        /// Check if the object is selected
        /// </summary>
        /// <returns></returns>
        public virtual bool IsSelected()
        {
            // Selection state lives in the composition's editor; objects outside a render
            // composition are never selected.
            if (this.m_Composition is GraphicsCompositionRenderBase)
            {
                return ((GraphicsCompositionRenderBase)this.m_Composition).Editor.IsSelected(this);
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            // Example: an object named A1 of a type named Shape gives "A1 Shape".
            return Name + " " + GetType().Name;
        }


        /// <summary>
        /// Check whether the object is locked
        /// </summary>
        public bool Locked
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return false;
                }
                // A cast is used here rather than Convert, so the stored value must be a bool.
                return (bool)GetProperty(GraphicsObject.LOCKED_PROPERTY).Value;
            }

            set
            {
                // Unlike most setters here, this one ignores a missing Locked property.
                GraphicsProperty p = GetProperty(GraphicsObject.LOCKED_PROPERTY);
                if (p != null)
                {
                    p.Value = value;
                }
            }
        }

        /// <summary>
        /// Default lock state used when the constructor registers Locked; a subclass can override
        /// it to start locked.
        /// </summary>
        protected virtual bool GetDefaultLockedValue()
        {
            return false;
        }

        /// <summary>
        /// Optionally create a surface
        /// </summary>
        public virtual void Create()
        {

        }

        /// <summary>
        /// Generate a color for the object
        /// </summary>
        /// <returns>Color structure</returns>
        public virtual ColorF GenerateColor()
        {
            // Base objects generate white.
            return ColorF.White;
        }

        /// <summary>
        /// Dock the object to composition
        /// </summary>
        /// <param name="t">Dock type to perform</param>
        public void Dock(GraphicsDock t)
        {
            // Docking is ignored for locked objects; every case keeps the current depth.
            if (!this.Locked)
            {
                switch (t)
                {
                    case GraphicsDock.Fill:

                        // Fill, Top and Left move the object to the origin and stretch it to the
                        // composition's width, height or both.
                        Location = new GraphicsVector();
                        Dimensions = new GraphicsVector(m_Composition.Width, m_Composition.Height, this.Depth);

                        break;

                    case GraphicsDock.Top:
                        Location = new GraphicsVector();
                        Dimensions = new GraphicsVector(m_Composition.Width, Height, this.Depth);

                        break;

                    case GraphicsDock.Left:
                        Location = new GraphicsVector();
                        Dimensions = new GraphicsVector(Width, m_Composition.Height, this.Depth);

                        break;

                    case GraphicsDock.Right:
                        // Right and Bottom move the object to one edge and stretch the other axis,
                        // setting each axis separately. Example: a composition width of 800 and an
                        // object width of 200 give X = 600.
                        this.Y = 0;
                        this.X = m_Composition.Width - Width;
                        this.Height = m_Composition.Height;
                        break;

                    case GraphicsDock.Bottom:
                        this.X = 0;
                        this.Y = m_Composition.Height - Height;
                        this.Width = m_Composition.Width;
                        break;
                }
            }


        }

        /// <summary>
        /// Bring to back within composition
        /// </summary>
        public void MoveToBack()
        {
            if (m_Composition != null)
            {
                if (m_Composition is GraphicsCompositionRenderBase)
                {
                    ((GraphicsCompositionRenderBase)(m_Composition)).MoveToBack(this);
                }
            }
        
        }

        /// <summary>
        /// Bring to front within composition
        /// </summary>
        public void MoveToFront()
        {
            if (m_Composition != null)
            {
                if (m_Composition is GraphicsCompositionRenderBase)
                {
                    ((GraphicsCompositionRenderBase)(m_Composition)).MoveToFront(this);
                }
            }
        }

        /// <summary>
        /// Get the z-index of this object
        /// </summary>
        /// <returns>Z-index relative to owner composition</returns>
        public int ZIndex
        {
            get
            {
                if (PropertyCount < 1)
                {
                    return 0;
                }



                // The getter guards the empty property set but, like the setter, casts the
                // composition unchecked.
                return ((GraphicsCompositionRenderBase)(m_Composition)).GetObjectZIndex(this);
            }
            set
            {
                ((GraphicsCompositionRenderBase)(m_Composition)).SetObjectZIndex(this, value);
            }
        }

        /// <summary>
        /// Move back within composition
        /// </summary>
        public void MoveBack()
        {


            if (m_Composition != null)
            {
                if (m_Composition is GraphicsCompositionRenderBase)
                {
                    ((GraphicsCompositionRenderBase)(m_Composition)).MoveBack(this);
                }
            }
        }

        /// <summary>
        /// Move forward within composition
        /// </summary>
        public void MoveForward()
        {
            if (m_Composition != null)
            {
                if (m_Composition is GraphicsCompositionRenderBase)
                {

                    ((GraphicsCompositionRenderBase)(m_Composition)).MoveForward(this);
                }
            }
        }


        /// <summary>
        /// Clone interface
        /// </summary>
        /// <returns>Cloned object</returns>
        public object Clone()
        {
            // Cloning is an XML round trip: the state is written without animations, a new object
            // of the same type name is created in the same composition, and the state is read back
            // into it.
            XmlDocument doc = new XmlDocument();

            XmlNode n = ToXML(doc, GraphicsXMLFlags.None);

            GraphicsObject o = (GraphicsObject)GraphicsXML.CreateByName(m_TypeName, m_Composition);

            o.FromXML(n);

            return o;
        }

        /// <summary>
        /// Explicit ICloneable member that forwards to the public Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Get attached data interface
        /// </summary>
        /// <returns></returns>
        internal virtual IGraphicsData GetData()
        {
            return m_Data;
        }

        /// <summary>
        /// Data tasks callback
        /// </summary>
        protected virtual void OnProcessTasks()
        {   
            // Without a data interface there is nothing to process.
            if (m_Data == null)
            {
                return;
            }
            
            // Drains every pending batch in one call; a null batch is skipped, and the loop
            // continues while items are still pending.
            while (m_Data.IsPending())
            {
                IGraphicsDataItem[] k = m_Data.GetNextPendingItems();
                if (k != null)
                {
                    OnProcessData(k);
                }
            }
        }

        /// <summary>
        /// Process tasks from composition reactor
        /// </summary>
        void IGraphicsTask.Process()
        {
            // Task interface entry point that runs the data processing loop.
            OnProcessTasks();
        }

        /// <summary>
        /// Get the extent rectangle of graphics object array
        /// </summary>
        /// <param name="oo">Array of graphics objects</param>
        /// <returns>Extent rectangle</returns>
        public static GraphicsRectangleF GetExtent(GraphicsObject[] oo, bool displayRect)
        {
            // The extent grows from the first rectangle by pushing each edge out as needed.
            // Example: (0, 0, 10, 10) then (-5, 2, 4, 20) moves X to -5 with width 15, and bottom
            // 22 gives height 22, so the extent is (-5, 0, 15, 22).
            GraphicsRectangleF r = GraphicsRectangleF.Empty;
            foreach (GraphicsObject o in oo)
            {
                GraphicsRectangleF p = new GraphicsRectangleF();

                // displayRect selects the transformed display bounds, which include effects,
                // instead of the plain layout bounds.
                if (displayRect)
                {
                    p = o.GetTransformedBounds();
                }
                else
                {
                    p = o.Bounds;
                }

                // While the running rectangle still equals Empty, the next rectangle replaces it;
                // an empty array returns Empty.
                if (r == GraphicsRectangleF.Empty)
                {
                    r = p;
                }
                else
                {
                    //x < left
                    if (p.X < r.X)
                    {
                        r.Width += (r.X - p.X);
                        r.X = p.X;
                    }

                    //y < top
                    if (p.Y < r.Y)
                    {
                        r.Height += (r.Y - p.Y);
                        r.Y = p.Y;
                    }

                    //x > right
                    if (p.Right > r.Right)
                    {
                        r.Width += (p.Right - r.Right);
                    }

                    // y > bottom
                    if (p.Bottom > r.Bottom)
                    {
                        r.Height += (p.Bottom - r.Bottom);
                    }

                }
            }

            return r;
        }
        /// <summary>
        /// Render to stream
        /// </summary>
        /// <returns>Stream if rendered, null on error</returns>
        public Stream RenderToStream()
        {
            // Runs a Render pass first, which draws only if a Render invalidation is pending;
            // otherwise the existing surfaces are read as they are.
            GraphicsContext ctx = this.m_Composition.Device.GetContext();
            this.Render(ctx);

            GraphicsSurface surf = this.GetComposeSurface();

            if (surf != null)
            {
                // The content is copied into a surface with the same properties but of Read type,
                // and that surface is written to the stream.
                GraphicsSurfaceProperties rp = surf.Properties;
                rp.Type = GraphicsSurfaceType.Read;

                using (GraphicsSurface rsurf = m_Composition.Device.CreateSurface(rp))
                {
                    ctx.CopySurface(surf, rsurf);

                    // The caller owns the returned MemoryStream; the read surface is disposed when
                    // the using block exits after the return value is set.
                    MemoryStream s = new MemoryStream();
                    rsurf.ToStream(s);

                    return s;
                }



            }

            // Null means the object has neither a compose surface nor a plain surface.
            return null;
        }

        /// <summary>
        /// Export object to XML
        /// </summary>
        /// <param name="x">XML Document</param>
        /// <param name="flags">XML Operation flags</param>
        /// <returns></returns>
        public override XmlNode ToXML(XmlDocument x, GraphicsXMLFlags flags = GraphicsXMLFlags.None)
        {
            XmlNode n = base.ToXML(x, flags);

            // Animations are stored on the root composition, so with IncludeAnimations the
            // builders for this object are fetched there and appended as an Animations child.
            if ((flags & GraphicsXMLFlags.IncludeAnimations) == GraphicsXMLFlags.IncludeAnimations)
            {
                XmlNode a = ((GraphicsComposition)this.m_Composition.GetRootComposition()).GetAllAnimationBuildersForObject(this).ToXML(x, "Animations");
                n.AppendChild(a);
            }

            return n;
        }

        /// <summary>
        /// Import object from XML
        /// </summary>
        /// <param name="n"></param>
        public override void FromXML(XmlNode n, GraphicsProperty[] excludedProperties = null, string typeName = null)
        {
            base.FromXML(n, excludedProperties, typeName);

            // An Animations child, if present, replaces every animation builder the root
            // composition holds for this object; without one, existing animations are left alone.
            XmlNode a = n.SelectSingleNode("Animations");
            if (a != null)
            {
                GraphicsComposition r = (GraphicsComposition)this.m_Composition.GetRootComposition();

                GraphicsPropertiesList l = new GraphicsPropertiesList();
                l.FromXML(a, r);


                r.ReplaceAllAnimationBuildersForObject(this, l);

            }
        }
    }
}
