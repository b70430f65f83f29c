namespace System.Windows.Forms
{
    /// <summary>
    /// A click on a UIStateButton, with the state it had when clicked.
    /// </summary>
    public class StateButtonEventArgs : EventArgs
    {
        public StateButtonEventArgs(bool state)
        {
            State = state;
        }

        public bool State { get; }
    }
}
