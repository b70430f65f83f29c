/*
 * A dialog pair for the dialog factory tests, both registered as transient. The view model carries
 * an Answer string, and the Form view passes that answer to its OnClosing callback when it closes.
 */
using System;
using System.Windows.Forms;
using NortaRix.Core;
using NortaRix.WinForm.Dialog;
using ReactiveUI;

namespace NortaRix.WinForm.Tests
{
    [TransientDependency]
    public class TestDialogViewModel : IDialogViewModel
    {
        public string Answer { get; set; }
    }

    /// <summary>A dialog view that reports its view model's answer when it closes.</summary>
    [TransientDependency]
    [ExposeServices(typeof(IViewFor<TestDialogViewModel>))]
    public class TestDialogView : Form, IDialogView<TestDialogViewModel>
    {
        public object Arg { get; set; }
        public Action<object> OnClosing { get; set; }
        public TestDialogViewModel ViewModel { get; set; }
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TestDialogViewModel)value; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Runs after base.OnFormClosing and reads ViewModel.Answer with no null check, so
            // ViewModel must be set before the form closes.
            OnClosing?.Invoke(ViewModel.Answer);
        }
    }
}
