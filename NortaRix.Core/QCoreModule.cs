namespace NortaRix.Core
{
    /// <summary>
    /// The root module every module chain depends on.
    /// </summary>
    public class QCoreModule : QModule
    {
    }
}
