// Stand-in for ReactiveUI.WinForms (the package is not served): the platform registrations that
// ReactiveUI's InitializeReactiveUI loads by name ("ReactiveUI.Winforms.Registrations").
using System;
using System.Reactive.Concurrency;
using System.Windows.Forms;

namespace ReactiveUI.Winforms
{
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));

            // The main-thread scheduler posts to the Windows Forms synchronization context of the
            // thread that first schedules on it.
            RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => new SynchronizationContextScheduler(new WindowsFormsSynchronizationContext()));
        }
    }
}
