using System;

namespace NortaRix.WinForm.Message
{
    public sealed class UIInvoker : IVZMessageUIInvoker
    {
        // The UI thread's context, taken on the thread that creates the invoker.
        private readonly SynchronizationContext context = new System.Windows.Forms.WindowsFormsSynchronizationContext();

        public Action action { get; private set; }

        public UIInvoker(Action action)
        {
        }

        public void Invoke(Action action)
        {
            context.Post(_ => action(), null);
        }

    }
}
