/*
 * Fluent helpers that run one piece of work while a modal form is shown and then route the outcome
 * to callbacks. PutTask keeps the work in the form's Tag and subscribes to the Shown event. When
 * Shown fires, the work runs, and its result or exception is recorded on the view model's
 * BuilderHandler and turned into DialogResult OK or Cancel, which closes the dialog. OnError,
 * OnAbort and OnSuccessed store callbacks on the same handler. Start shows the form modally,
 * disposes it, and then calls the callback that matches the dialog result.
 */
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows.Forms;

namespace NortaRix.WinForm.ViewModels
{
    /// <summary>
    /// 加载窗体任务构建扩展
    /// </summary>
    public static class BuilderExtends
    {
        public static IViewFor<T> PutTask<T>(this IViewFor<T> view, Action act) where T : class
        {
            if (act == null)
                return view;
            if (view == null)
                return view;

            var form = view as Form;
            form.Tag = act;
            var handler = (view.ViewModel as IBuilderHandler).BuilderHandler;
            var disp = Observable.FromEventPattern<EventHandler, EventArgs>(h => form.Shown += h, h => form.Shown -= h)
                .Subscribe(e =>
                {
                    // Tag is read when Shown fires, not when PutTask ran, so whatever Action is in
                    // Tag at that moment runs; if Tag then holds anything else, nothing runs and
                    // the dialog stays open.
                    if (form.Tag is Action action)
                    {
                        try
                        {
                            action();
                            // Assigning DialogResult on a form shown with ShowDialog closes it,
                            // which makes ShowDialog in Start return this value.
                            form.DialogResult = DialogResult.OK;
                        }
                        catch (Exception ex)
                        {
                            // The exception is kept on the handler for Start, which passes it to
                            // the error callback when the result is Cancel.
                            handler.Exception = ex;
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }
                });
            // Disposing the subscription when the window handle goes away unhooks the Shown
            // handler.
            form.HandleDestroyed += (sender, e) => disp.Dispose();
            return view;
        }

        public static IViewFor<T> PutTask<T>(this IViewFor<T> view, Func<Task> act) where T : class
        {
            if (act == null)
                return view;
            if (view == null)
                return view;

            var form = view as Form;
            form.Tag = act;
            var handler = (view.ViewModel as IBuilderHandler).BuilderHandler;
            var disp = Observable.FromEventPattern<EventHandler, EventArgs>(h => form.Shown += h, h => form.Shown -= h)
                .Subscribe(async e =>
                {
                    // This overload waits 250 ms after Shown before reading Tag and starting the
                    // work.
                    await Task.Delay(250);
                    if (form.Tag is Func<Task> action)
                    {
                        try
                        {
                            await action();
                            form.DialogResult = DialogResult.OK;
                        }
                        catch (Exception ex)
                        {
                            handler.Exception = ex;
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }
                });
            form.HandleDestroyed += (sender, e) => disp.Dispose();
            return view;
        }

        public static IViewFor<VM> PutTask<VM, T>(this IViewFor<VM> view, Func<Task<T>> act) where VM : class
        {
            if (act == null)
                return view;
            if (view == null)
                return view;

            var form = view as Form;
            form.Tag = act;
            var handler = (view.ViewModel as IBuilderHandler).BuilderHandler;
            var disp = Observable.FromEventPattern<EventHandler, EventArgs>(h => form.Shown += h, h => form.Shown -= h)
                .Subscribe(async e =>
                {
                    if (form.Tag is Func<Task<T>> action)
                    {
                        try
                        {
                            // The awaited value becomes handler.Result, which Start hands to the
                            // success callback on OK.
                            handler.Result = await action();
                            form.DialogResult = DialogResult.OK;
                        }
                        catch (Exception ex)
                        {
                            handler.Exception = ex;
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }
                });
            form.HandleDestroyed += (sender, e) => disp.Dispose();
            return view;
        }

        public static IViewFor<T> OnError<T>(this IViewFor<T> view, Action<Exception> act) where T : class
        {
            if (act == null)
                return view;
            if (view == null)
                return view;

            (view.ViewModel as IBuilderHandler).BuilderHandler.ErrorAction = new WeakAction<Exception>(act, false);
            return view;
        }

        public static IViewFor<T> OnAbort<T>(this IViewFor<T> view, Action act) where T : class
        {
            if (act == null)
                return view;
            if (view == null)
                return view;

            (view.ViewModel as IBuilderHandler).BuilderHandler.AbortAction = new WeakAction(act, false);
            return view;
        }

        public static IViewFor<T> OnSuccessed<T>(this IViewFor<T> view, Action<object> act) where T : class
        {
            if (act == null)
                return view;
            if (view == null)
                return view;

            (view.ViewModel as IBuilderHandler).BuilderHandler.OKAction = new WeakAction<object>(act, false);
            return view;
        }

        public static void Start<T>(this IViewFor<T> view) where T : class
        {
            if (view == null)
                return;

            // The using block disposes the form after ShowDialog returns, so a view can be started
            // only once.
            using (var form = view as Form)
            {
                var handler = (view.ViewModel as IBuilderHandler).BuilderHandler;
                // ShowDialog blocks until the form closes; the result comes either from the task
                // set by PutTask or from a button whose DialogResult is Abort, such as
                // LoadingView's close button.
                var result = form.ShowDialog();
                // Any other result, such as None, runs no callback; the callbacks are read only
                // now, so they may be set at any time before the dialog closes.
                if (result == DialogResult.Abort)
                {
                    handler?.AbortAction?.Execute();
                }
                else if (result == DialogResult.OK)
                {
                    handler?.OKAction?.Execute(handler?.Result);
                }
                else if (result == DialogResult.Cancel)
                {
                    handler?.ErrorAction?.Execute(handler.Exception);
                }
            }
        }
    }
}
