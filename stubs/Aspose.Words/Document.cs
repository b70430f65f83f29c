// Stand-in for Aspose.Words (not to be used): LibreOffice (through the MSOffice stand-in) lays the document out
// as PDF, pdfium (PdfiumViewer stand-in) renders its pages. The paper size is kept but not applied: the layout
// follows the document's own pages. The licence refuses every key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Aspose.Words.Saving;

namespace Aspose.Words
{
    public class License
    {
        /// <summary>The stand-in has no key to accept: every licence is refused.</summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("Aspose.Words stand-in: no licence is accepted");
        }
    }

    public enum SaveFormat
    {
        Png,
        Bmp,
        Jpeg
    }

    public enum PaperSize
    {
        A4,
        Letter,
        Legal
    }

    public class PageSetup
    {
        public PaperSize PaperSize { get; set; }
    }

    public class Section
    {
        public PageSetup PageSetup { get; } = new PageSetup();
    }

    public class IncorrectPasswordException : Exception
    {
        public IncorrectPasswordException(string message) : base(message) { }
    }

    public class UnsupportedFileFormatException : Exception
    {
        public UnsupportedFileFormatException(string message) : base(message) { }
    }

    public class FileCorruptedException : Exception
    {
        public FileCorruptedException(string message) : base(message) { }
    }

    public class Document : IEnumerable
    {
        /// <summary>
        /// There is always a single section, and nothing reads its page setup, whereas Aspose
        /// builds its sections from the document.
        /// </summary>
        readonly List<Section> sections = new List<Section> { new Section() };
        readonly PdfiumViewer.PdfDocument pdf;

        public Document(Stream stream)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var f = File.Create(file))
            {
                stream.CopyTo(f);
            }
            try
            {
                pdf = Load(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public Document(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }
            pdf = Load(fileName);
        }

        static PdfiumViewer.PdfDocument Load(string file)
        {
            string pdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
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
                throw new UnsupportedFileFormatException(ex.Message);
            }
            finally
            {
                if (File.Exists(pdfPath))
                {
                    File.Delete(pdfPath);
                }
            }
        }

        public IEnumerator GetEnumerator() => sections.GetEnumerator();

        /// <summary>
        /// Does nothing here, because the conversion in the constructor already fixed the pages;
        /// Aspose rebuilds its page layout when this is called.
        /// </summary>
        public void UpdatePageLayout()
        {
        }

        public int PageCount => pdf.PageCount;

        public void Save(string fileName, SaveOptions options)
        {
            // Only ImageSaveOptions are handled, and other options throw InvalidCastException.
            // Only the page at PageIndex is written and UseHighQualityRendering is ignored, unlike
            // Aspose, which can also save the whole document in document formats.
            var o = (ImageSaveOptions)options;
            float dpi = o.Resolution * o.Scale;
            using (var image = pdf.Render(o.PageIndex, dpi, dpi, PdfiumViewer.PdfRenderFlags.CorrectFromDpi))
            {
                image.Save(fileName, o.SaveFormat == SaveFormat.Bmp ? ImageFormat.Bmp : o.SaveFormat == SaveFormat.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
            }
        }
    }
}

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions
    {
    }

    public class ImageSaveOptions : SaveOptions
    {
        public ImageSaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }

        public SaveFormat SaveFormat { get; }

        public int PageIndex { get; set; }

        public float Resolution { get; set; } = 96;

        public float Scale { get; set; } = 1;

        public bool UseHighQualityRendering { get; set; }
    }
}
