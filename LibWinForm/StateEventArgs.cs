namespace System.Windows.Forms
{
    /// <summary>
    /// The new state of a UIStateButton.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(bool state)
        {
            State = state;
        }

        public bool State { get; }
    }
}
