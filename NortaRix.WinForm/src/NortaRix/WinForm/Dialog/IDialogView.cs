using ReactiveUI;

namespace NortaRix.WinForm.Dialog;

/// <summary>
/// A dialog's view: it gets the caller's argument and reports its close through OnClosing.
/// </summary>
public interface IDialogView<T> : IViewFor<T> where T : class
{
    object Arg { get; set; }

    Action<object> OnClosing { get; set; }
}
