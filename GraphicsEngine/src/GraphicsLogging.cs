using System;

namespace GraphicsEngine
{
    /// <summary>
    /// The engine's log: every message goes to log4net under the GraphicsEngine logger, with its
    /// category in brackets.
    /// </summary>
    public static class GraphicsLogging
    {
        public static void WriteInfo(string message, string category)
        {
            log4net.LogHelper.WriteInfo(typeof(GraphicsLogging), "[" + category + "] " + message);
        }

        public static void WriteWarning(string message, string category)
        {
            log4net.LogHelper.WriteWarning(typeof(GraphicsLogging), "[" + category + "] " + message);
        }

        public static void WriteError(Exception ex, string category)
        {
            log4net.LogHelper.WriteError(typeof(GraphicsLogging), ex, category);
        }
    }
}
