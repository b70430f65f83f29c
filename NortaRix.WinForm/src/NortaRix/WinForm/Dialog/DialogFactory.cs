/*
 * Resolves dialog views and view models from the service provider. CreateView looks up the view
 * registered as IViewFor<T>, then gives it the argument, the closing callback and the view model
 * before returning it.
 */
using ReactiveUI;
using NortaRix.Core;
using System;

namespace NortaRix.WinForm.Dialog;

[SingletonDependency]
[ExposeServices(typeof(IDialogFactory), IncludeSelf = true)]
public sealed class DialogFactory : IDialogFactory
{
    private readonly IServiceProvider _serviceProvider;


    public DialogFactory(IServiceProvider provider)
    {
        _serviceProvider = provider;
    }



    public IDialogView<T> CreateView<T>(IDialogViewModel vm, object arg, Action<object> onClosing) where T : class, IDialogViewModel
    {

        var view = _serviceProvider.GetService(typeof(IViewFor<T>)) as IDialogView<T>;

        view.Arg = arg;

        view.OnClosing = onClosing;

        // vm must actually be a T; any other IDialogViewModel makes this cast throw
        // InvalidCastException.
        view.ViewModel = (T)vm;

        return view;
    }



    public IDialogViewModel CreateDialogViewModel<T>() where T : class, IDialogViewModel
    {
        return _serviceProvider.GetService(typeof(T)) as T;
    }

}
