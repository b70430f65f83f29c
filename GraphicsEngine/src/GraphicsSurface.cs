using System;
using System.IO;

namespace GraphicsEngine
{
	/// <summary>
	/// Base surface holding its properties, stride and native handle. Lock, Unlock and ToStream do
	/// nothing here: Lock returns zero and ToStream writes nothing.
	/// </summary>
	public abstract class GraphicsSurface : GraphicsBase
	{
		protected GraphicsSurfaceProperties m_Properties;
		protected int m_Stride;
		protected nint m_Handle;
		public GraphicsAlphaType AlphaType {
			get	{
				return m_Properties.AlphaType;
			}
			set	{
				// The properties are a struct held in this field, so the setter changes the
				// surface's own copy. The Properties getter returns a copy, and edits to that copy
				// do not reach the surface.
				m_Properties.AlphaType = value;
			}
		}
		public GraphicsSurfaceProperties Properties {
			get {
				return m_Properties;
			}
		}
		public nint Handle {
			get {
				return m_Handle;
			}
		}
		public int Stride {
			get	{
				return m_Stride;
			}
		}
		public GraphicsSize Size {
			get {
				return m_Properties.Size;
			}
		}
		public GraphicsSurface(GraphicsSurfaceProperties props)
		{
			m_Properties = props;
		}

        public virtual nint Lock()
        {
            return new nint();
        }
		public virtual void Unlock() { }
		public virtual void ToStream(Stream s) { }
    }
}
