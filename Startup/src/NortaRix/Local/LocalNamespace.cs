namespace NortaRix.Local
{
    /// <summary>
    /// Holds the namespace NortaRix.Local, which the edition picker imports; nothing in it is
    /// called by the launcher.
    /// </summary>
    internal static class LocalNamespace
    {
    }
}
