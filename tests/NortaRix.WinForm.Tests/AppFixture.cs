using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NortaRix;
using NortaRix.Core;
using Xunit;

[assembly: AssemblyFixture(typeof(NortaRix.WinForm.Tests.AppFixture))]

namespace NortaRix.WinForm.Tests
{
    /// <summary>
    /// nortarix.exe's application context, started as its Main starts it, with this test assembly's
    /// module added (its dialog view model and view) and its logs in a temp folder. The tests run
    /// their UI work on its UI thread; the main window closes at the end.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public readonly string AppData = Path.Combine(Path.GetTempPath(), "nortarix-winform-" + Guid.NewGuid().ToString("N"));
        public readonly TestApplicationContext Context;
        public readonly Form MainWindow;
        public int UiThreadId { get; private set; }
        private readonly Thread ui;

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Context = new TestApplicationContext();
            ui = new Thread(() =>
            {
                UiThreadId = Thread.CurrentThread.ManagedThreadId;
                if (!Context.Initialization())
                    return;
                var log = Context.LoggerInterface;
                Context.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            for (int i = 0; i < 300 && MainWindow == null; i++)
            {
                Thread.Sleep(100);
                var holder = Context.application?.ServiceContainer == null ? null : Context.ServiceProvider.GetService<IMainWindowHolder<Form>>();
                if (holder != null && holder.Value.IsHandleCreated && holder.Value.Visible)
                    MainWindow = holder.Value;
            }
            if (MainWindow == null)
                throw new InvalidOperationException("the main window did not show");
        }

        public T Get<T>() => Context.ServiceProvider.GetService<T>();

        public void Ui(Action action) => MainWindow.Invoke(action);

        public void Dispose()
        {
            MainWindow.BeginInvoke(new Action(MainWindow.Close));
            ui.Join(30000);
        }
    }

    public class TestApplicationContext : NortaRixApplicationContext
    {
        public override Type StartupModuleType => typeof(TestModule);
    }

    [DependsOn(typeof(NortaRixModule))]
    public class TestModule : QModule
    {
    }
}
