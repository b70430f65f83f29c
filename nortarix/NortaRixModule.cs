using NortaRix.Core;
using NortaRix.WinForm;

namespace NortaRix
{
    /// <summary>
    /// The program's startup module: the framework's modules, and this assembly's registrations.
    /// </summary>
    [DependsOn(typeof(LoggerModule))]
    public class NortaRixModule : QModule
    {
    }
}
