using System;
using NortaRix.WinForm;

namespace NortaRix
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var context = new NortaRixApplicationContext();
            if (!context.Initialization())
                return;
            // The log files are opened once this is the only instance, before the host that writes
            // to them is built.
            var log = context.LoggerInterface;
            WinFormApplicationContext.ExceptionHandler += (sender, e) => log.Write(e.Exception, "Unhandled exception (" + e.SourceType + ")", LogLevelType.Error);
            context.Run();
        }
    }
}
