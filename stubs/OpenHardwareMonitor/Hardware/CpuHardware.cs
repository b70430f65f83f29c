// Stand-in for OpenHardwareMonitor (not served): the CPU from /proc/stat (load), cpufreq or /proc/cpuinfo
// (clocks) and the CPU chips under /sys/class/hwmon or CPU thermal zones (temperatures).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OpenHardwareMonitor.Hardware
{
    internal class CpuHardware : IHardware
    {
        private static readonly string[] CpuChips = { "coretemp", "k10temp", "zenpower", "cpu_thermal" };

        private readonly Sensor[] coreLoads;
        private readonly Sensor totalLoad = new Sensor("CPU Total", SensorType.Load);
        private readonly Sensor[] coreClocks;
        private readonly List<KeyValuePair<Sensor, string>> temperatures = new List<KeyValuePair<Sensor, string>>();
        private readonly ISensor[] sensors;

        // Busy and total ticks of the last pass, "cpu" line first, then one per core.
        private long[][] lastTicks;

        public CpuHardware()
        {
            lastTicks = ReadTicks();
            var cores = lastTicks.Length - 1;
            coreLoads = Enumerable.Range(1, cores).Select(i => new Sensor($"CPU Core #{i}", SensorType.Load)).ToArray();
            coreClocks = Enumerable.Range(1, cores).Select(i => new Sensor($"CPU Core #{i}", SensorType.Clock)).ToArray();
            FindTemperatures();
            var clocks = ReadClocks();
            sensors = coreLoads.Concat(new[] { totalLoad })
                .Concat(coreClocks.Where((s, i) => i < clocks.Length && clocks[i].HasValue))
                .Concat(temperatures.Select(t => t.Key))
                .ToArray();
        }

        public HardwareType HardwareType => HardwareType.CPU;

        public ISensor[] Sensors => sensors;

        /// <summary>Load in percent since the last pass, clocks in MHz, temperatures in °C.</summary>
        public void Update()
        {
            var ticks = ReadTicks();
            for (var i = 0; i < ticks.Length && i < lastTicks.Length; i++)
            {
                var busy = ticks[i][0] - lastTicks[i][0];
                var total = ticks[i][1] - lastTicks[i][1];
                var sensor = i == 0 ? totalLoad : coreLoads[i - 1];
                sensor.Value = total > 0 ? 100f * busy / total : (float?)null;
            }
            lastTicks = ticks;

            var clocks = ReadClocks();
            for (var i = 0; i < coreClocks.Length; i++)
            {
                coreClocks[i].Value = i < clocks.Length ? clocks[i] : null;
            }

            foreach (var t in temperatures)
            {
                t.Key.Value = ReadNumber(t.Value) / 1000f;
            }
        }

        /// <summary>The cpu lines of /proc/stat as {busy, total}; idle and iowait are not busy.</summary>
        private static long[][] ReadTicks()
        {
            return File.ReadAllLines("/proc/stat")
                .Where(l => l.StartsWith("cpu", StringComparison.Ordinal))
                .Select(l =>
                {
                    var v = l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
                    var total = v.Sum();
                    return new[] { total - v[3] - (v.Length > 4 ? v[4] : 0), total };
                })
                .ToArray();
        }

        private float?[] ReadClocks()
        {
            var clocks = new float?[coreClocks.Length];
            var cpuinfo = File.Exists("/proc/cpuinfo")
                ? File.ReadAllLines("/proc/cpuinfo").Where(l => l.StartsWith("cpu MHz", StringComparison.Ordinal)).ToArray()
                : new string[0];
            for (var i = 0; i < clocks.Length; i++)
            {
                var khz = ReadNumber($"/sys/devices/system/cpu/cpu{i}/cpufreq/scaling_cur_freq");
                if (khz.HasValue)
                {
                    clocks[i] = khz / 1000f;
                }
                else if (i < cpuinfo.Length && float.TryParse(cpuinfo[i].Split(':')[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz))
                {
                    clocks[i] = mhz;
                }
            }
            return clocks;
        }

        private void FindTemperatures()
        {
            if (Directory.Exists("/sys/class/hwmon"))
            {
                foreach (var chip in Directory.GetDirectories("/sys/class/hwmon").OrderBy(d => d, StringComparer.Ordinal))
                {
                    var name = ReadText(Path.Combine(chip, "name"));
                    if (!CpuChips.Contains(name))
                    {
                        continue;
                    }
                    foreach (var input in Directory.GetFiles(chip, "temp*_input").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var label = ReadText(input.Replace("_input", "_label"));
                        AddTemperature(string.IsNullOrEmpty(label) ? $"{name} {Path.GetFileName(input).Replace("_input", "")}" : label, input);
                    }
                }
            }
            if (temperatures.Count == 0 && Directory.Exists("/sys/class/thermal"))
            {
                foreach (var zone in Directory.GetDirectories("/sys/class/thermal", "thermal_zone*").OrderBy(d => d, StringComparer.Ordinal))
                {
                    var type = ReadText(Path.Combine(zone, "type"));
                    if (type.Contains("cpu") || type.Contains("pkg") || type.Contains("soc"))
                    {
                        AddTemperature(type, Path.Combine(zone, "temp"));
                    }
                }
            }
        }

        private void AddTemperature(string name, string file)
        {
            if (ReadNumber(file).HasValue)
            {
                temperatures.Add(new KeyValuePair<Sensor, string>(new Sensor(name, SensorType.Temperature), file));
            }
        }

        private static string ReadText(string file)
        {
            try
            {
                return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static float? ReadNumber(string file)
        {
            return float.TryParse(ReadText(file), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : (float?)null;
        }
    }
}
