namespace NortaRix.Office
{
	/// <summary>
	/// PowerPoint pages rendered by the office program itself.
	/// </summary>
	public class MSPPTVZOffice : MSOfficeVZOffice
	{
		public MSPPTVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}
	}
}
