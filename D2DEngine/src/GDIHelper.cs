/*
 * Moves pixels between engine surfaces or raw data and 32-bit ARGB GDI+ bitmaps by copying row by
 * row between their locked memory. It also converts colours between float components in 0..1 and
 * byte channels in 0..255.
 */
using D2DEngine;
using GraphicsEngine;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace D2DEngine
{
    /// <summary>
    /// GDI帮助类型.
    /// </summary>
    public class GDIHelper
    {
        /// <summary>
        /// 表面转为位图.
        /// </summary>
        /// <param name="s">表面.</param>
        /// <returns>GDI位图.</returns>
        public static Bitmap ToBitmap(GraphicsSurface s)
        {
            // The new bitmap is the surface's size and belongs to the caller, who must dispose it.
            Bitmap bmp = new Bitmap(s.Size.Width, s.Size.Height, PixelFormat.Format32bppArgb);
            ToBitmap(s, bmp, Point.Empty);
            return bmp;
        }

        /// <summary>
        /// 转为位图.
        /// </summary>
        /// <param name="s">表面.</param>
        /// <param name="bmp">位图.</param>
        /// <param name="dst">位置.</param>
        public static void ToBitmap(GraphicsSurface s, Bitmap bmp, Point dst)
        {
            // The surface stays locked for the whole copy, and finally unlocks it even if LockBits
            // throws.
            IntPtr p = s.Lock();
            try
            {
                // Only the region at dst with the surface's size is locked, and it must lie inside
                // bmp or LockBits throws.
                BitmapData data = bmp.LockBits(new Rectangle(dst, new Size(s.Size.Width, s.Size.Height)), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                // s.Stride is read after Lock, which sets it for a GDISurface. The width is in
                // bytes, four per pixel: 100 pixels give 400 bytes per row.
                StrideCopy(p, s.Stride, data.Scan0, data.Stride, new Size(s.Size.Width*4, s.Size.Height));
                bmp.UnlockBits(data);
            }
            finally
            {
                s.Unlock();
            }
        }

        /// <summary>
        /// 带步长的拷贝.
        /// </summary>
        /// <param name="src">源.</param>
        /// <param name="srcStride">源步长.</param>
        /// <param name="dst">目标.</param>
        /// <param name="dstStride">目标步长.</param>
        /// <param name="sz">尺寸.</param>
        public static void StrideCopy(IntPtr src, int srcStride, IntPtr dst, int dstStride, Size sz)
        {
            // Copying row by row lets the two strides differ, for example 416 bytes of source
            // pitch against 400 in the destination.
            for (int i = 0; i < sz.Height; i++)
            {
                // Each pass copies one row of sz.Width bytes; Convert.ToUInt32 throws
                // OverflowException for a negative width.
                Kernel32.CopyMemory(dst, src, Convert.ToUInt32(sz.Width));
                // Each pointer moves by its own stride using 64-bit arithmetic.
                src = new IntPtr(src.ToInt64() + srcStride);
                dst = new IntPtr(dst.ToInt64() + dstStride);
            }
        }

        /// <summary>
        /// 数据转为位图.
        /// </summary>
        /// <param name="d">数据.</param>
        /// <returns>GDI位图.</returns>
        public static Bitmap ToBitmap(GraphicsData d)
        {
            // No lock is taken on d, so d.Data must stay valid while rows are copied.
            Bitmap bmp = new Bitmap(d.Size.Width, d.Size.Height, PixelFormat.Format32bppArgb);
            BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, new Size(d.Size.Width, d.Size.Height)), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            StrideCopy(d.Data, d.Stride, data.Scan0, data.Stride, new Size(d.Size.Width * 4, d.Size.Height));
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>
        /// Convert GDI+ Color to DirectXColor.
        /// </summary>
        /// <param name="c">GDI+ Color.</param>
        /// <returns>DirectXColor.</returns>
        public static ColorF FromColor(Color c)
        {
            ColorF color = new ColorF();
            // Each byte channel is scaled into 0..1: 128 becomes about 0.502.
            color.R = c.R;
            color.R /= 255f;
            color.G = c.G;
            color.G /= 255f;
            color.B = c.B;
            color.B /= 255f;
            color.A = c.A;
            color.A /= 255f;
            return color;
        }

        /// <summary>
        /// Convert DirectXColor to GDI+ Color.
        /// </summary>
        /// <param name="f">DirectXColor.</param>
        /// <returns>Color.</returns>
        public static Color ToColor( ColorF f)
        {
            // Only values above 1 are clamped. A negative component gives a negative byte, and
            // Color.FromArgb throws ArgumentException for it.
            if (f.R > 1)
            {
                f.R = 1;
            }
            if (f.G > 1)
            {
                f.G = 1;
            }
            if (f.B > 1)
            {
                f.B = 1;
            }
            if (f.A > 1)
            {
                f.A = 1;
            }
            // Channels are scaled by 255 with banker's rounding: 0.5 becomes round(127.5) = 128.
            return Color.FromArgb(checked((int)Math.Round(f.A * 255)), checked((int)Math.Round(f.R * 255)), checked((int)Math.Round(f.G * 255)), checked((int)Math.Round(f.B * 255)));
        }
    }
}
