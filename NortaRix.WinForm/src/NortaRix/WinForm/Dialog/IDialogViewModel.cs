namespace NortaRix.WinForm.Dialog;

/// <summary>
/// Marks a dialog's view model.
/// </summary>
public interface IDialogViewModel
{
}
