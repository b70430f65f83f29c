namespace VZUtils.Comparer
{
    /// <summary>
    /// Holds the namespace VZUtils.Comparer, which the launcher's edition picker imports; no
    /// comparer in it is called by any part yet.
    /// </summary>
    internal static class ComparerNamespace
    {
    }
}
