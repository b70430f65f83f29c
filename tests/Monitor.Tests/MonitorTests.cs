/*
 * Starts Monitor.exe against a named pipe served by a Server in the test, then checks the
 * snapshots it sends against /proc, its CPU use while idle, and that it exits with 0 once the
 * process it watches is killed. The second test calls Main through reflection to check the codes
 * of two early exits. Both tests find the executable next to the test assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using NortaRix.IPC;
using Xunit;

namespace Monitor.Tests
{
    /// <summary>Monitor.exe (017) sending to a 025 Server in this test, as the host program would receive it.</summary>
    public class MonitorTests
    {
        static string Exe(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        /// <summary>
        /// Single throws when no entry or more than one matches, so a missing or duplicated device
        /// or parameter fails the test.
        /// </summary>
        static JObject Param(JObject snapshot, int deviceType, int type, string name) =>
            snapshot["Devices"].Single(d => (int)d["DeviceType"] == deviceType)["Params"]
                .Cast<JObject>().Single(p => (int)p["type"] == type && (string)p["name"] == name);

        // utime + stime from /proc (Mono gives no other process's times), in 1/100 s
        static long CpuTicks(int pid)
        {
            // The command name in parentheses may hold spaces, so the split starts two characters
            // after the last ')'; fields[0] is then the state, which puts utime and stime at
            // indices 11 and 12.
            var stat = File.ReadAllText($"/proc/{pid}/stat");
            var fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            return long.Parse(fields[11]) + long.Parse(fields[12]);
        }

        [Fact]
        public void SendsSnapshotsOfThisMachineUntilTheHostExits()
        {
            var pipe = "nortarix-monitor-test-" + Guid.NewGuid().ToString("N");
            var snapshots = new BlockingCollection<JObject>();
            var server = new Server(pipe);
            server.AddHandler<JObject>("Monitor", (header, conn, snapshot) => snapshots.Add(snapshot));
            server.StartListen();
            // A separate process to watch; it is killed later to end the monitor.
            var host = Process.Start(new ProcessStartInfo("sleep", "120") { UseShellExecute = false });
            var monitor = Process.Start(new ProcessStartInfo(Exe("Monitor.exe"), $"{host.Id} 200 {pipe}") { UseShellExecute = false });
            try
            {
                JObject snapshot = null;
                // The third snapshot is kept, with up to 20 s allowed for each one.
                for (var i = 0; i < 3; i++)
                {
                    Assert.True(snapshots.TryTake(out snapshot, 20000), "no snapshot");
                }
                // CPU (2): total load in percent; RAM (3): used + available = this machine's MemTotal in GB.
                var load = (float)Param(snapshot, 2, 3, "CPU Total")["value"];
                Assert.InRange(load, 0f, 100f);
                // The MemTotal line gives its value in kB; splitting on spaces and dropping empty
                // pieces leaves the number at index 1, and dividing by 1024 twice gives GB,
                // compared to 2 decimal places.
                var memTotalKb = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ').Where(s => s.Length > 0).ElementAt(1);
                var used = (float)Param(snapshot, 3, 10, "Used Memory")["value"];
                var available = (float)Param(snapshot, 3, 10, "Available Memory")["value"];
                Assert.True(used > 0 && available > 0);
                Assert.Equal(float.Parse(memTotalKb) / 1024 / 1024, used + available, 2);

                // Watching a host that is not its child, it waits out each slice instead of spinning a core.
                var cpu = CpuTicks(monitor.Id);
                Thread.Sleep(3000);
                // 3 s is 300 ticks of 1/100 s, so at most 150 means under half of one core.
                Assert.InRange(CpuTicks(monitor.Id) - cpu, 0, 150);

                host.Kill();
                Assert.True(monitor.WaitForExit(20000), "Monitor.exe did not end with its host");
                Assert.Equal(0, monitor.ExitCode);
            }
            finally
            {
                // Cleans up after a failed assertion, so neither child process outlives the test.
                if (!host.HasExited) host.Kill();
                if (!monitor.HasExited) monitor.Kill();
                server.Dispose();
            }
        }

        [Fact]
        public void TooFewArgumentsAndAHeldMutexEndBeforeConnecting()
        {
            // Main run in this process: Mono shares named mutexes only within one process.
            var main = Assembly.LoadFrom(Exe("Monitor.exe")).GetType("NortaRix.Device.Monitor.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Two arguments give -3; with this thread holding a mutex whose name is passed as the
            // fourth argument, Main gives -99.
            Assert.Equal(-3, main.Invoke(null, new object[] { new[] { "1", "1000" } }));
            var name = "nortarix-monitor-mutex-" + Guid.NewGuid().ToString("N");
            using (new Mutex(true, name))
            {
                Assert.Equal(-99, main.Invoke(null, new object[] { new[] { "1", "1000", "pipe", name } }));
            }
        }
    }
}
