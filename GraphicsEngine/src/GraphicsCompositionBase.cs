/*
 * Keeps the size and aspect data of one node in a tree of compositions, and records the device,
 * its context and its design-mode flag. Width, Height and Aspect are stored as named properties,
 * and the getters read them back as integers. OnPropertyChanged watches for Width or Height
 * changes, rebuilds the cached m_Size and m_AspectRatio, and then raises Resized. Root, owner and
 * clock lookups recurse through m_Parent. At the root, the base versions of owner and clock return
 * null.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("CompositionBase", true)]
    public class GraphicsCompositionBase : GraphicsProperties
    {
        protected GraphicsDevice m_Device;
        protected GraphicsSize m_Size;
        protected float m_AspectRatio;
        protected GraphicsContext m_Context;
        public const string WIDTH_PROPERTY = "Width";
        public const string HEIGHT_PROPERTY = "Height";

        public delegate void ResizedEventHandler(object sender, System.EventArgs e);
        /// <summary>
        /// Backing delegate for Resized. The add and remove accessors replace it atomically, and
        /// OnResize reads it.
        /// </summary>
        private ResizedEventHandler ResizedEvent;

        protected GraphicsCompositionBase m_Parent;
        public GraphicsCompositionBase Parent
        {
            get { return m_Parent; }
        }

        public GraphicsDevice Device
        {
            get { return m_Device; }
        }

        public GraphicsSize Size
        {
            get { return m_Size; }
        }

        public bool IsDesignMode { private set; get; }

        public int Width
        {
            get { return Conversions.ToInteger(GetProperty(WIDTH_PROPERTY).Value); }
        }

        public int Height
        {
            get { return Conversions.ToInteger(GetProperty(HEIGHT_PROPERTY).Value); }
        }

        public int Aspect
        {
            get { return Conversions.ToInteger(GetProperty("Aspect").Value); }
        }

        public float AspectRatio
        {
            get { return m_AspectRatio; }
        }

        public event ResizedEventHandler Resized
        {
            add
            {
                ResizedEventHandler ResizedEvent_Prev;
                ResizedEventHandler ResizedEvent_New;
                do
                {
                    // Lock-free update: read the current delegate and build the combined one.
                    // CompareExchange stores it only if the field still holds the value that was
                    // read, so if another thread changed the field in between, the loop retries.
                    ResizedEvent_Prev = this.ResizedEvent;
                    ResizedEvent_New = (ResizedEventHandler)System.Delegate.Combine(ResizedEvent_Prev, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref this.ResizedEvent, ResizedEvent_New, ResizedEvent_Prev) != (object)ResizedEvent_Prev);
            }
            remove
            {
                ResizedEventHandler ResizedEvent_Prev;
                ResizedEventHandler ResizedEvent_New;
                do
                {
                    ResizedEvent_Prev = this.ResizedEvent;
                    ResizedEvent_New = (ResizedEventHandler)System.Delegate.Remove(ResizedEvent_Prev, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref this.ResizedEvent, ResizedEvent_New, ResizedEvent_Prev) != (object)ResizedEvent_Prev);
            }
        }

        /// <summary>
        /// Properties held directly by a composition resolve their composition to the composition
        /// itself.
        /// </summary>
        protected override GraphicsCompositionBase GetCompositionForProperty(GraphicsProperty p)
        {
            return this;
        }

        /// <summary>
        /// Recurses upward until it reaches a composition whose m_Parent is null, and returns that
        /// one.
        /// </summary>
        public GraphicsCompositionBase GetRootComposition()
        {
            if (m_Parent != null)
            {
                return m_Parent.GetRootComposition();
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// A parentless base composition returns null. Subclasses such as GraphicsCompositionLayer
        /// override this to return a stored owner.
        /// </summary>
        public virtual GraphicsObject GetOwner()
        {
            if (m_Parent != null)
            {
                return m_Parent.GetOwner();
            }
            else
            {
                return null;
            }
        }

        public virtual GraphicsClock GetClock()
        {
            if (m_Parent != null)
            {
                return m_Parent.GetClock();
            } else {
                return null;
            }
        }

        public GraphicsCompositionBase(GraphicsDevice dev)
        {
            IsDesignMode = dev.IsDesignMode;
            m_Device = dev;
            m_Context = dev.GetContext();

            AddProperty(WIDTH_PROPERTY, 0);
            AddProperty(HEIGHT_PROPERTY, 0);
            AddProperty("Aspect", 0);
        }

        /// <summary>
        /// Only writes the properties. m_Size, m_AspectRatio and Resized are refreshed in
        /// OnPropertyChanged when a Width or Height change reaches it. A null aspect leaves Aspect
        /// unchanged.
        /// </summary>
        public virtual void Resize(GraphicsSize sz, int? aspect)
        {
            GetProperty(WIDTH_PROPERTY).Value = sz.Width;
            GetProperty(HEIGHT_PROPERTY).Value = sz.Height;

            if (aspect != null)
            {
                GetProperty("Aspect").Value = aspect.Value;
            }
        }

        protected virtual void OnResize()
        {
            // Copying to a local means a concurrent removal of the last handler cannot null the
            // field between the check and the call.
            var handler = ResizedEvent;
            if (handler != null) handler(this, System.EventArgs.Empty);
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            var p = e.Property;
            // The base handler runs before the size cache is rebuilt from the current Width and
            // Height.
            base.OnPropertyChanged(e);

            if (p.Name == WIDTH_PROPERTY || p.Name == HEIGHT_PROPERTY)
            {
                m_Size = new GraphicsSize(Width, Height);
                // For example, 1920 / 1080 gives about 1.778. Because the division is done in
                // double, Height 0 gives Infinity (NaN if Width is also 0) instead of throwing.
                m_AspectRatio = (float)((double)Width / (double)Height);

                OnResize();
            }
        }
    }
}
