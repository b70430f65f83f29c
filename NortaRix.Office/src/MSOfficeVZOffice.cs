using MSOffice;
using System;

namespace NortaRix.Office
{
	/// <summary>
	/// Renders each page with the office program itself; init fails where the program cannot lay
	/// out the document, so the factory moves on.
	/// </summary>
	public abstract class MSOfficeVZOffice : VZOffice
	{
		OfficeDocument doc;

		protected MSOfficeVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}

		protected override void init()
		{
			doc = OfficeApplication.Shared.Open(FilePath);
			pageCount = doc.PageCount;
		}

		protected override string ToImage(int index)
		{
			string path = getPath(index);
			doc.ExportPage(index, path, Resoultion);
			return path;
		}

		public override void Dispose()
		{
			doc?.Dispose();
			base.Dispose();
		}
	}
}
