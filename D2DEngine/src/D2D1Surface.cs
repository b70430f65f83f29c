/*
 * Pairs a Direct3D 11 surface with a Direct2D target bitmap so that Direct2D can render into it.
 * One constructor creates the bitmap over the base class's texture using the requested pixel
 * format. The other wraps an existing bitmap and obtains the texture from its DXGI surface. The
 * bitmap is disposed before the base releases the texture.
 */
using GraphicsEngine;
using D2D1 = SharpDX.Direct2D1;
using D3D11 = SharpDX.Direct3D11;

namespace D2DEngine
{
    public class D2D1Surface : D3D11Surface
    {
        private D2D1.Bitmap1 m_Bitmap;
        internal D2D1.Bitmap1 Bitmap
        {
            get { return m_Bitmap; }
        }
        public D2D1Surface(D2D1Device dev, GraphicsSurfaceProperties props, D2D1.DeviceContext ctx,bool proxy, GraphicsData data)
            : base(dev, props, proxy, data)
        {
            D2D1.BitmapProperties1 p = new D2D1.BitmapProperties1();
            // 96 DPI makes one device-independent pixel equal one texture pixel.
            p.DpiX = 96;
            p.DpiY = 96;
            // Target allows the bitmap to be set as a render target for the device context.
            p.BitmapOptions = D2D1.BitmapOptions.Target;
            // RGBA64 uses 16 bits per channel; every other format uses 8-bit BGRA, and both are
            // premultiplied alpha.
            if (props.PixelFormat == GraphicsPixelFormat.RGBA64)
            {
                p.PixelFormat.Format = SharpDX.DXGI.Format.R16G16B16A16_UNorm;
            }
            else
            {
                p.PixelFormat.Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm;
            }
            p.PixelFormat.AlphaMode = D2D1.AlphaMode.Premultiplied;
            m_Bitmap = new D2D1.Bitmap1(ctx, m_Surface, p);
        }
        /// <summary>
        /// The base receives properties with type None, built from the given size, and the
        /// Texture2D queried from the bitmap's surface.
        /// </summary>
        public D2D1Surface(D2D1Device dev, GraphicsSize sz, D2D1.Bitmap1 b)
            : base(dev, GraphicsSurfaceProperties.Create(sz, GraphicsSurfaceType.None), b.Surface.QueryInterface<D3D11.Texture2D>())
        {
            m_Bitmap = b;
        }
        protected override void DisposeInternal()
        {
            if (m_Bitmap != null)
            {
                m_Bitmap.Dispose();
                m_Bitmap = null;
            }
            base.DisposeInternal();
        }
    }
}
