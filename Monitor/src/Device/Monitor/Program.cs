/*
 * Runs as a helper process that sends hardware sensor readings through an IPC client until a
 * watched process exits. Main takes the pid to watch, the polling interval in milliseconds, the
 * client's name argument and an optional mutex name, and refuses to start when a mutex of that
 * name already exists. Startup opens the hardware library and starts a background loop that builds
 * a Computer snapshot each interval and sends it tagged "Monitor". It then blocks on the process
 * watcher, and closes the library and stops the client before returning 0.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.Device.Monitor;

internal static class Program
{
	private static bool running = true;

	private static int interval = 5000;

	private static NortaRix.Process.Watcher.ProcessWatcher? processWatcher = null;

	private static NortaRix.IPC.Client? pipeClient = null;

	private static Mutex? _mutex;

	private static string? _mutexName;

	[STAThread]
	private static int Main(string[] args)
	{
		// Fewer than three arguments returns -3 before any state is created.
		if (args.Length < 3)
		{
			return StartupErrorType.ArgsError.ToInt();
		}
		if (args.Length >= 4)
		{
			_mutexName = args[3];
		}
		// Without a given name a fresh GUID is used, so the single-instance check cannot match.
		if (string.IsNullOrEmpty(_mutexName))
		{
			_mutexName = Guid.NewGuid().ToString();
		}
		// A mutex of this name already existing means another instance is running, so Main returns
		// -99.
		if (Mutex.TryOpenExisting(_mutexName, out _mutex))
		{
			return StartupErrorType.OpenMutexError.ToInt();
		}
		// Created owned, so later launches with the same name fail the check above.
		_mutex = new Mutex(initiallyOwned: true, _mutexName);
		Logging.logger = new NortaRix.IPC.Log.NoLogger();
		pipeClient = new NortaRix.IPC.Client(args[2]);
		pipeClient.Start();
		// A pid that does not parse returns -3; ProcessWatcher swallows a failed lookup, so a
		// parsed pid with no live process still passes.
		if (int.TryParse(args[0], out var pid))
		{
			try
			{
				processWatcher = new NortaRix.Process.Watcher.ProcessWatcher(pid);
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
				return StartupErrorType.ArgsError.ToInt();
			}
		}
		else
		{
			return StartupErrorType.ArgsError.ToInt();
		}
		// For example, "5000" makes the loop sleep five seconds between snapshots.
		if (int.TryParse(args[1], out var result))
		{
			interval = result;
			return Startup(args);
		}
		return StartupErrorType.ArgsError.ToInt();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int Startup(string[] args)
	{
		var computer = new OpenHardwareMonitor.Hardware.Computer();
		computer.Open();
		computer.CPUEnabled = true;
		computer.GPUEnabled = true;
		computer.RAMEnabled = true;
		// The loop runs on a background task and only stops when the process ends.
		Task.Factory.StartNew(delegate
		{
			while (running)
			{
				NortaRix.Device.Data.Computer snapshot = new NortaRix.Device.Data.Computer();
				foreach (OpenHardwareMonitor.Hardware.IHardware hardware in computer.Hardware)
				{
					NortaRix.Device.Data.Device item = new NortaRix.Device.Data.Device
					{
						DeviceType = (NortaRix.Device.Data.DeviceType)hardware.HardwareType
					};
					hardware.Update();
					foreach (OpenHardwareMonitor.Hardware.ISensor sensor in hardware.Sensors)
					{
						float value = 0f;
						// Sensors without a current reading are sent as 0.
						if (sensor != null && sensor.Value.HasValue)
						{
							value = sensor.Value.Value;
						}
						item.Params.Add(new NortaRix.Device.Data.DeviceMonitorParam
						{
							type = (NortaRix.Device.Data.ParamType)sensor.SensorType,
							value = value,
							name = sensor.Name
						});
					}
					snapshot.Devices.Add(item);
				}
				pipeClient.Send("Monitor", snapshot);
				Thread.Sleep(interval);
			}
		});
		// Blocks the main thread, rechecking about once a second, until the watched process exits;
		// returns at once when no process was found.
		processWatcher?.WaitProcessExit();
		computer?.Close();
		pipeClient?.Stop();
		return StartupErrorType.OK.ToInt();
	}
}
