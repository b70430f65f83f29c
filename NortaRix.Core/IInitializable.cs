namespace NortaRix.Core
{
    /// <summary>
    /// A module that runs Initialize after every module's OnPreApplicationInitialization.
    /// </summary>
    public interface IInitializable
    {
        void Initialize();
    }
}
