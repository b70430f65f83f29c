/*
 * Wraps a process looked up by id, so callers can read its main window handle or wait until it
 * exits, either blocking or on a background task. Both constructors store the id and then look the
 * process up once. If that lookup fails, Process stays null and both wait methods return without
 * waiting.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace NortaRix.Process.Watcher
{
    class ProcessWatcher
    {
        public int Pid { get; private set; }
        public System.Diagnostics.Process Process { get; private set; }

        public ProcessWatcher(int pid)
        {
            Pid = pid;
            Init();
        }

        /// <summary>
        /// Accepts the id as text such as "1234". Non-numeric text throws InvalidCastException
        /// before any lookup.
        /// </summary>
        public ProcessWatcher(string pid)
        {
            int p;
            if (int.TryParse(pid, out p))
            {
                Pid = p;
            }
            else
            {
                throw new InvalidCastException("pid");
            }
            Init();
        }

        /// <summary>
        /// GetProcessById throws when no process has the id. The exception is swallowed, so Process
        /// simply remains null.
        /// </summary>
        private void Init()
        {
            try
            {
                Process = System.Diagnostics.Process.GetProcessById(Pid);
            }
            catch { }
        }

        /// <summary>
        /// Returns IntPtr.Zero when the process was not found.
        /// </summary>
        public IntPtr GetMainHandle()
        {
            return Process?.MainWindowHandle ?? IntPtr.Zero;
        }

        /// <summary>
        /// Waits in slices of ms milliseconds until WaitForExit reports the exit, so the default of
        /// 1000 checks once per second.
        /// </summary>
        public void WaitProcessExit(int ms = 1000)
        {
            if (Process == null)
            {
                return;
            }
            do
            {
                bool has = Process.HasExited;
            }
            while (!Process.WaitForExit(ms));
        }

        /// <summary>
        /// Runs the same wait on a task-factory thread and calls exitAction only after an exit is
        /// seen. When Process is null, the task ends without calling it.
        /// </summary>
        public Task WaitProcessExitAsync(Action exitAction, int ms = 1000)
        {
            return Task.Factory.StartNew(() =>
            {
                if (Process == null)
                {
                    return;
                }
                do
                {
                    bool has = Process.HasExited;
                }
                while (!Process.WaitForExit(ms));
                exitAction?.Invoke();
            });
        }
    }
}
