using MSOffice;
using System;
using System.IO;

namespace NortaRix.Office
{
	/// <summary>
	/// Converts the document to PDF through the office program, then renders the PDF's pages as
	/// PDFiumVZOffice does.
	/// </summary>
	public abstract class MSOfficeToPdfVZOffice : VZOffice
	{
		PDFiumVZOffice pdf;

		string pdfPath;

		protected MSOfficeToPdfVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}

		/// <summary>
		/// Writes the document FilePath as the PDF pdfPath.
		/// </summary>
		protected abstract void ExportAsPdf(string pdfPath);

		protected override void init()
		{
			if (!File.Exists(FilePath))
			{
				throw new FileNotFoundException(FilePath);
			}
			pdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
			ExportAsPdf(pdfPath);
			pdf = new PDFiumVZOffice(pdfPath, Folder, Prefix, Format);
			pageCount = pdf.PageCount;
		}

		protected override string ToImage(int index)
		{
			pdf.Resoultion = Resoultion;
			pdf.Scale = Scale;
			return pdf.GetPage(index);
		}

		public override void Dispose()
		{
			pdf?.Dispose();
			if (pdfPath != null && File.Exists(pdfPath))
			{
				File.Delete(pdfPath);
			}
			base.Dispose();
		}
	}
}
