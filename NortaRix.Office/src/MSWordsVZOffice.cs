namespace NortaRix.Office
{
	/// <summary>
	/// Word pages rendered by the office program itself.
	/// </summary>
	public class MSWordsVZOffice : MSOfficeVZOffice
	{
		public MSWordsVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}
	}
}
