using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace NortaRix.Process.Watcher;

internal class ProcessWatcher
{
	public int Pid { get; private set; }

	public System.Diagnostics.Process Process { get; private set; }

	public ProcessWatcher(int pid)
	{
		Pid = pid;
		Init();
	}

	/// <summary>
	/// A non-numeric pid throws InvalidCastException before any process lookup.
	/// </summary>
	public ProcessWatcher(string pid)
	{
		if (int.TryParse(pid, out var parsed))
		{
			Pid = parsed;
		}
		else
		{
			InvalidCastException ex = new InvalidCastException("pid");
			throw ex;
		}
		Init();
	}

	/// <summary>
	/// GetProcessById throws when no such process exists. The error is swallowed, so Process stays
	/// null and both wait methods return at once.
	/// </summary>
	private void Init()
	{
		try
		{
			Process = System.Diagnostics.Process.GetProcessById(Pid);
		}
		catch
		{
		}
	}

	public nint GetMainHandle()
	{
		return Process?.MainWindowHandle ?? IntPtr.Zero;
	}

	public void WaitProcessExit(int ms = 1000)
	{
		if (Process != null)
		{
			// Waits in ms-sized slices until the process has exited.
			while (!Process.HasExited && !WaitSlice(ms))
			{
			}
		}
	}

	/// <summary>
	/// Waits up to ms for the exit. Under Mono the wait on a process that is not a child returns
	/// at once, so the rest of the slice is slept.
	/// </summary>
	private bool WaitSlice(int ms)
	{
		var wait = Stopwatch.StartNew();
		if (Process.WaitForExit(ms))
		{
			return true;
		}
		System.Threading.Thread.Sleep(Math.Max(0, ms - (int)wait.ElapsedMilliseconds));
		return false;
	}

	public Task WaitProcessExitAsync(Action exitAction, int ms = 1000)
	{
		return Task.Factory.StartNew(delegate
		{
			if (Process != null)
			{
				while (!Process.HasExited && !WaitSlice(ms))
				{
				}
				// Runs only when the process was found, after it exits.
				exitAction?.Invoke();
			}
		});
	}
}
