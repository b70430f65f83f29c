/*
 * Turns a composition into a layer that renders into its own BGRA off-screen target.
 * UpdateRenderTarget rebuilds that target, and Render only works once a target exists, so
 * UpdateRenderTarget has to run first. The owner is set explicitly and returned directly. The
 * target is released on dispose.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Composition", true)]
    public class GraphicsCompositionLayer : GraphicsCompositionRenderBase
    {
        private GraphicsObject m_Owner;

        protected GraphicsRenderTarget m_RenderTarget;
        /// <summary>
        /// When true, a target is created even if the layer holds no objects.
        /// </summary>
        protected bool m_AlwaysCreateRenderTarget;

        public bool AlwaysCreateRenderTarget
        {
            set { m_AlwaysCreateRenderTarget = value; }
            get { return m_AlwaysCreateRenderTarget; }
        }


        public GraphicsCompositionLayer(GraphicsCompositionBase c) : base(c)
        {
            m_AlwaysCreateRenderTarget = false;
        }

        public void SetOwner(GraphicsObject l)
        {
            m_Owner = l;
        }

        /// <summary>
        /// Both operators compare references only, so two null layers are equal.
        /// </summary>
        public static bool operator !=(GraphicsCompositionLayer x, GraphicsCompositionLayer y)
        {
            if ((object)x == (object)y)
                return false;
            return true;
        }

        public static bool operator ==(GraphicsCompositionLayer x, GraphicsCompositionLayer y)
        {
            return (object)x == (object)y;
        }

        public override GraphicsObject GetOwner()
        {
            return m_Owner;
        }

        public void UpdateRenderTarget(ref GraphicsSurface s)
        {
            // A non-positive size returns early, leaving both s and any existing target unchanged.
            if (Width <= 0 | Height <= 0)
                return;

            GraphicsObject[] objs = m_Objects;
            if (m_AlwaysCreateRenderTarget | (objs != null && objs.Length > 0))
            {
                GraphicsRenderTarget prev = m_RenderTarget;
                m_RenderTarget = CreateRenderTarget(GraphicsPixelFormat.BGRA);
                // The viewport follows the parent's size, so this needs m_Parent to be non-null.
                m_RenderTarget.ViewPortSize = m_Parent.Size;

                s = m_RenderTarget.Surface;

                // The old target is disposed only after its replacement exists and its surface has
                // been handed back through s.
                if (prev != null) prev.Dispose();

                Invalidate();
                if ((object)m_Owner != null) m_Owner.Invalidate(InvalidatedType.Render);
            }
        }

        public void Render()
        {
            if (m_RenderTarget != null)
            {
                RenderObjects();

                // Objects are rendered on every call, but the compose pass runs only while the
                // layer is marked invalidated.
                if (m_Invalidated != InvalidatedType.None )
                {
                    BeginCompose(m_RenderTarget);
                    ComposeObjects();
                    EndCompose();
                }
            }
        }

        protected override void DisposeInternal()
        {
            if (m_RenderTarget != null)
            {
                m_RenderTarget.Dispose();
                m_RenderTarget = null;
            }

            base.DisposeInternal();
        }
    }
}
