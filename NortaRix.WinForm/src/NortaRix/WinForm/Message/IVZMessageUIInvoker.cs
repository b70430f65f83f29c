namespace NortaRix.WinForm.Message
{
    /// <summary>
    /// Runs a message handler on the UI thread.
    /// </summary>
    public interface IVZMessageUIInvoker
    {
        void Invoke(Action action);
    }
}
