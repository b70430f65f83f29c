using System;

namespace NortaRix.WinForm.Message
{
    public sealed class UIInvoker
    {
        public Action action { get; private set; }

        public UIInvoker(Action action)
        {
        }

        public void Invoke(Action action)
        {

        }

    }
}
