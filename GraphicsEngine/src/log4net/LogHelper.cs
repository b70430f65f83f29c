/*
 * Static helpers that look up a log4net logger for the given type on each call and write one
 * message at error, info or debug level.
 */
using System;

namespace log4net
{
    public class LogHelper
    {
        public static void WriteError(Type t, Exception ex,string source="")
        {
            ILog log = LogManager.GetLogger(t);
            // The exception is passed to log4net with the fixed message "Error", so the details
            // come from the exception object.
            log.Error("Error", ex);
        }
        /// <summary>
        /// 记录信息日志
        /// </summary>
        /// <param name="msg">日志内容</param>
        public static void WriteInfo(Type t,string msg,string source="")
        {
            ILog log = LogManager.GetLogger(t);
            log.Info(msg);
        }
        public static void WriteDebug(Type t, string msg)
        {
            var logger = log4net.LogManager.GetLogger(t);
            logger.Debug(msg);
        }
        /// <summary>
        /// 记录警告日志
        /// </summary>
        /// <param name="msg">日志内容</param>
        public static void WriteWarning(Type t, string msg, string source = "")
        {
            ILog log = LogManager.GetLogger(t);
            log.Info(msg);
        }
    }
}
