/*
 * A borderless, topmost loading dialog that runs a supplied action once it is shown. The private
 * constructor captures the current SynchronizationContext before the public constructors build the
 * controls. Shown starts a background task that waits 100 ms and then runs the action on the UI
 * thread. If the action throws, the form closes. Callers end the dialog with OK(), and the close
 * label sets Cancel.
 */
using System.Threading;
using VZUtils;

namespace MB
{
    public partial class FrmLoading : Form
    {
        Action action;

        /// <summary>
        /// Captured on the thread that constructs the form; null if that thread has no
        /// synchronization context installed.
        /// </summary>
        public SynchronizationContext Context { get; protected set; }
        private FrmLoading() {
            Context = SynchronizationContext.Current;
        }
        public FrmLoading(Action action):this()
        {
            this.action = action;
            InitializeComponent();
            this.Shown += FrmLoading_Shown;
        }

        public FrmLoading(bool canAbort, Action action) : this(action)
        {
            // The designer leaves the close label visible, so passing false is what hides it.
            close.Visible = canAbort;
        }

        private void FrmLoading_Shown(object? sender, EventArgs e)
        {
            if (action != null)
            {
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(100);
                    try
                    {
                        // Invoke runs the action synchronously on the UI thread, so the UI stays
                        // busy until it returns while this task only waits.
                        if (this.InvokeRequired)
                            this.Invoke(action);
                        else
                            action.Invoke();
                    }
                    catch
                    {
                        // Any exception, including one rethrown through Invoke, leads to closing
                        // the form; a failure inside Close is swallowed.
                        this.UpdateUIAsync(() =>
                        {
                            try
                            {
                                this.Close();
                            }
                            catch { }
                        });
                    }
                   
                });
            }
        }

        private void Close_Click(object? sender, EventArgs e)
        {
            // Setting DialogResult on a form shown with ShowDialog closes it.
            this.DialogResult = DialogResult.Cancel;
        }

        public void OK()
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
