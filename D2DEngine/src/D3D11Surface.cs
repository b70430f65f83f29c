/*
 * Wraps a Direct3D 11 2D texture as an engine surface, either adopting an existing texture (such
 * as a swap chain back buffer) or building one from surface properties and optional initial pixel
 * data. Both constructors end in Init, which queries the DXGI surface, creates render-target and
 * shader views by surface type, registers each texture, surface and view for disposal and adds the
 * estimated byte size to the device's memory count. Lock and Unlock are used in pairs: Read
 * surfaces map through the device context under its sync lock, other types map through the DXGI
 * surface. Disposal subtracts the same byte count again.
 */
using System;
using System.IO;
using GraphicsEngine;
using D3D11 = SharpDX.Direct3D11;
using DXGI = SharpDX.DXGI;

namespace D2DEngine
{
    public class D3D11Surface : GraphicsSurface
    {
        private D3D11.Texture2D m_Texture;
        protected DXGI.Surface m_Surface;
        private D3D11.RenderTargetView m_RenderView;
        private D3D11.ShaderResourceView m_ShaderView;
        private D3D11Device m_Device;
        private bool m_Proxy = false;
        /// <summary>
        /// Estimated GPU bytes, added to the device in Init and removed in DisposeInternal; it must
        /// not change between the two or the device total drifts.
        /// </summary>
        private long m_MemorySize;

        internal D3D11.RenderTargetView RenderView {
            get { return m_RenderView; }
        }

        internal D3D11.ShaderResourceView ShaderView {
            get { return m_ShaderView; }
        }

        internal D3D11.Texture2D Texture {
            get { return m_Texture; }
        }

        public D3D11Surface(D3D11Device dev, GraphicsSurfaceProperties props, D3D11.Texture2D tx) : base(props)
        {
            // The adopting constructor assumes 4 bytes per pixel and one sample, so 800 by 600
            // counts 1,920,000 bytes; it is set before Init because Init reports it.
            m_MemorySize = props.Size.Width * props.Size.Height * 4;
            Init(dev, tx, props.Type);
            m_Device = dev;
        }

        public D3D11Surface(D3D11Device dev, GraphicsSurfaceProperties props, bool proxy, GraphicsData data) : base(props)
        {
            m_Device = dev;
            m_Proxy = proxy;

            D3D11.Texture2DDescription td = new D3D11.Texture2DDescription();
            td.Width = props.Size.Width;
            td.Height = props.Size.Height;
            td.ArraySize = 1;

            // RenderTarget textures can be drawn to and sampled, SwapChain textures only drawn to,
            // and Read and Write textures are staging textures, which take no bind flags.
            if (props.Type == GraphicsSurfaceType.RenderTarget) {
                td.BindFlags = D3D11.BindFlags.RenderTarget | D3D11.BindFlags.ShaderResource;
            } else if (props.Type == GraphicsSurfaceType.SwapChain) {
                td.BindFlags = D3D11.BindFlags.RenderTarget;
            } else {
                td.BindFlags = 0;
            }

            // Read surfaces are read back by the CPU and Write surfaces are written
            // by it; both need a staging texture, set below.
            if (props.Type == GraphicsSurfaceType.Read) {
                td.CpuAccessFlags = D3D11.CpuAccessFlags.Read;
            } else if (props.Type == GraphicsSurfaceType.Write) {
                td.CpuAccessFlags = D3D11.CpuAccessFlags.Write;
            } else {
                td.CpuAccessFlags = 0;
            }

            td.MipLevels = 1;
            td.OptionFlags = 0;

            // Only the exact Shared flag value counts here; a flags value combining Shared with
            // other bits is not shared.
            if (props.Flags == GraphicsSurfaceFlags.Shared) {
                td.OptionFlags = D3D11.ResourceOptionFlags.Shared;
            }

            if (props.PixelFormat == GraphicsPixelFormat.RGBA64) {
                td.Format = DXGI.Format.R16G16B16A16_UNorm;
            } else {
                td.Format = DXGI.Format.B8G8R8A8_UNorm;
            }

            // Only non-proxy render targets get multisampling from the device's quality mapping;
            // every other surface uses one sample at quality 0.
            if ((props.Type == GraphicsSurfaceType.RenderTarget) & proxy == false) {
                td.SampleDescription = dev.SampleDescriptionFromQuality(td.Format, props.Quality);
            } else {
                td.SampleDescription = new DXGI.SampleDescription(1, 0);
            }

            // Memory is counted only for bound textures, so staging surfaces with no bind flags
            // add zero. For example, 1920 by 1080 RGBA64 with 4 samples gives 1920*1080*8*4 =
            // 66,355,200 bytes.
            if (td.BindFlags != D3D11.BindFlags.None) {
                if (props.PixelFormat == GraphicsPixelFormat.RGBA64) {
                    m_MemorySize = (m_Properties.Size.Width * m_Properties.Size.Height) * 8 * td.SampleDescription.Count;
                } else {
                    m_MemorySize = (m_Properties.Size.Width * m_Properties.Size.Height) * 4 * td.SampleDescription.Count;
                }
            }

            if ((props.Type == GraphicsSurfaceType.Read) | props.Type == GraphicsSurfaceType.Write) {
                td.Usage = D3D11.ResourceUsage.Staging;
            } else {
                td.Usage = D3D11.ResourceUsage.Default;
            }

            D3D11.Texture2D texture = null;

            // With a data pointer the texture is created filled, using data.Stride as the row
            // pitch; with IntPtr.Zero its contents start undefined.
            if (data.Data != IntPtr.Zero) {
                SharpDX.DataRectangle rect = new SharpDX.DataRectangle(data.Data, data.Stride);
                texture = new D3D11.Texture2D(dev.Device, td, new SharpDX.DataRectangle[] {
                    rect
                });
            } else {
                texture = new D3D11.Texture2D(dev.Device, td);
            }

            Init(dev, texture, props.Type);
        }

