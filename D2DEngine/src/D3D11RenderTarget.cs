/*
 * Render target over a D3D11Surface that either owns a depth-stencil buffer or borrows a pooled
 * High-quality target from its device. Any quality other than High forces the owning path. In that
 * path, the depth buffer's sample count follows the device's multisample choice, and its estimated
 * size is added to the device's memory total. A High-quality proxy skips the depth buffer and
 * borrows a shared target of the same size and pixel format, which DisposeInternal hands back.
 */
namespace D2DEngine;

public class D3D11RenderTarget : GraphicsEngine.GraphicsRenderTarget
{
	private D3D11Device m_Device;

	private SharpDX.Direct3D11.Texture2D m_DepthBuffer;

	private SharpDX.Direct3D11.DepthStencilView m_DepthView;

	private bool m_Proxy;

	private D3D11RenderTarget m_MultiSampleRenderTarget;

	internal int ReferenceCount;

	private long m_DepthMemory;

	internal SharpDX.Direct3D11.DepthStencilView DepthView => m_DepthView;

	public bool Proxy => m_Proxy;

	internal D3D11RenderTarget MultiSampleRenderTarget => m_MultiSampleRenderTarget;

	public D3D11RenderTarget(D3D11Device dev, D3D11Surface s, GraphicsEngine.GraphicsQuality q, GraphicsEngine.GraphicsAlphaType alphaType, bool proxy)
		: base(s, q, alphaType)
	{
		ReferenceCount = 0;
		m_DepthMemory = 0L;
		// Only High quality can be a proxy. Lower qualities always get their own depth buffer.
		if (q != GraphicsEngine.GraphicsQuality.High)
		{
			proxy = false;
		}
		m_Proxy = proxy;
		m_Device = dev;
		if (!proxy)
		{
			D3D11RenderTarget d3D11RenderTarget = this;
			SharpDX.Direct3D11.Texture2DDescription desc = new SharpDX.Direct3D11.Texture2DDescription
			{
				Width = s.Size.Width,
				Height = s.Size.Height,
				MipLevels = 1,
				ArraySize = 1,
				Format = SharpDX.DXGI.Format.D24_UNorm_S8_UInt
			};
			desc.SampleDescription = ((!proxy) ? dev.SampleDescriptionFromQuality(desc.Format, q) : dev.SampleDescriptionFromQuality(desc.Format, GraphicsEngine.GraphicsQuality.Low));
			checked
			{
				// The estimate is four bytes per depth-stencil texel times the sample count,
				// computed under checked so overflow throws; for example, 1920×1080 with 4 samples
				// gives 33,177,600 bytes.
				m_DepthMemory = (long)s.Size.Width * (long)s.Size.Height * 4 * desc.SampleDescription.Count;
				desc.Usage = SharpDX.Direct3D11.ResourceUsage.Default;
				desc.BindFlags = SharpDX.Direct3D11.BindFlags.DepthStencil;
				desc.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None;
				desc.OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None;
				m_DepthBuffer = new SharpDX.Direct3D11.Texture2D(m_Device.Device, desc);
				// The view is multisampled exactly when the buffer has more than one sample, and
				// the Texture1D member sets mip slice 0.
				SharpDX.Direct3D11.DepthStencilViewDescription description = new SharpDX.Direct3D11.DepthStencilViewDescription
				{
					Format = desc.Format,
					Dimension = (desc.SampleDescription.Count > 1) ? SharpDX.Direct3D11.DepthStencilViewDimension.Texture2DMultisampled : SharpDX.Direct3D11.DepthStencilViewDimension.Texture2D,
					Texture1D = new SharpDX.Direct3D11.DepthStencilViewDescription.Texture1DResource
					{
						MipSlice = 0
					}
				};
				d3D11RenderTarget.m_DepthView = new SharpDX.Direct3D11.DepthStencilView(m_Device.Device, m_DepthBuffer, description);
				AddDisp(m_DepthBuffer);
				AddDisp(m_DepthView);
				m_Device.AddMemory(m_DepthMemory);
				return;
			}
		}
		// Only proxies reach this line, because the owning path returns early.
		m_MultiSampleRenderTarget = dev.GetHQRenderTarget(s.Size, s.Properties.PixelFormat);
	}

	protected override void DisposeInternal()
	{
		// Exactly one cleanup path applies to each target: proxies return their pooled target, and
		// owners subtract the depth memory added in the constructor.
		if (m_MultiSampleRenderTarget is not null)
		{
			m_Device.ReturnHQRenderTarget(m_MultiSampleRenderTarget);
			m_MultiSampleRenderTarget = null;
		}
		else
		{
			m_Device.RemoveMemory(m_DepthMemory);
		}
		base.DisposeInternal();
	}
}
