using MSOffice;

namespace NortaRix.Office
{
	/// <summary>
	/// PowerPoint to PDF through the office program instance kept running for the process, then pages
	/// through pdfium.
	/// </summary>
	public class MSPPTToPdfVZOffice2 : MSOfficeToPdfVZOffice
	{
		public MSPPTToPdfVZOffice2(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}

		protected override void ExportAsPdf(string pdfPath)
		{
			using (var doc = OfficeApplication.Shared.Open(FilePath))
			{
				doc.ExportAsPdf(pdfPath);
			}
		}
	}
}
