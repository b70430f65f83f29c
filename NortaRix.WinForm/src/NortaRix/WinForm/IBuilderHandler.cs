namespace NortaRix.WinForm
{
    /// <summary>
    /// A view model that carries the task callbacks of a loading dialog.
    /// </summary>
    public interface IBuilderHandler
    {
        BuilderHandler BuilderHandler { get; }
    }
}
