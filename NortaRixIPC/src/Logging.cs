using NortaRix.IPC.Log;

// Declared so the library's `using NortaRix.Logging;` compiles. It holds no type, so it does not
// reach the metadata, and `Logging` in the callers' code still finds the class below.
namespace NortaRix.Logging
{
}

namespace NortaRix.IPC
{
    /// <summary>
    /// The library's logger; a program replaces it by setting logger.
    /// </summary>
    public static class Logging
    {
        public static ILogger logger = new TraceLogger();

        public static ILogger Impl => logger ?? new NoLogger();
    }
}
