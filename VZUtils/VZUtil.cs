namespace VZUtil
{
    /// <summary>
    /// The library's earlier namespace (without the s). Some files still import it; nothing else
    /// lives here.
    /// </summary>
    public static class VZUtilNamespace
    {
    }
}
