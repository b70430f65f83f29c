/*
 * Startup result codes, each carrying a Description text for display, numbered from OK = 1.
 */
using MB;
using VZUtil;
using Miniblink;
using NortaRix;
using System.ComponentModel;
using WindowStartup;
using static Miniblink.myblink;

namespace WindowStartup
{
    public enum StartupErrorType
    {
        [Description("成功")]
        OK = 1,

        [Description("未知错误")]
        UnknowError,

        [Description("参数错误")]
        ArgsError,

        [Description("找不到dll")]
        DllNotFoundError,

        [Description("找不到执行文件")]
        FileNotFoundError,
    }

}
