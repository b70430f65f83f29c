/*
 * Creates and owns a Direct3D 11 device. The constructor picks a DXGI adapter, trying a name from
 * an ini profile first and then fixed substrings of adapter descriptions. It creates the device at
 * feature level 10.1, or at the adapter's supported level if that fails, lowers quality in some
 * cases, and then builds the D3D11Context wrapper through the overridable CreateContext. Resources
 * are created against m_Device, and their sizes are tallied in MemoryUsage. High-quality render
 * targets are pooled by size and pixel format under a reference count, and DisposeInternal
 * releases everything built on the device before the device itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Microsoft.VisualBasic.CompilerServices;
namespace D2DEngine
{
	public abstract class D3D11Device : Win32Device
{
		/// <summary>
		/// Format64 is the DXGI format value that OpenShared reports as RGBA64; a shared texture in
		/// any other format is reported as BGRA.
		/// </summary>
		public const int Format = 87;

		public const int Format64 = 11;

		protected SharpDX.Direct3D11.Device m_Device;

		private SharpDX.Direct3D11.DeviceContext m_Context;

		protected D3D11Context m_DContext;

		/// <summary>
		/// Pool of shared High-quality render targets, looked up by size and pixel format and kept
		/// alive by each target's ReferenceCount.
		/// </summary>
		private List<D3D11RenderTarget> m_HQRenderTargets;

		/// <summary>
		/// Running byte total changed through AddMemory and RemoveMemory and exposed as
		/// MemoryUsage.
		/// </summary>
		private long m_Memory;

		/// <summary>
		/// Counter shared by all devices in the process; the constructor increments it atomically
		/// and stores the new value in m_InstanceCount, so the first device created gets 1.
		/// </summary>
		private static int m_DeviceCount;

		private int m_InstanceCount;

		public const int MaxWidth = 8192;

		public const int MaxHeight = 8192;

		/// <summary>
		/// Created in the constructor for adapter enumeration and released in the finalizer, not in
		/// DisposeInternal.
		/// </summary>
		internal SharpDX.DXGI.Factory1 factory1;

		public long MemoryUsage => m_Memory;

		internal SharpDX.Direct3D11.DeviceContext Context => m_Context;

		internal SharpDX.Direct3D11.Device Device => m_Device;

		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
		private static extern long GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

		~D3D11Device()
		{
			if (factory1 is not null)
			{
				factory1.Dispose();
				factory1 = null;
			}
		}

		internal void AddMemory(long m)
		{
			// Non-positive amounts are ignored; Interlocked.Add keeps updates from different
			// threads from overwriting each other.
			if (m > 0)
			{
				Interlocked.Add(ref m_Memory, m);
			}
		}

		internal void RemoveMemory(long m)
		{
			// Callers must pass the same amount they added earlier, or MemoryUsage drifts.
			if (m > 0)
			{
				Interlocked.Add(ref m_Memory, -m);
			}
		}

		/// <summary>
		/// Returns a pooled High-quality target that matches both size and pixel format, and
		/// creates and pools one when none matches; each call adds one reference, which the caller
		/// must give back through ReturnHQRenderTarget.
		/// </summary>
		internal D3D11RenderTarget GetHQRenderTarget(GraphicsEngine.GraphicsSize sz, GraphicsEngine.GraphicsPixelFormat p)
		{
			D3D11RenderTarget renderTarget = null;
			foreach (D3D11RenderTarget candidate in m_HQRenderTargets)
			{
				// This is a linear search where the first match wins, so all callers asking for
				// the same size and format share one target; the non-short-circuit & evaluates
				// both comparisons.
				if (candidate.Surface.Size == sz & candidate.Surface.Properties.PixelFormat == p)
				{
					renderTarget = candidate;
					break;
				}
			}
			if (renderTarget is null)
			{
				// A new pool entry is always High quality with straight alpha, whatever the
				// requesting target uses.
				GraphicsEngine.GraphicsRenderTargetProperties props = default(GraphicsEngine.GraphicsRenderTargetProperties);
				props.Quality = GraphicsEngine.GraphicsQuality.High;
				props.PixelFormat = p;
				props.Size = sz;
				props.AlphaType = GraphicsEngine.GraphicsAlphaType.Straight;
				renderTarget = (D3D11RenderTarget)m_DContext.CreateRenderTargetInternal(props, false);
				m_HQRenderTargets.Add(renderTarget);
			}
			// A fresh target starts at zero, so after this line its count equals the number of
			// outstanding borrowers.
			renderTarget.ReferenceCount++;
			return renderTarget;
		}

		internal void ReturnHQRenderTarget(D3D11RenderTarget rt)
		{
			// Each call must pair with one GetHQRenderTarget call; when the last borrower returns
			// the target, it is disposed and dropped from the pool, so a later request for the
			// same size and format builds a new one.
			rt.ReferenceCount--;
			if (rt.ReferenceCount <= 0)
			{
				rt.Dispose();
				m_HQRenderTargets.Remove(rt);
			}
		}

		/// <summary>
		/// Treats the bytes as UTF-8 HLSL source and compiles the named entry point for the vs_4_0
		/// profile; the compiled bytecode is stored in Tag so it stays reachable from the shader
		/// object.
		/// </summary>
		internal SharpDX.Direct3D11.VertexShader CompileVertexShader(byte[] b, string entryPoint)
		{
			SharpDX.D3DCompiler.ShaderBytecode shaderBytecode = SharpDX.D3DCompiler.ShaderBytecode.Compile(System.Text.Encoding.UTF8.GetString(b), entryPoint, "vs_4_0");
			SharpDX.Direct3D11.VertexShader vertexShader = new SharpDX.Direct3D11.VertexShader(m_Device, shaderBytecode);
			vertexShader.Tag = shaderBytecode;
			return vertexShader;
		}

		/// <summary>
		/// Works the same way as CompileVertexShader, but uses the ps_4_0 pixel shader profile.
		/// </summary>
		internal SharpDX.Direct3D11.PixelShader CompilePixelShader(byte[] b, string entryPoint)
		{
			SharpDX.D3DCompiler.ShaderBytecode shaderBytecode = SharpDX.D3DCompiler.ShaderBytecode.Compile(System.Text.Encoding.UTF8.GetString(b), entryPoint, "ps_4_0");
			SharpDX.Direct3D11.PixelShader pixelShader = new SharpDX.Direct3D11.PixelShader(m_Device, shaderBytecode);
			pixelShader.Tag = shaderBytecode;
			return pixelShader;
		}

		public D3D11Device(GraphicsEngine.GraphicsRational fps, bool warp)
			: base(fps)
		{
			m_HQRenderTargets = new List<D3D11RenderTarget>();
			m_Memory = 0L;
			m_InstanceCount = 0;
			m_InstanceCount = Interlocked.Increment(ref m_DeviceCount);
			Winmm.timeBeginPeriod(1u);
			// The hardware driver is used unless warp is requested; the WARP software rasterizer
			// also forces Low quality.
			SharpDX.Direct3D.DriverType driverType = SharpDX.Direct3D.DriverType.Hardware;
			if (warp)
			{
				driverType = SharpDX.Direct3D.DriverType.Warp;
				m_Quality = GraphicsEngine.GraphicsQuality.Low;
				GraphicsEngine.GraphicsLogging.WriteWarning("CPU Rendering Enabled", "DeviceNew");
			}
			SharpDX.Direct3D.FeatureLevel level = default(SharpDX.Direct3D.FeatureLevel);
			try
			{
				factory1 = new SharpDX.DXGI.Factory1();
				SharpDX.DXGI.Adapter adapter = null;
				int adapterCount = factory1.GetAdapterCount();
				List<SharpDX.DXGI.Adapter> adapters = new List<SharpDX.DXGI.Adapter>();
				for (int i = 0; i < adapterCount; i++)
				{
					adapters.Add(factory1.GetAdapter(i));
				}
				// An optional ini profile under the user's application-data folder can name the
				// adapter to use; a missing file, an empty AdapterName or a name that matches no
				// adapter description exactly falls through to the substring search.
				string profilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "sinsamlib", "virtual_device", "vd_profile.ini");
				if (System.IO.File.Exists(profilePath))
				{
					string adapterName = GetValue("UserData", "AdapterName", "", profilePath);
					if (!string.IsNullOrEmpty(adapterName))
					{
						IEnumerable<SharpDX.DXGI.Adapter> namedAdapters = System.Linq.Enumerable.Where(adapters, (SharpDX.DXGI.Adapter a) => a.Description.Description == adapterName);
						if (namedAdapters != null && System.Linq.Enumerable.Count(namedAdapters) > 0)
						{
							// If several adapters share the same description, the first in
							// enumeration order is chosen.
							adapter = System.Linq.Enumerable.First(namedAdapters);
						}
					}
				}
				if (adapter is null)
				{
					// Descriptions are lower-cased before matching, and a null description counts
					// as no match; the three substrings are tried in this order, each taking its
					// first matching adapter, and if none matches, adapter stays null and the
					// device is created on the default adapter for driverType.
					IEnumerable<SharpDX.DXGI.Adapter> nvidiaAdapters = adapters.Where((SharpDX.DXGI.Adapter a) => a.Description.Description?.ToLower()?.Contains("nvidia") ?? false);
					IEnumerable<SharpDX.DXGI.Adapter> intelAdapters = adapters.Where((SharpDX.DXGI.Adapter a) => a.Description.Description?.ToLower()?.Contains("intel") ?? false);
					IEnumerable<SharpDX.DXGI.Adapter> amdAdapters = adapters.Where((SharpDX.DXGI.Adapter a) => a.Description.Description?.ToLower()?.Contains("amd") ?? false);
					if (nvidiaAdapters.Count() > 0)
					{
						adapter = nvidiaAdapters.First();
					}
					else if (intelAdapters.Count() > 0)
					{
						adapter = intelAdapters.First();
					}
					else if (amdAdapters.Count() > 0)
					{
						adapter = amdAdapters.First();
					}
				}
				// The first attempt requests exactly feature level 10.1; if creation throws, the
				// catch asks which level the adapter (or the default adapter) supports and retries
				// once at that level.
				level = SharpDX.Direct3D.FeatureLevel.Level_10_1;
				try
				{
					if (adapter is null)
					{
						m_Device = new SharpDX.Direct3D11.Device(driverType, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new SharpDX.Direct3D.FeatureLevel[1] { level });
					}
					else
					{
						m_Device = new SharpDX.Direct3D11.Device(adapter, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new SharpDX.Direct3D.FeatureLevel[1] { level });
					}
				}
				catch
				{
					if (adapter is null)
					{
						level = SharpDX.Direct3D11.Device.GetSupportedFeatureLevel();
						m_Device = new SharpDX.Direct3D11.Device(driverType, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new SharpDX.Direct3D.FeatureLevel[1] { level });
					}
					else
					{
						level = SharpDX.Direct3D11.Device.GetSupportedFeatureLevel(adapter);
						m_Device = new SharpDX.Direct3D11.Device(adapter, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, new SharpDX.Direct3D.FeatureLevel[1] { level });
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in adapter lookup or in either creation attempt lands here and is
				// rethrown as a GraphicsException whose message quotes level as it was last
				// assigned.
				ProjectData.SetProjectError(ex);
				throw new GraphicsEngine.GraphicsException("显卡不支持字幕编辑器，需要支持DirectX " + level.ToString() + "或以上的显卡。");
			}
			// Reads back the adapter the device actually runs on, which is known only after
			// creation when adapter was null, and logs its description.
			using (SharpDX.DXGI.Device device = m_Device.QueryInterface<SharpDX.DXGI.Device>())
			{
				using SharpDX.DXGI.Adapter deviceAdapter = device.Adapter;
				string description = deviceAdapter.Description.Description;
				if (!string.IsNullOrEmpty(description))
				{
					GraphicsEngine.GraphicsLogging.WriteInfo("Graphics Device Selected: " + description, "DeviceNew");
					// The same substring used for the second adapter preference also forces Low
					// quality, applied however the adapter was chosen.
					if (description.ToLower().Contains("intel"))
					{
						m_Quality = GraphicsEngine.GraphicsQuality.Low;
						GraphicsEngine.GraphicsLogging.WriteWarning("Intel Graphics Mode Enabled", "DeviceNew");
					}
				}
			}
			// CreateContext runs last, so the wrapper it builds, including one from a subclass
			// override, receives a device whose m_Device and Context are already set.
			m_Context = m_Device.ImmediateContext;
			CreateContext();
		}

		public static string GetValue(string node, string key, string keyValue, string filePath)
		{
			// Values are read into a 1024-character buffer, so longer values are truncated; when
			// the key or file is missing, the Win32 call copies keyValue, the default, into the
			// buffer.
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(1024);
			GetPrivateProfileString(node, key, keyValue, stringBuilder, 1024, filePath);
			return Convert.ToString(stringBuilder);
		}

		public static void SetValue(string node, string key, string keyValue, string filePath)
		{
			WritePrivateProfileString(node, key, keyValue, filePath);
		}

		protected virtual void CreateContext()
		{
			m_DContext = new D3D11Context(this);
		}

		public GraphicsEngine.GraphicsSurface OpenShared(IntPtr handle)
		{
			// Opens a texture shared through its handle; only width, height and format are read
			// from its description, and the new surface takes the opened texture as its backing.
			SharpDX.Direct3D11.Texture2D texture2D = m_Device.OpenSharedResource<SharpDX.Direct3D11.Texture2D>(handle);
			SharpDX.Direct3D11.Texture2DDescription description = texture2D.Description;
			GraphicsEngine.GraphicsSurfaceProperties props = default(GraphicsEngine.GraphicsSurfaceProperties);
			props.PixelFormat = GraphicsEngine.GraphicsPixelFormat.BGRA;
			props.Size = new GraphicsEngine.GraphicsSize(description.Width, description.Height);
			if (description.Format == (SharpDX.DXGI.Format)Format64)
			{
				props.PixelFormat = GraphicsEngine.GraphicsPixelFormat.RGBA64;
			}
			return new D3D11Surface(this, props, texture2D);
		}

		public override object OpenShared2(IntPtr handle)
		{
			return OpenShared(handle);
		}

		public override GraphicsEngine.GraphicsSurface CreateSurface(GraphicsEngine.GraphicsSurfaceProperties props)
		{
			// Public creation always takes the proxy path; CreateSurfaceInternal lets callers
			// choose.
			return CreateSurfaceInternal(props, proxy: true);
		}

		public virtual GraphicsEngine.GraphicsSurface CreateSurfaceInternal(GraphicsEngine.GraphicsSurfaceProperties props, bool proxy)
		{
			return new D3D11Surface(this, props, proxy, new GraphicsEngine.GraphicsData());
		}

		protected override void DisposeInternal()
		{
			// Release runs from objects built on the device (pooled targets, the context wrapper,
			// the immediate context) to the device itself, then the base class; pooled targets are
			// disposed whatever their ReferenceCount.
			if (m_HQRenderTargets != null)
			{
				foreach (D3D11RenderTarget renderTarget in m_HQRenderTargets)
				{
					renderTarget.Dispose();
				}
				m_HQRenderTargets.Clear();
			}
			if (m_DContext is not null)
			{
				m_DContext.Dispose();
				m_DContext = null;
			}
			if (m_Context is not null)
			{
				m_Context.Dispose();
				m_Context = null;
			}
			if (m_Device is not null)
			{
				m_Device.Dispose();
				m_Device = null;
			}
			base.DisposeInternal();
		}

		public override GraphicsEngine.GraphicsTransformResource CreateTransform(GraphicsEngine.GraphicsTransformProperties props)
		{
			return new D3D11Transform(props);
		}

		/// <summary>
		/// For High quality, returns the highest sample count from 8 down to 1 that the device
		/// supports for fmt. Quality index 0 is always used. Any other quality gets a single
		/// sample.
		/// </summary>
		public SharpDX.DXGI.SampleDescription SampleDescriptionFromQuality(SharpDX.DXGI.Format fmt, GraphicsEngine.GraphicsQuality q)
		{
			if (q == GraphicsEngine.GraphicsQuality.High)
			{
				int sampleCount = 8;
				// Every count from 8 down to 1 is tried, not only powers of two; for example, if
				// CheckMultisampleQualityLevels reports 0 for 8 through 5 and 1 for 4, the result
				// is 4 samples at quality 0, and that choice is logged.
				while (sampleCount >= 1)
				{
					int qualityLevels = m_Device.CheckMultisampleQualityLevels(fmt, sampleCount);
					if (qualityLevels > 0)
					{
						GraphicsEngine.GraphicsLogging.WriteInfo(fmt.ToString() + " " + Conversions.ToString(sampleCount) + " " + Conversions.ToString(qualityLevels), "SampleQuality");
						return new SharpDX.DXGI.SampleDescription(sampleCount, 0);
					}
					sampleCount += -1;
				}
			}
			return new SharpDX.DXGI.SampleDescription(1, 0);
		}

		public override GraphicsEngine.GraphicsContext GetContext()
		{
			return m_DContext;
		}

		public override GraphicsEngine.GraphicsBitmapResource CreateBitmap(string filename)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsVertexBufferResource CreateVertexBuffer(GraphicsEngine.GraphicsVertexDescription v)
		{
			return new D3D11VertexBuffer(this, v);
		}

		public override GraphicsEngine.GraphicsText CreateText(GraphicsEngine.GraphicsTextProperties props)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsBrushResource CreateBrush(GraphicsEngine.GraphicsBrushProperties props)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsSwapChain CreateSwapChain(GraphicsEngine.GraphicsWindow w)
		{
			// The window must be an HwndWindow; any other GraphicsWindow fails the cast with
			// InvalidCastException.
			return new D3D11SwapChain(this, (HwndWindow)w);
		}

		public override GraphicsEngine.GraphicsStrokeStyleResource CreateStrokeStyle(GraphicsEngine.GraphicsStrokeStyleProperties props)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsEffectResource CreateEffect(GraphicsEngine.GraphicsEffectProperties props)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsBitmapResource CreateBitmap(GraphicsEngine.GraphicsSurface s)
		{
			return null;
		}

		public override string[] GetFontFamilyNames()
		{
			return new string[0];
		}

		public override GraphicsEngine.GraphicsEffectSurface CreateEffectsSurface(GraphicsEngine.GraphicsSurface s)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsBitmapResource CreateBitmap(string filename, System.IO.Stream m)
		{
			return null;
		}

		public override GraphicsEngine.GraphicsVertexDescription CreateTextVertex(GraphicsEngine.GraphicsTextPropertiesBase props, string text)
		{
			return null;
		}
}
}
