/*
 * Converts startup results: only OK becomes DialogResult.OK, every other value becomes Abort, and
 * ToInt gives the exit code.
 */
using System.Windows.Forms;

namespace NortaRix;

internal static class StartupErrorTypeExtension
{
	public static DialogResult ToDialogResult(this StartupErrorType type)
	{
		if (type == StartupErrorType.OK)
		{
			return DialogResult.OK;
		}
		return DialogResult.Abort;
	}

	public static int ToInt(this StartupErrorType type)
	{
		return (int)type;
	}
}
