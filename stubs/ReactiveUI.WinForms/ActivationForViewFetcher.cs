// Stand-in for ReactiveUI.WinForms (the package is not served): tells ReactiveUI when a Windows
// Forms control or form is active, so WhenActivated runs its bindings. A control is active while it
// has a window handle.
using System;
using System.Reactive.Linq;
using System.Windows.Forms;

namespace ReactiveUI.Winforms
{
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view)
        {
            return typeof(Control).IsAssignableFrom(view) ? 10 : 0;
        }

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (!(view is Control control))
                return Observable.Return(false);

            var created = Observable.FromEventPattern<EventHandler, EventArgs>(h => control.HandleCreated += h, h => control.HandleCreated -= h).Select(_ => true);
            var destroyed = Observable.FromEventPattern<EventHandler, EventArgs>(h => control.HandleDestroyed += h, h => control.HandleDestroyed -= h).Select(_ => false);
            return Observable.Defer(() => Observable.Return(control.IsHandleCreated))
                .Concat(created.Merge(destroyed))
                .DistinctUntilChanged();
        }
    }
}
