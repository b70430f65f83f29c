// Stand-in for Aspose.Pdf (not to be used): a PDF opened through the PdfiumViewer stand-in (native pdfium); the
// licence refuses every key.
using System;
using System.IO;

namespace Aspose.Pdf
{
    public class License
    {
        /// <summary>The stand-in has no key to accept: every licence is refused.</summary>
        public void SetLicense(Stream licenseStream)
        {
            throw new InvalidOperationException("Aspose.Pdf stand-in: no licence is accepted");
        }
    }

    public class Document : IDisposable
    {
        internal readonly PdfiumViewer.PdfDocument Pdf;

        public Document(Stream input) : this(() => PdfiumViewer.PdfDocument.Load(input))
        {
        }

        public Document(string fileName) : this(() => PdfiumViewer.PdfDocument.Load(fileName))
        {
        }

        Document(Func<PdfiumViewer.PdfDocument> load)
        {
            try
            {
                Pdf = load();
            }
            catch (IOException ex)
            {
                throw new Exceptions.InvalidPdfFileFormatException(ex.Message);
            }
            Pages = new PageCollection(this);
        }

        public PageCollection Pages { get; }

        public void Dispose() => Pdf.Dispose();
    }

    public class PageCollection
    {
        readonly Document doc;

        internal PageCollection(Document doc)
        {
            this.doc = doc;
        }

        public int Count => doc.Pdf.PageCount;

        /// <summary>1-based, as Aspose counts pages.</summary>
        public Page this[int number]
        {
            get
            {
                if (number < 1 || number > Count)
                {
                    throw new IndexOutOfRangeException(nameof(number));
                }
                return new Page(doc, number);
            }
        }
    }

    /// <summary>
    /// A page here holds only its document and its 1-based number, while Aspose's Page also has
    /// members such as Rect, Resources and Paragraphs.
    /// </summary>
    public class Page
    {
        internal readonly Document Document;
        internal readonly int Number;

        internal Page(Document document, int number)
        {
            Document = document;
            Number = number;
        }
    }
}
