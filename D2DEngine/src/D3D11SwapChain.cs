/*
 * Presents rendering to a window through a DXGI swap chain whose single back buffer is wrapped as
 * a SwapChain-type surface with its own render target. A resize is not applied at once:
 * OnSizeChanged records the window's new client size and the next Present rebuilds the chain,
 * surface and render target at that size. Because those objects are replaced, callers need to
 * fetch GetRenderTarget again after a resize.
 */
using System;
using GraphicsEngine;
using D3D11 = SharpDX.Direct3D11;
using DXGI = SharpDX.DXGI;

namespace D2DEngine
{
    public class D3D11SwapChain : GraphicsSwapChain
    {
        private DXGI.SwapChain m_SwapChain;
        private D3D11Surface m_Surface;
        private D3D11RenderTarget m_RenderTarget;
        private D3D11Device m_Device11;
        private GraphicsSize m_PendingSize;

        public D3D11SwapChain(D3D11Device d, HwndWindow w) : base(d, w)
        {
            m_Device11 = d;
            CreateSwapChain();
        }

        private void CreateSwapChain()
        {
            // Releasing the previous objects first lets this method serve both first creation and
            // rebuilding after a resize.
            ClearSwapChain();
            HwndWindow win11 = (HwndWindow)m_Window;
            DXGI.SwapChainDescription desc = new DXGI.SwapChainDescription();
            desc.BufferCount = 1;
            desc.Flags = 0;
            desc.IsWindowed = true;
            GraphicsRational r = m_Device.FrameRate;
            // The buffer uses the current m_Size, the device frame rate as refresh rate and BGRA,
            // the same format D3D11Surface uses for non-RGBA64 surfaces.
            desc.ModeDescription = new DXGI.ModeDescription(m_Size.Width, m_Size.Height, new SharpDX.DXGI.Rational(r.Numerator, r.Denominator), DXGI.Format.B8G8R8A8_UNorm);
            desc.OutputHandle = win11.Handle;
            desc.SwapEffect = DXGI.SwapEffect.Discard;
            desc.SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0);
            desc.Usage = DXGI.Usage.RenderTargetOutput;
            m_SwapChain = new DXGI.SwapChain(m_Device11.factory1, m_Device11.Device, desc);
            GraphicsSurfaceProperties p = new GraphicsSurfaceProperties();
            p.Type = GraphicsSurfaceType.SwapChain;
            p.Size = m_Size;
            // The back buffer goes through the adopting constructor, so it is counted as 4 bytes
            // per pixel with one sample.
            m_Surface = new D3D11Surface(m_Device11, p, D3D11.Resource.FromSwapChain<D3D11.Texture2D>(m_SwapChain, 0));
            m_RenderTarget = new D3D11RenderTarget((D3D11Device)m_Device, m_Surface, GraphicsQuality.Low, default(GraphicsAlphaType), false);
        }

        protected override void DisposeInternal()
        {
            ClearSwapChain();
            base.DisposeInternal();
        }

        /// <summary>
        /// Dependents are released before what they wrap: the render target, then the surface over
        /// the back buffer, then the swap chain.
        /// </summary>
        private void ClearSwapChain()
        {
            if (m_RenderTarget != null) {
                m_RenderTarget.Dispose();
                m_RenderTarget = null;
            }

            if (m_Surface != null) {
                m_Surface.Dispose();
                m_Surface = null;
            }

            if (m_SwapChain != null) {
                m_SwapChain.Dispose();
                m_SwapChain = null;
            }
        }

        public override GraphicsRenderTarget GetRenderTarget()
        {
            return m_RenderTarget;
        }

        public override void Present()
        {
            m_SwapChain.Present(0, DXGI.PresentFlags.None);

            // Rebuilding after Present lets the frame just drawn reach the window before the old
            // buffers are released.
            if (m_PendingSize != GraphicsSize.Empty) {
                m_Size = m_PendingSize;
                m_PendingSize = GraphicsSize.Empty;
                CreateSwapChain();
                // The base handler runs a second time here, now with m_Size and the render target
                // already replaced.
                base.OnSizeChanged();
            }
        }

        protected override void OnSizeChanged()
        {
            // GraphicsSize.Empty marks that no resize is pending; any other value is applied by
            // the next Present.
            m_PendingSize = m_Window.ClientSize;
            base.OnSizeChanged();
        }
    }
}
