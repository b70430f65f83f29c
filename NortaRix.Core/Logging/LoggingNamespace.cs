namespace NortaRix.Core.Logging
{
    // The namespace 003's WinFormModule imports; the types of its logging are in NortaRix.WinForm.
    internal static class LoggingNamespace
    {
    }
}
