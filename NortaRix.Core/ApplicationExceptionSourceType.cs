namespace NortaRix.Core
{
    public enum ApplicationExceptionSourceType
    {
        /// <summary>An exception on the UI thread.</summary>
        Thread,
        /// <summary>An exception no code caught, on any other thread.</summary>
        UnHandled
    }
}
