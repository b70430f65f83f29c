using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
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
}
