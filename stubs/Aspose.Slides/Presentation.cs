// Stand-in for Aspose.Slides (not to be used): LibreOffice (through the MSOffice stand-in) turns the presentation
// into PDF, one page a slide, and pdfium (PdfiumViewer stand-in) draws a slide's thumbnail.
using System;
using System.Drawing;
using System.IO;

namespace Aspose.Slides
{
    public class PptException : Exception
    {
        public PptException(string message) : base(message) { }
    }

    public class InvalidPasswordException : PptException
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

    public class PptCorruptFileException : PptException
    {
        public PptCorruptFileException(string message) : base(message) { }
    }

    public class OdpException : PptException
    {
        public OdpException(string message) : base(message) { }
    }

    public class OOXMLException : PptException
    {
        public OOXMLException(string message) : base(message) { }
    }

    public class PptUnsupportedFormatException : PptException
    {
        public PptUnsupportedFormatException(string message) : base(message) { }
    }

    public class PptReadException : PptException
    {
        public PptReadException(string message) : base(message) { }
    }

    public class Presentation : IDisposable
    {
        internal readonly PdfiumViewer.PdfDocument Pdf;

        public Presentation(Stream stream)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var f = File.Create(file))
            {
                stream.CopyTo(f);
            }
            try
            {
                Pdf = Load(file);
            }
            finally
            {
                File.Delete(file);
            }
            Slides = new SlideCollection(this);
        }

        public Presentation(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(file);
            }
            Pdf = Load(file);
            Slides = new SlideCollection(this);
        }

        static PdfiumViewer.PdfDocument Load(string file)
        {
            string pdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                // Each load runs a LibreOffice conversion of the whole file, which Aspose does not
                // need. A missing soffice throws FileNotFoundException, which is an IOException,
                // so it surfaces as PptReadException, while a TimeoutException passes through.
                using (var doc = MSOffice.OfficeApplication.Shared.Open(file))
                {
                    doc.ExportAsPdf(pdfPath);
                }
                using (var s = File.OpenRead(pdfPath))
                {
                    return PdfiumViewer.PdfDocument.Load(s);
                }
            }
            catch (IOException ex)
            {
                throw new PptReadException(ex.Message);
            }
            finally
            {
                if (File.Exists(pdfPath))
                {
                    File.Delete(pdfPath);
                }
            }
        }

        public SlideCollection Slides { get; }

        public void Dispose() => Pdf.Dispose();
    }

    public class SlideCollection
    {
        readonly Presentation presentation;

        internal SlideCollection(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public int Count => presentation.Pdf.PageCount;

        public Slide this[int index] => index >= 0 && index < Count ? new Slide(presentation, index) : throw new IndexOutOfRangeException(nameof(index));
    }

    public class Slide
    {
        readonly Presentation presentation;
        readonly int index;

        internal Slide(Presentation presentation, int index)
        {
            this.presentation = presentation;
            this.index = index;
        }

        /// <summary>The slide at its size in points times the scales, one pixel a point at scale 1.</summary>
        public Bitmap GetThumbnail(float scaleX, float scaleY)
        {
            return (Bitmap)presentation.Pdf.Render(index, 72 * scaleX, 72 * scaleY, PdfiumViewer.PdfRenderFlags.CorrectFromDpi);
        }
    }
}

namespace Aspose.Slides.Export
{
    /// <summary>The formats a presentation saves to (the namespace 005 imports).</summary>
    public enum SaveFormat
    {
        /// <summary>
        /// Only Pdf is defined and Presentation here has no Save method, whereas Aspose's
        /// SaveFormat lists many formats.
        /// </summary>
        Pdf
    }
}
