namespace NortaRix.Core
{
    /// <summary>
    /// The running application; its context registers itself under this type.
    /// </summary>
    public interface IApplicationContext
    {
    }
}
