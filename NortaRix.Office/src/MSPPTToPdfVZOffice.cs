using MSOffice;

namespace NortaRix.Office
{
	/// <summary>
	/// PowerPoint to PDF through an office program instance of its own, closed after the conversion,
	/// then pages through pdfium.
	/// </summary>
	public class MSPPTToPdfVZOffice : MSOfficeToPdfVZOffice
	{
		public MSPPTToPdfVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}

		protected override void ExportAsPdf(string pdfPath)
		{
			using (var app = new OfficeApplication())
			using (var doc = app.Open(FilePath))
			{
				doc.ExportAsPdf(pdfPath);
			}
		}
	}
}
