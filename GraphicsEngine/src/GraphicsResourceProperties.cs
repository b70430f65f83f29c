/*
 * Builds a device resource from a property set only when requested, and rebuilds it on the next
 * GetResource after any property change. The replaced or owned resource is disposed unless it is
 * marked Shared. Subclasses supply CreateResource and Clone.
 */
using System;

namespace GraphicsEngine
{
	public abstract class GraphicsResourceProperties : GraphicsCompositionProperties, ICloneable
	{
		protected GraphicsResource m_Resource;
        private bool m_ResoureChanged;
		public GraphicsCompositionBase Composition {
			get {
				return m_Composition;
			}
		}
		public GraphicsResourceProperties(GraphicsCompositionBase c) : base(c)
        {
            // Starts dirty, so the first GetResource always creates the resource.
            m_ResoureChanged = true;
		}
		protected abstract GraphicsResource CreateResource();
		public abstract object Clone();
		object ICloneable.Clone()
		{
			return Clone();
		}

		public GraphicsResource GetResource()
        {
            if (m_ResoureChanged)
            {
                // The flag is cleared before creating. If CreateResource throws, the next call
                // returns the old resource without retrying.
                m_ResoureChanged = false;
                GraphicsResource oldResource = m_Resource;
                m_Resource = CreateResource();
                // The old resource is disposed only after its replacement exists, and never when
                // it is shared.
                if (oldResource != null && !oldResource.Shared)
                {
                    oldResource.Dispose();
                }
            }
            return m_Resource;
		}
		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			// Marks the resource dirty before the base raises the change.
			Invalidate();
			base.OnPropertyChanged(e);
		}
		protected void Invalidate()
        {
            m_ResoureChanged = true;
		}
		protected override void DisposeInternal()
        {
            if (m_Resource != null) {
                if (!m_Resource.Shared) {
                    m_Resource.Dispose();
                }
                m_Resource = null;
            }
			base.DisposeInternal();
		}
	}
}
