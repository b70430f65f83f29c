using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace NortaRix.TallyLight.Tests
{
    /// <summary>
    /// Runs one test method again in a child Mono process: with the pty shim preloaded (serial drivers), or
    /// inside a network namespace of its own that has only loopback (the UDP broadcast).
    /// </summary>
    static class Child
    {
        const string Marker = "NORTARIX_TALLY_CHILD";

        public static bool IsSerialChild => Environment.GetEnvironmentVariable(Marker) == "serial";

        public static bool IsNetworkChild => Environment.GetEnvironmentVariable(Marker) == "netns";

        static string Exe => typeof(Child).Assembly.Location;

        static string Mono => Process.GetCurrentProcess().MainModule.FileName;

        static string Quote(string s) => "'" + s.Replace("'", "'\\''") + "'";

        public static void RunSerial(string method)
        {
            var dir = Path.Combine(Path.GetTempPath(), "nortarix-tally-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var shim = Path.Combine(dir, "libptyshim.so");
                Assert.Equal("", Run("gcc", $"-shared -fPIC -o {Quote(shim)} {Quote(Path.Combine(Path.GetDirectoryName(Exe), "ptyshim.c"))} -ldl", out var gccOutput) == 0 ? "" : gccOutput);
                RunTest(Mono, $"{Quote(Exe)} -noColor -parallelMode none -method {Quote(method)}", "serial", shim);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        public static void RunInOwnNetwork(string method)
        {
            var script = "ip link set lo up && ip route add default dev lo && exec " + Quote(Mono) + " " + Quote(Exe)
                + " -noColor -parallelMode none -method " + Quote(method);
            RunTest("unshare", "-n sh -c " + Quote(script), "netns", null);
        }

        static void RunTest(string file, string args, string kind, string preload)
        {
            var code = Run(file, args, out var output, psi =>
            {
                psi.EnvironmentVariables[Marker] = kind;
                if (preload != null)
                    psi.EnvironmentVariables["LD_PRELOAD"] = preload;
            });
            Assert.True(code == 0 && output.Contains("Total: 1, Errors: 0, Failed: 0"), output);
        }

        static int Run(string file, string args, out string output, Action<ProcessStartInfo> setup = null)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            setup?.Invoke(psi);
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var text = "";
                for (string line; !text.Contains(" Total: ") && (line = p.StandardOutput.ReadLine()) != null;)
                    text += line + "\n";
                // After its summary a Mono child may linger up to a minute at exit (a parked thread-pool
                // worker): the summary ends it.
                var ended = p.WaitForExit(text.Contains(" Total: ") ? 5000 : 120000);
                if (!ended && text.Contains(" Total: "))
                    p.Kill();
                Assert.True(ended || text.Contains(" Total: "), "child did not end: " + text);
                p.WaitForExit();
                output = text + err.Result;
                return ended ? p.ExitCode : 0;
            }
        }
    }

    /// <summary>
    /// A pseudo terminal made by socat: the driver opens Port (/dev/ttyUSB…, a name Mono lists as a serial
    /// port); the test reads what it writes and writes the answers through socat's standard streams.
    /// </summary>
    sealed class PtyPeer : IDisposable
    {
        readonly Process socat;
        readonly BlockingCollection<byte> received = new BlockingCollection<byte>();

        public string Port { get; }

        public PtyPeer(string port = null)
        {
            Port = port ?? "/dev/ttyUSBnrx" + Guid.NewGuid().ToString("N").Substring(0, 8);
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,wait-slave,link={Port} -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            var reader = new Thread(() =>
            {
                var stream = socat.StandardOutput.BaseStream;
                var buffer = new byte[256];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    for (int i = 0; i < n; i++)
                        received.Add(buffer[i]);
            }) { IsBackground = true };
            reader.Start();
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Port), "socat made no pty");
        }

        /// <summary>Reads the next count bytes the driver wrote.</summary>
        public byte[] Read(int count)
        {
            var bytes = new byte[count];
            for (int i = 0; i < count; i++)
                Assert.True(received.TryTake(out bytes[i], 60000), $"only {i} of {count} bytes came");
            return bytes;
        }

        /// <summary>Reads until the driver has written expected, and gives what came before it.</summary>
        public byte[] ReadUntil(params byte[] expected)
        {
            var seen = new System.Collections.Generic.List<byte>();
            while (seen.Count < expected.Length || !seen.Skip(seen.Count - expected.Length).SequenceEqual(expected))
            {
                Assert.True(received.TryTake(out var b, 60000), "never came: " + BitConverter.ToString(expected)
                    + " after " + BitConverter.ToString(seen.ToArray()));
                seen.Add(b);
            }
            return seen.Take(seen.Count - expected.Length).ToArray();
        }

        /// <summary>Whether socat has ended within ms: it does once the driver closes the port.</summary>
        public bool Ended(int ms) => socat.WaitForExit(ms);

        public void Write(params byte[] bytes)
        {
            socat.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
            socat.StandardInput.BaseStream.Flush();
        }

        public void Dispose()
        {
            try { socat.Kill(); } catch (InvalidOperationException) { }
            socat.WaitForExit(5000);
            File.Delete(Port);
        }
    }
}
