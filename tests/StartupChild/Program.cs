// The launcher tests' child, started by Startup.exe as app/nortarix.exe. Each run appends
// "args (tab-separated)|working folder|daemonPID" to the file named by STARTUP_CHILD_RECORD, then
// plays that file's script "<record>.<run>": a line "file <bytes> <path>" writes a file of that
// size, a line "dir <path>" creates a folder, any other line is printed to stdout; then it exits.
using System;
using System.IO;

namespace StartupChild
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var record = Environment.GetEnvironmentVariable("STARTUP_CHILD_RECORD");
            var run = File.Exists(record) ? File.ReadAllLines(record).Length : 0;
            File.AppendAllText(record, string.Join("\t", args) + "|" + Directory.GetCurrentDirectory() + "|" + Environment.GetEnvironmentVariable("daemonPID") + "\n");
            var script = record + "." + run;
            if (File.Exists(script))
            {
                foreach (var line in File.ReadAllLines(script))
                {
                    if (line.StartsWith("file "))
                    {
                        var parts = line.Split(new[] { ' ' }, 3);
                        Directory.CreateDirectory(Path.GetDirectoryName(parts[2]));
                        File.WriteAllBytes(parts[2], new byte[long.Parse(parts[1])]);
                    }
                    else if (line.StartsWith("dir "))
                    {
                        Directory.CreateDirectory(line.Substring(4));
                    }
                    else
                    {
                        Console.WriteLine(line);
                    }
                }
            }
            return 0;
        }
    }
}
