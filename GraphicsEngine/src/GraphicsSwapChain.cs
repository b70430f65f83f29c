/*
 * Abstract base for a swap chain bound to a device and a window. It follows the window's client
 * size and raises SizeChanged when the window reports a change. Subclasses supply the render
 * target and Present. The m_Window setter moves the ClientSizeChanged subscription from the old
 * window to the new one, so assigning null in DisposeInternal detaches it.
 */
using System;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
	public abstract class GraphicsSwapChain : GraphicsBase
	{
		protected GraphicsDevice m_Device;

		private GraphicsWindow _m_Window;

		protected virtual GraphicsWindow m_Window
		{
			get
			{
				return this._m_Window;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				GraphicsWindow.ClientSizeChangedEventHandler mClientSizeChangedEventHandler = this.m_Window_ClientSizeChanged;
				GraphicsWindow _m_Window = this._m_Window;
				if (_m_Window != null)
				{
					_m_Window.ClientSizeChanged -= mClientSizeChangedEventHandler;
				}
				this._m_Window = value;
				_m_Window = this._m_Window;
				if (_m_Window != null)
				{
					_m_Window.ClientSizeChanged += mClientSizeChangedEventHandler;
				}
			}
		}

		protected GraphicsSize m_Size;

		public delegate void SizeChangedEventHandler(object sender, EventArgs e);

		public event SizeChangedEventHandler SizeChanged;

		public abstract GraphicsRenderTarget GetRenderTarget();

		public abstract void Present();

		public GraphicsSize Size
		{
			get
			{
				return this.m_Size;
			}
		}

		public GraphicsWindow Window
		{
			get
			{
				return this.m_Window;
			}
		}

		public GraphicsDevice Device
		{
			get
			{
				return this.m_Device;
			}
		}

		public GraphicsSwapChain(GraphicsDevice dev, GraphicsWindow w)
		{
			this.m_Device = dev;
			this.m_Window = w;
			// Size starts from the window's client size, so w must not be null.
			this.m_Size = w.ClientSize;
		}

		protected virtual void OnSizeChanged()
		{
			SizeChangedEventHandler sizeChangedEvent = this.SizeChanged;
			if (sizeChangedEvent != null)
			{
				sizeChangedEvent(this, EventArgs.Empty);
			}
		}

		protected override void DisposeInternal()
		{
			this.m_Window = null;
			base.DisposeInternal();
		}

		private void m_Window_ClientSizeChanged(object sender, EventArgs e)
		{
			// Size is updated before the event is raised, so listeners read the new value.
			this.m_Size = this.m_Window.ClientSize;
			this.OnSizeChanged();
		}
	}
}
