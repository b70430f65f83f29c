using System.ComponentModel;

namespace System.Windows.Forms
{
    /// <summary>
    /// A two-state button: a click raises StateClick with the state it had, then switches State,
    /// which raises StateChanged.
    /// </summary>
    public class UIStateButton : Button
    {
        private bool state;

        public event EventHandler<StateEventArgs> StateChanged;

        public event EventHandler<StateButtonEventArgs> StateClick;

        [DefaultValue(false)]
        public bool State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;
                state = value;
                Invalidate();
                StateChanged?.Invoke(this, new StateEventArgs(state));
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            StateClick?.Invoke(this, new StateButtonEventArgs(state));
            State = !state;
        }
    }
}
