/*
 * Exit codes returned by Main, each carrying a Description text; success is 0 and failures are
 * negative, with -99 for an existing mutex.
 */
using System.ComponentModel;

namespace NortaRix;

internal enum StartupErrorType
{
	[Description("成功")]
	OK = 0,
	[Description("未知错误")]
	UnknowError = -1,
	[Description("无")]
	None = -2,
	[Description("参数错误")]
	ArgsError = -3,
	[Description("找不到dll")]
	DllNotFoundError = -4,
	[Description("找不到执行文件")]
	FileNotFoundError = -5,
	[Description("找不到执行文件夹")]
	FolderNotFoundError = -6,
	[Description("执行错误")]
	InvokeError = -7,
	[Description("TryOpenExisting失败")]
	OpenMutexError = -99
}
