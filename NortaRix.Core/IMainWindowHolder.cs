namespace NortaRix.Core
{
    /// <summary>
    /// Registered by the program to hand its main window to the application context.
    /// </summary>
    public interface IMainWindowHolder<T>
    {
        T Value { get; }
    }
}
