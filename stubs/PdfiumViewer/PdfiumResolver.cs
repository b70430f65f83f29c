// Stand-in for PdfiumViewer's resolver (PdfiumViewer is not served): the handlers name the native pdfium
// file; a named file that exists is loaded first on Windows, otherwise the library mapped for Mono is used.
using System;

namespace PdfiumViewer
{
    public delegate void PdfiumResolveEventHandler(object sender, PdfiumResolveEventArgs e);

    public class PdfiumResolveEventArgs : EventArgs
    {
        public string PdfiumFileName { get; set; }
    }

    public static class PdfiumResolver
    {
        public static event PdfiumResolveEventHandler Resolve;

        internal static string GetPdfiumFileName()
        {
            var e = new PdfiumResolveEventArgs();
            Resolve?.Invoke(null, e);
            return e.PdfiumFileName;
        }
    }
}
