/*
 * Status holder that OpenInstance fills: IsOK, plus the failure message, which is empty on
 * success.
 */
namespace GraphicsEngine
{
	public sealed class OpenResult
	{
		public bool IsOK { get; set; }
		public string Message { get; set; }
	}
}
