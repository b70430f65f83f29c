namespace NortaRix.Office
{
	/// <summary>
	/// The image format of the page files; the file extension is the name in lower case.
	/// </summary>
	public enum VZSaveImageFormat
	{
		PNG,
		BMP,
		JPEG
	}
}
