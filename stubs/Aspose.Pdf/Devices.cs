// Stand-in for Aspose.Pdf.Devices (not to be used): a page rendered by pdfium at the device's resolution and
// saved in the device's image format.
using System.Drawing.Imaging;

namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        public Resolution(int value)
        {
            X = value;
            Y = value;
        }

        public int X { get; }

        public int Y { get; }
    }

    public abstract class ImageDevice
    {
        readonly Resolution resolution;
        readonly ImageFormat format;

        protected ImageDevice(Resolution resolution, ImageFormat format)
        {
            this.resolution = resolution;
            this.format = format;
        }

        public virtual void Process(Page page, string outputFileName)
        {
            using (var image = page.Document.Pdf.Render(page.Number - 1, resolution.X, resolution.Y, PdfiumViewer.PdfRenderFlags.CorrectFromDpi))
            {
                image.Save(outputFileName, format);
            }
        }
    }

    public class PngDevice : ImageDevice
    {
        public PngDevice(Resolution resolution) : base(resolution, ImageFormat.Png)
        {
        }
    }

    public class BmpDevice : ImageDevice
    {
        public BmpDevice(Resolution resolution) : base(resolution, ImageFormat.Bmp)
        {
        }
    }

    public class JpegDevice : ImageDevice
    {
        public JpegDevice(Resolution resolution) : base(resolution, ImageFormat.Jpeg)
        {
        }
    }
}
