using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// Image decoding and PNG encoding for the Direct2D device through WPF imaging. Surfaces hold
    /// premultiplied BGRA pixels.
    /// </summary>
    internal static class WPFHelper
    {
        /// <summary>
        /// Decodes any image WPF reads; an undecodable stream gives null.
        /// </summary>
        public static GraphicsSurface CreateSurfaceFromStream(D2D1Device dev, Stream s)
        {
            BitmapSource b;
            try
            {
                b = BitmapFrame.Create(s, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
            catch (Exception ex)
            {
                GraphicsLogging.WriteError(ex, "CreateSurfaceFromStream");
                return null;
            }
            return CreateSurfaceFromBitmapSource(dev, b, 0);
        }

        /// <summary>
        /// The stride is the row pitch of a premultiplied BGRA source; any other format is
        /// converted first, with rows of width * 4 bytes.
        /// </summary>
        public static GraphicsSurface CreateSurfaceFromBitmapSource(D2D1Device dev, BitmapSource b, int stride)
        {
            if (b.Format != PixelFormats.Pbgra32 || stride < b.PixelWidth * 4)
            {
                if (b.Format != PixelFormats.Pbgra32)
                    b = new FormatConvertedBitmap(b, PixelFormats.Pbgra32, null, 0);
                stride = b.PixelWidth * 4;
            }
            byte[] pixels = new byte[stride * b.PixelHeight];
            b.CopyPixels(pixels, stride, 0);
            GCHandle h = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                return CreateSurfaceFromIntPtr(dev, h.AddrOfPinnedObject(), b.PixelWidth, b.PixelHeight, stride);
            }
            finally
            {
                h.Free();
            }
        }

        /// <summary>
        /// The pixels are copied into the new surface, so the memory may be freed afterwards.
        /// </summary>
        public static GraphicsSurface CreateSurfaceFromIntPtr(D2D1Device dev, IntPtr p, int w, int h, int stride)
        {
            GraphicsData data = new GraphicsData();
            data.Data = p;
            data.Size = new GraphicsSize(w, h);
            data.Stride = stride;
            return dev.CreateSurfaceFromData(GraphicsSurfaceProperties.Create(new GraphicsSize(w, h), GraphicsSurfaceType.RenderTarget), data);
        }

        /// <summary>
        /// The surface must be readable by the CPU (GraphicsSurfaceType.Read).
        /// </summary>
        public static void SaveSurfaceToStream(D3D11Surface surface, Stream s)
        {
            IntPtr p = surface.Lock();
            try
            {
                BitmapSource b = BitmapSource.Create(surface.Size.Width, surface.Size.Height, 96, 96, PixelFormats.Pbgra32, null, p, surface.Stride * surface.Size.Height, surface.Stride);
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(b));
                enc.Save(s);
            }
            finally
            {
                surface.Unlock();
            }
        }
    }
}
