/*
 * Renders PDF pages to image files through PdfiumViewer as a VZOffice subclass. A static
 * constructor points the native library lookup at x64/pdfium.dll under the application base
 * directory. init loads the document from the stream or the path and records the page count.
 * ToImage renders one page at the base Resoultion and saves it to the path from getPath.
 */
using PdfiumViewer;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace NortaRix.Office
{
	public class PDFiumVZOffice : VZOffice
	{
		static PDFiumVZOffice()
		{
			PdfiumResolver.Resolve += (sender, e) =>
			{
				// The resolver is consulted when the native library loads, and this static
				// constructor runs before any instance constructor and so before init loads a
				// document.
				e.PdfiumFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64", "pdfium.dll");
			};
		}

		public PDFiumVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
        {
		}

		public PDFiumVZOffice(Stream stream, string folder, string prefix, VZSaveImageFormat fotmat) : base(stream, folder, prefix, fotmat)
		{
		}

		PdfDocument doc;
		protected override void init()
		{
			try
			{
				if (IsFromStream)
				{
					doc = PdfDocument.Load(Source);
				}
				else
				{
					// Without this check a missing path would fail inside the library load rather
					// than as FileNotFoundException carrying the path.
					if (!File.Exists(FilePath))
					{
						throw new FileNotFoundException(FilePath);
					}
					doc = PdfDocument.Load(FilePath);
				}
			}
			catch
			{
				throw;
			}
			if (doc == null)
			{
				throw new NullReferenceException(nameof(doc));
			}
			pageCount = doc.PageCount;
		}

		public override void Dispose()
		{
			doc?.Dispose();
			base.Dispose();
		}

		protected override string ToImage(int index)
		{
			string path = getPath(index);
			int dpi = Resoultion;
			// One dpi value serves both axes, so at the default 160 a 612-point (8.5 in) wide page
			// renders about 1360 pixels wide.
			using (var img = doc.Render(index, (float)dpi, (float)dpi, PdfRenderFlags.CorrectFromDpi))
			{
				Guid formatID;
				switch (Format)
				{
					case VZSaveImageFormat.BMP:
						formatID = ImageFormat.Bmp.Guid;
						break;
					case VZSaveImageFormat.JPEG:
						formatID = ImageFormat.Jpeg.Guid;
						break;
					// PNG and any unlisted value both end up here.
					default:
						formatID = ImageFormat.Png.Guid;
						break;
				}
				// First throws InvalidOperationException if no installed encoder has the chosen
				// format ID.
				var codecFormat = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == formatID);
				EncoderParameters myEncoderParameters = new EncoderParameters(1);
				// The same quality-100 parameter is sent whatever the format.
				EncoderParameter myEncoderParameter = new EncoderParameter(Encoder.Quality, 100L);
				myEncoderParameters.Param[0] = myEncoderParameter;
				img.Save(path, codecFormat, myEncoderParameters);
			}
			return path;
		}
	}
}
