// Stand-in for PdfiumViewer's PdfDocument (PdfiumViewer is not served): loads a PDF into the native pdfium
// (bblanchon.PDFium.Linux) and renders a page into a System.Drawing bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        /// <summary>The dpi values give the image size: a page of w points becomes w * dpi / 72 pixels.</summary>
        CorrectFromDpi = 0x1000,
    }

    public class PdfDocument : IDisposable
    {
        IntPtr doc;
        IntPtr data;

        PdfDocument(IntPtr doc, IntPtr data)
        {
            this.doc = doc;
            this.data = data;
        }

        public static PdfDocument Load(string path)
        {
            NativeMethods.EnsureInitialized();
            lock (NativeMethods.Lock)
            {
                IntPtr doc = NativeMethods.FPDF_LoadDocument(Encoding.UTF8.GetBytes(path + "\0"), null);
                if (doc == IntPtr.Zero)
                {
                    throw new IOException("pdfium could not load " + path + " (error " + NativeMethods.FPDF_GetLastError() + ")");
                }
                return new PdfDocument(doc, IntPtr.Zero);
            }
        }

        public static PdfDocument Load(Stream stream)
        {
            NativeMethods.EnsureInitialized();
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] bytes = ms.ToArray();
            // pdfium reads the document from this memory until it is closed.
            IntPtr data = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, data, bytes.Length);
            lock (NativeMethods.Lock)
            {
                IntPtr doc = NativeMethods.FPDF_LoadMemDocument(data, bytes.Length, null);
                if (doc == IntPtr.Zero)
                {
                    uint error = NativeMethods.FPDF_GetLastError();
                    Marshal.FreeHGlobal(data);
                    throw new IOException("pdfium could not load the stream (error " + error + ")");
                }
                return new PdfDocument(doc, data);
            }
        }

        public int PageCount
        {
            get
            {
                lock (NativeMethods.Lock)
                {
                    return NativeMethods.FPDF_GetPageCount(Handle);
                }
            }
        }

        IntPtr Handle => doc != IntPtr.Zero ? doc : throw new ObjectDisposedException(nameof(PdfDocument));

        /// <summary>Renders page (0-based) on white, at the page's size in points times dpi / 72.</summary>
        public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            lock (NativeMethods.Lock)
            {
                IntPtr p = NativeMethods.FPDF_LoadPage(Handle, page);
                if (p == IntPtr.Zero)
                {
                    throw new ArgumentOutOfRangeException(nameof(page));
                }
                try
                {
                    double scaleX = (flags & PdfRenderFlags.CorrectFromDpi) != 0 ? dpiX / 72.0 : 96.0 / 72.0;
                    double scaleY = (flags & PdfRenderFlags.CorrectFromDpi) != 0 ? dpiY / 72.0 : 96.0 / 72.0;
                    int width = Math.Max(1, (int)Math.Round(NativeMethods.FPDF_GetPageWidth(p) * scaleX));
                    int height = Math.Max(1, (int)Math.Round(NativeMethods.FPDF_GetPageHeight(p) * scaleY));
                    var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                    bitmap.SetResolution(dpiX, dpiY);
                    BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    try
                    {
                        IntPtr target = NativeMethods.FPDFBitmap_CreateEx(width, height, NativeMethods.FPDFBitmap_BGRA, bits.Scan0, bits.Stride);
                        NativeMethods.FPDFBitmap_FillRect(target, 0, 0, width, height, 0xFFFFFFFF);
                        NativeMethods.FPDF_RenderPageBitmap(target, p, 0, 0, width, height, 0, NativeMethods.FPDF_ANNOT);
                        NativeMethods.FPDFBitmap_Destroy(target);
                    }
                    finally
                    {
                        bitmap.UnlockBits(bits);
                    }
                    return bitmap;
                }
                finally
                {
                    NativeMethods.FPDF_ClosePage(p);
                }
            }
        }

        public void Dispose()
        {
            lock (NativeMethods.Lock)
            {
                if (doc != IntPtr.Zero)
                {
                    NativeMethods.FPDF_CloseDocument(doc);
                    doc = IntPtr.Zero;
                }
                if (data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(data);
                    data = IntPtr.Zero;
                }
            }
        }
    }
}
