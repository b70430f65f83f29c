/*
 * Exercises the WinForm layer inside the running application that AppFixture starts: loading
 * dialogs, the dialog factory, the messenger, ReactiveCommand invocation, and log files per
 * category. Services come from app.Get, and any work that touches forms goes through app.Ui, which
 * runs it on the UI thread. Messenger tests register handlers, send notes and dispose the
 * registrations. The logging test polls folders under the fixture's AppData, since the text may
 * appear only later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using NortaRix.WinForm.Dialog;
using NortaRix.WinForm.Logging;
using NortaRix.WinForm.Message;
using NortaRix.WinForm.ViewModels;
using ReactiveUI;
using Splat;
using Xunit;

namespace NortaRix.WinForm.Tests
{
    public class WinFormTests
    {
        readonly AppFixture app;

        /// <summary>
        /// xUnit passes in the single AppFixture shared by the whole assembly.
        /// </summary>
        public WinFormTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void LoadingDialogShowsItsTextRunsTheTaskAndCallsOnSuccessed()
        {
            var view = app.Get<IViewFor<LoadingViewModel>>();
            view.ViewModel.Text = "Working";
            string shownText = null;
            object result = null;
            bool error = false, abort = false;
            // The whole Start call runs inside Ui, and the asserts below read results set by the
            // task and its callbacks.
            app.Ui(() => view.PutTask<LoadingViewModel, int>(async () =>
                {
                    await Task.Delay(50);
                    var form = (Form)view;
                    // Read inside the task while the dialog is up. The text is captured only if
                    // the form is visible, so null here means the dialog was not showing while the
                    // task ran.
                    shownText = form.Visible ? form.Controls["lbMessage"].Text : null;
                    return 42;
                })
                .OnSuccessed(r => result = r).OnError(ex => error = true).OnAbort(() => abort = true).Start());
            Assert.Equal("Working", shownText);
            Assert.Equal(42, result);
            Assert.False(error || abort);
        }

        [Fact]
        public void LoadingDialogCallsOnErrorWhenTheTaskThrowsAndOnAbortWhenClosed()
        {
            Exception error = null;
            bool ok = false;
            // A LoadingView created directly instead of through the container. The task fails at
            // once, so OnError must get the exception and OnSuccessed must not run.
            app.Ui(() => new Views.LoadingView().PutTask(() => Task.FromException(new InvalidOperationException("failed")))
                .OnSuccessed(r => ok = true).OnError(ex => error = ex).Start());
            Assert.Equal("failed", error?.Message);
            Assert.False(ok);

            bool aborted = false;
            var view = new Views.LoadingView();
            app.Ui(() => view.PutTask(async () =>
                {
                    ((Button)view.Controls["close"]).PerformClick();
                    await Task.Delay(200);
                })
                .OnSuccessed(r => ok = true).OnAbort(() => aborted = true).Start());
            Assert.True(aborted);
            Assert.False(ok);
        }

        [Fact]
        public void DialogFactoryCreatesRegisteredViewModelAndViewAndReportsTheClose()
        {
            var factory = app.Get<IDialogFactory>();
            object closed = null;
            app.Ui(() =>
            {
                var vm = (TestDialogViewModel)factory.CreateDialogViewModel<TestDialogViewModel>();
                vm.Answer = "yes";
                // CreateView passes "arg" on as Arg and wires the callback, which TestDialogView
                // calls from OnFormClosing with the view model's Answer.
                var view = factory.CreateView<TestDialogViewModel>(vm, "arg", r => closed = r);
                Assert.Equal("arg", view.Arg);
                var form = (Form)view;
                // Closing from Shown ends the modal loop right after the form appears, so
                // ShowDialog returns.
                form.Shown += (s, e) => form.Close();
                form.ShowDialog();
            });
            Assert.Equal("yes", closed);
        }

        class Note
        {
            public int Value;
        }

        [Fact]
        public void MessagesReachRegisteredHandlersTheMainThreadOneOnTheUiThreadAndNotAfterDispose()
        {
            var messager = app.Get<IMessager>();
            int direct = 0, directThread = 0, uiThread = 0;
            var onUi = new ManualResetEventSlim();
            // A plain registration: the handler runs on the sending thread, which is checked
            // against sender.
            var reg = messager.Register<Note>(n => { direct += n.Value; directThread = Thread.CurrentThread.ManagedThreadId; });
            // This handler runs on the UI thread and may run after Send returns, hence the event
            // it sets.
            var uiReg = messager.RegisterOnMainThread<Note>(n => { uiThread = Thread.CurrentThread.ManagedThreadId; onUi.Set(); });
            int sender = 0;
            // Sending from a pool thread makes the direct handler's thread differ from the UI
            // thread.
            Task.Run(() => { sender = Thread.CurrentThread.ManagedThreadId; messager.Send(new Note { Value = 1 }); }).Wait();
            Assert.True(onUi.Wait(60000));
            Assert.Equal(1, direct);
            Assert.Equal(sender, directThread);
            Assert.Equal(app.UiThreadId, uiThread);

            reg.Dispose();
            uiReg.Dispose();
            // After both registrations are disposed, another send leaves direct at 1.
            messager.Send(new Note { Value = 1 });
            Assert.Equal(1, direct);
        }

        [Fact]
        public void MessageFilterSkipsRefusedMessages()
        {
            var messager = app.Get<IMessager>();
            int got = 0;
            // The second argument is a filter: only notes with Value > 1 reach the handler, so got
            // ends at 2, not 3.
            using (messager.Register<Note>(n => got += n.Value, n => n.Value > 1))
            {
                messager.Send(new Note { Value = 1 });
                messager.Send(new Note { Value = 2 });
            }
            Assert.Equal(2, got);
        }

        [Fact]
        public void InvokeRunsAnAsyncCommandToItsEnd()
        {
            var done = new ManualResetEventSlim();
            var cmd = ReactiveCommand.CreateFromTask<string>(async (name, ct) =>
            {
                await Task.Delay(200, ct);
                done.Set();
            });
            // The body finishes after a 200 ms delay, so the wait shows the command ran to its
            // end.
            cmd.Invoke("name");
            Assert.True(done.Wait(10000));
        }

        [Fact]
        public void LogsGoIntoOneFilePerCategoryAndReactiveUiLogReachesThem()
        {
            // Cast to QLogger to reach GetLogger by category name.
            var logger = (QLogger)app.Context.LoggerInterface;
            logger.GetLogger("feature").LogInformation("feature-line");
            // Splat's LogHost is what ReactiveUI logs through; this info line should land in the
            // info folder.
            LogHost.Default.Info("splat-line");

            var folder = Path.Combine(app.AppData, "nortarix");
            Assert.True(WaitForText(Path.Combine(folder, "feature"), "feature-line"));
            Assert.True(WaitForText(Path.Combine(folder, "info"), "splat-line"));
            // Lines of a named category must not also appear in the info folder.
            Assert.DoesNotContain("feature-line", ReadAll(Path.Combine(folder, "info")));
        }

        static bool WaitForText(string dir, string text)
        {
            for (int i = 0; i < 100; i++)
            {
                // Polls up to 100 times, 100 ms apart, about 10 s in all.
                if (ReadAll(dir).Contains(text))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        static string ReadAll(string dir)
        {
            if (!Directory.Exists(dir))
                return "";
            // FileShare.ReadWrite lets files be read while the logger still has them open for
            // writing. The contents of all files in the folder are joined into one string.
            return string.Concat(Directory.GetFiles(dir).Select(f =>
            {
                using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var r = new StreamReader(s))
                    return r.ReadToEnd();
            }));
        }
    }
}
