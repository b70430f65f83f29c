using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NortaRix.WinForm;
using Xunit;

namespace nortarix.Tests
{
    /// <summary>nortarix.exe's Main in this process: its window, its single instance, its exception hook, its exit.</summary>
    public class ApplicationStartTests
    {
        [Fact]
        public void MainShowsWindowRefusesSecondInstanceRoutesExceptionsAndReturnsWhenWindowCloses()
        {
            var appData = Path.Combine(Path.GetTempPath(), "nortarix-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            ApplicationExceptionEventArgs routed = null;
            WinFormApplicationContext.ExceptionHandler += (s, e) => routed = e;

            var ui = new Thread(() => NortaRix.Program.Main());
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            var window = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible));
            Assert.NotNull(window);

            // The mutex is held: a second start is refused.
            Assert.False(new NortaRix.NortaRixApplicationContext().Initialization());

            // An exception in a window's event, on the UI thread.
            bool thrown = false;
            window.BeginInvoke(new Action(() =>
            {
                window.Paint += (s, e) =>
                {
                    if (thrown) return;
                    thrown = true;
                    throw new InvalidOperationException("boom");
                };
                window.Invalidate();
            }));
            Assert.NotNull(WaitFor(() => routed));
            Assert.Equal(NortaRix.Core.ApplicationExceptionSourceType.Thread, routed.SourceType);
            Assert.Equal("boom", routed.Exception.Message);

            window.BeginInvoke(new Action(window.Close));
            Assert.True(ui.Join(30000), "Main did not return after the main window closed");
        }

        static T WaitFor<T>(Func<T> get) where T : class
        {
            for (int i = 0; i < 300; i++)
            {
                var value = get();
                if (value != null)
                    return value;
                Thread.Sleep(100);
            }
            return null;
        }
    }
}