        private void Init(D3D11Device dev, D3D11.Texture2D tx, GraphicsSurfaceType t)
        {
            m_Texture = tx;
            AddDisp(m_Texture);

            // The DXGI surface is what Lock and Unlock map for every type except Read.
            m_Surface = m_Texture.QueryInterface<DXGI.Surface>();
            AddDisp(m_Surface);

            if ((t == GraphicsSurfaceType.RenderTarget) | t == GraphicsSurfaceType.SwapChain) {
                m_RenderView = new D3D11.RenderTargetView(dev.Device, m_Texture);
                AddDisp(m_RenderView);
            }

            if (t == GraphicsSurfaceType.RenderTarget) {
                m_ShaderView = new D3D11.ShaderResourceView(dev.Device, m_Texture);
                AddDisp(m_ShaderView);
            }

            // For staging surfaces built by the second constructor m_MemorySize is still 0 here,
            // so they add nothing.
            dev.AddMemory(m_MemorySize);

            // The shared handle is kept in m_Handle so another device can open the same texture;
            // as in the constructor, only the exact Shared value matches.
            if (m_Properties.Flags == GraphicsSurfaceFlags.Shared) {
                using (DXGI.Resource r = tx.QueryInterface<DXGI.Resource>()) {
                    m_Handle = r.SharedHandle;
                }
            }
        }

        /// <summary>
        /// Returns a pointer to the first row and sets m_Stride to the row pitch, which can exceed
        /// width times bytes per pixel, so callers must step rows by m_Stride.
        /// </summary>
        public override IntPtr Lock()
        {
            if (m_Properties.Type == GraphicsSurfaceType.Read) {
                // The immediate context is used from more than one thread, so mapping holds its
                // SyncRoot; Unlock takes the same lock for the unmap.
                lock (m_Device.GetContext().SyncRoot) {
                    var box = m_Device.Context.MapSubresource(m_Texture, 0, 0, D3D11.MapMode.Read, D3D11.MapFlags.None, out SharpDX.DataStream ds);
                    m_Stride = box.RowPitch;
                    return box.DataPointer;
                }
            } else {
                SharpDX.DataRectangle box = m_Surface.Map(DXGI.MapFlags.Write);
                m_Stride = box.Pitch;
                return box.DataPointer;
            }
        }

        public override void Unlock()
        {
            if (m_Properties.Type == GraphicsSurfaceType.Read) {
                lock (m_Device.GetContext().SyncRoot) {
                    m_Device.Context.UnmapSubresource(m_Texture, 0);
                }
            } else {
                m_Surface.Unmap();
            }
        }

        public override void ToStream(Stream s)
        {
            WPFHelper.SaveSurfaceToStream(this, s);
        }

        /// <summary>
        /// A failure while adjusting the memory count is ignored so the base disposal still
        /// releases the texture and views.
        /// </summary>
        protected override void DisposeInternal()
        {
            try {
                m_Device.RemoveMemory(m_MemorySize);
            } catch (Exception) {
            }

            base.DisposeInternal();
        }
    }
}
