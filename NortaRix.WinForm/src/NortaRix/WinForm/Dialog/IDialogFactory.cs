namespace NortaRix.WinForm.Dialog;

/// <summary>
/// Creates dialog view models and their views from the container.
/// </summary>
public interface IDialogFactory
{
    IDialogView<T> CreateView<T>(IDialogViewModel vm, object arg, Action<object> onClosing) where T : class, IDialogViewModel;

    IDialogViewModel CreateDialogViewModel<T>() where T : class, IDialogViewModel;
}
