/*
 * Shows each rendered frame in a window. The frame's surface is drawn onto a plane model in the
 * swap chain's render target over a dark grey background, and the result is presented. The plane
 * is letterboxed to 16:9, or to 9:16 when the composition's Aspect is 1, and centred in the client
 * area. The constructor has to create the swap chain, context, composition and model before
 * SetDimensions uses them. A swap-chain size change recomputes the plane and is raised again as
 * this object's SizeChanged.
 */
using System;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
	public class GraphicsSwapChainDestination : GraphicsDestination
	{
		protected GraphicsWindow m_Window;

		private GraphicsSwapChain _m_SwapChain;

		/// <summary>
		/// Assigning this property moves the SizeChanged subscription from the previous swap chain
		/// to the new one; assigning null only detaches it.
		/// </summary>
		protected virtual GraphicsSwapChain m_SwapChain
		{
			get
			{
				return this._m_SwapChain;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				GraphicsSwapChain.SizeChangedEventHandler sizeChangedHandler = this.m_SwapChain_SizeChanged;
				GraphicsSwapChain swapChain = this._m_SwapChain;
				if (swapChain != null)
				{
					swapChain.SizeChanged -= sizeChangedHandler;
				}
				this._m_SwapChain = value;
				swapChain = this._m_SwapChain;
				if (swapChain != null)
				{
					swapChain.SizeChanged += sizeChangedHandler;
				}
			}
		}

		protected GraphicsContext m_Context;

		protected GraphicsCompositionBase m_Composition;
		protected GraphicsModelProperties m_Model;
		/// <summary>
		/// The requested aspect is passed to the composition's Resize; SetDimensions then tests the
		/// composition's own Aspect, not this field.
		/// </summary>
		protected int m_Aspect;

		public delegate void SizeChangedEventHandler(object sender, EventArgs e);

		public event SizeChangedEventHandler SizeChanged;

		public GraphicsWindow Window
		{
			get
			{
				return this.m_Window;
			}
		}

		public GraphicsSwapChainDestination(GraphicsDevice dev, GraphicsWindow w, int aspect) : base(dev)
		{
			this.m_Aspect = aspect;
			this.m_Window = w;
			this.m_SwapChain = dev.CreateSwapChain(w);
			this.m_Context = this.m_Device.GetContext();
			this.m_Composition = new GraphicsCompositionBase(this.m_Device);
			this.m_Model = new GraphicsModelProperties();
			this.m_Model.Opacity = 1.0f;
			this.m_Model.Transform = new GraphicsTransform(this.m_Composition);
			this.m_Model.Location = new GraphicsVector(0.0f, 0.0f, 0.0f);
			this.m_Model.Perspective = GraphicsPerspective.Offset;
			this.m_Model.Buffer = this.m_Device.CreateVertexBuffer(GraphicsVertexBufferResource.CreatePlane());
			this.SetDimensions();
		}

		private void SetDimensions()
		{
			this.m_Composition.Resize(this.m_Window.ClientSize, new int?(this.m_Aspect));
			GraphicsSize clientSize = this.m_Window.ClientSize;
			float clientRatio = (float)((double)clientSize.Width / (double)clientSize.Height);
			float wideRatio = 16.0F / 9.0F;
			GraphicsSize planeSize = GraphicsSize.Empty;
			GraphicsVector2 planeOffset = GraphicsVector2.Zero;
			// With Aspect 1 the plane is 9:16: fitted to the height and centred horizontally when
			// the window is at least that wide, otherwise fitted to the width and centred vertically.
			if (this.m_Composition.Aspect == 1)
			{
				if (clientRatio >= 9.0F / 16.0F)
				{
					// A square 800x800 client has a ratio of 1, which is at least 0.5625, so the
					// plane is 450x800 at X = 175.
					planeSize.Height = clientSize.Height;
					planeSize.Width = checked((int)Math.Round(clientSize.Height / 16d * 9d));
					planeOffset.Y = 0.0f;
					planeOffset.X = (float)(checked(clientSize.Width - planeSize.Width) / 2d);
				}
				else
				{
					planeSize.Width = clientSize.Width;
					planeSize.Height = checked((int)Math.Round(clientSize.Width / 9d * 16d));
					planeOffset.X = 0.0f;
					planeOffset.Y = (float)(checked(clientSize.Height - planeSize.Height) / 2d);
				}
			}
			else if (clientRatio >= wideRatio)
			{
				// A client wider than 16:9 gets a plane that fills the height: 1920x800 gives a
				// 1422x800 plane at X = 249.
				planeSize.Height = clientSize.Height;
				planeSize.Width = checked((int)Math.Round(clientSize.Height / 9d * 16d));
				planeOffset.Y = 0.0f;
				planeOffset.X = (float)(checked(clientSize.Width - planeSize.Width) / 2d);
			}
			else
			{
				// A narrower client gets a plane that fills the width: 1280x1024 gives 1280x720 at
				// Y = 152.
				planeSize.Width = clientSize.Width;
				planeSize.Height = checked((int)Math.Round(clientSize.Width / 16d * 9d));
				planeOffset.X = 0.0f;
				planeOffset.Y = (float)(checked(clientSize.Height - planeSize.Height) / 2d);
			}
			// The size and offset come from client-size pixels, and the plane has zero depth.
			this.m_Model.Dimensions = new GraphicsVector((float)planeSize.Width, (float)planeSize.Height, 0.0f);
			this.m_Model.Location = new GraphicsVector(planeOffset.X, planeOffset.Y, 0.0f);
		}

		public float GetZoomRatio(GraphicsSize rtSize)
		{
			// A plane as wide as the client was fitted by width, so the zoom is client width over
			// render-target width, for example 1280 / 1920 ≈ 0.667; otherwise the heights are
			// compared.
			if (this.m_Model.Dimensions.X == this.m_Window.ClientSize.Width)
			{
				return (float)((double)this.m_Window.ClientSize.Width / (double)rtSize.Width);
			}
			return (float)((double)this.m_Window.ClientSize.Height / (double)rtSize.Height);
		}

		private void m_SwapChain_SizeChanged(object sender, EventArgs e)
		{
			// The plane is recomputed first so SizeChanged listeners see the new dimensions; the
			// swap chain's EventArgs are passed on unchanged.
			this.SetDimensions();
			SizeChangedEventHandler sizeChangedEvent = this.SizeChanged;
			if (sizeChangedEvent != null)
			{
				sizeChangedEvent(this, e);
			}
		}

		public override void FrameRendered(GraphicsRenderTarget rt)
		{
			GraphicsRenderTarget renderTarget = this.m_SwapChain.GetRenderTarget();
			renderTarget.BackgroundColor = ColorF.DarkerGray;
			// Only rt's surface is used; it becomes the plane's surface between BeginCompose and
			// EndCompose, and Present runs after composition ends.
			this.m_Context.BeginCompose(renderTarget);
			this.m_Model.Surface = rt.Surface;
			this.m_Context.DrawModel(this.m_Model);
			this.m_Context.EndCompose();
			this.m_SwapChain.Present();
		}

		protected override void DisposeInternal()
		{
			// The model resources and the composition are released before the swap chain. Setting
			// m_SwapChain to null also removes the SizeChanged subscription.
			this.m_Window = null;
			if (this.m_Model.Buffer != null)
			{
				this.m_Model.Buffer.Dispose();
				this.m_Model.Buffer = null;
			}
			if (this.m_Model.Transform != null)
			{
				this.m_Model.Transform.Dispose();
				this.m_Model.Transform = null;
			}
			if (this.m_Composition != null)
			{
				this.m_Composition.Dispose();
				this.m_Composition = null;
			}
			if (this.m_SwapChain != null)
			{
				this.m_SwapChain.Dispose();
				this.m_SwapChain = null;
			}
			base.DisposeInternal();
		}
	}
}
