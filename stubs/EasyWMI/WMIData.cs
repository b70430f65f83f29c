// Stand-in for EasyWMI (not served): instead of WMI it reads what this machine reports (/proc,
// /sys, /etc/os-release). GetData stores the asked properties of each instance under the alias in
// Properties, the first instance with bare keys ("Name"), later ones as "Name-1", "Name-2".
// A property this machine does not report is left out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EasyWMI
{
    public class WMIData
    {
        /// <param name="flag">Accepted as the callers pass it; the stand-in has no use for it.</param>
        public WMIData(bool flag)
        {
        }

        public Dictionary<WMI_ALIAS, Dictionary<string, string>> Properties { get; } = new Dictionary<WMI_ALIAS, Dictionary<string, string>>();

        /// <summary>Queries the comma-separated properties of every instance of the alias.</summary>
        public void GetData(WMI_ALIAS alias, string properties)
        {
            var wanted = (properties ?? "").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            var result = new Dictionary<string, string>();
            var index = 0;
            foreach (var instance in Instances(alias))
            {
                foreach (var kv in instance.Where(kv => kv.Value != null && wanted.Any(w => string.Equals(w, kv.Key, StringComparison.OrdinalIgnoreCase))))
                {
                    result[kv.Key + (index == 0 ? "" : "-" + index)] = kv.Value;
                }
                index++;
            }
            Properties[alias] = result;
        }

        private static IEnumerable<Dictionary<string, string>> Instances(WMI_ALIAS alias)
        {
            switch (alias)
            {
                case WMI_ALIAS.OPERATING_SYSTEM:
                    // Version is the kernel release here, not the Windows build number that WMI
                    // gives.
                    yield return new Dictionary<string, string>
                    {
                        ["Caption"] = KeyValues("/etc/os-release", '=').TryGetValue("PRETTY_NAME", out var name) ? name.Trim('"') : null,
                        ["Version"] = Read("/proc/sys/kernel/osrelease"),
                        ["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"
                    };
                    break;
                case WMI_ALIAS.CPU:
                    var cpu = KeyValues("/proc/cpuinfo", ':');
                    var maxKHz = Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq");
                    // Cores and logical processors are counted over all sockets into one instance,
                    // whereas WMI's processor class gives one instance per socket with that
                    // socket's counts. The logical count here is Environment.ProcessorCount.
                    var cores = File.Exists("/proc/cpuinfo")
                        ? File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(block => KeyValues(block.Split('\n'), ':'))
                            .Select(p => (p.TryGetValue("physical id", out var s) ? s : "0") + "/" + (p.TryGetValue("core id", out var c) ? c : p.TryGetValue("processor", out var n) ? n : ""))
                            .Distinct().Count()
                        : 0;
                    yield return new Dictionary<string, string>
                    {
                        ["Name"] = cpu.TryGetValue("model name", out var model) ? model : null,
                        ["MaxClockSpeed"] = long.TryParse(maxKHz, out var khz) ? (khz / 1000).ToString() : null,
                        ["NumberOfCores"] = cores > 0 ? cores.ToString() : null,
                        ["NumberOfLogicalProcessors"] = Environment.ProcessorCount.ToString()
                    };
                    break;
                case WMI_ALIAS.PHYSICAL_MEMORY:
                    // There is one instance holding MemTotal, the memory the kernel can use, which
                    // is less than what is installed; WMI's Capacity comes in one instance per
                    // memory module with that module's installed size.
                    yield return new Dictionary<string, string> { ["Capacity"] = MemInfoKb("MemTotal") is long total ? (total * 1024).ToString() : null };
                    break;
                case WMI_ALIAS.OS_MEMORY:
                    yield return new Dictionary<string, string> { ["AvailableMBytes"] = MemInfoKb("MemAvailable") is long free ? (free / 1024).ToString() : null };
                    break;
                case WMI_ALIAS.GPU:
                    // A display adapter is a DRM card; its kernel driver names it, and an in-tree
                    // driver without its own version carries the kernel's.
                    if (Directory.Exists("/sys/class/drm"))
                    {
                        foreach (var card in Directory.GetDirectories("/sys/class/drm", "card*").Where(d => !Path.GetFileName(d).Contains("-")).OrderBy(d => d))
                        {
                            if (KeyValues(Path.Combine(card, "device", "uevent"), '=').TryGetValue("DRIVER", out var driver))
                            {
                                // Name is the kernel driver's name and DriverVersion may be the
                                // kernel release, not the adapter name and driver version that WMI
                                // reports.
                                yield return new Dictionary<string, string>
                                {
                                    ["Name"] = driver,
                                    ["DriverVersion"] = Read("/sys/module/" + driver + "/version") ?? Read("/proc/sys/kernel/osrelease")
                                };
                            }
                        }
                    }
                    break;
                case WMI_ALIAS.SOUND_DEVICE:
                    // /proc/asound/cards: " 0 [PCH            ]: HDA-Intel - HDA Intel PCH"
                    if (File.Exists("/proc/asound/cards"))
                    {
                        foreach (var line in File.ReadAllLines("/proc/asound/cards").Where(l => l.Contains("]:")))
                        {
                            var open = line.IndexOf('[');
                            var close = line.IndexOf(']');
                            var dash = line.IndexOf(" - ", close, StringComparison.Ordinal);
                            // DeviceID is the ALSA card's short id, where WMI gives a Plug and
                            // Play device path.
                            yield return new Dictionary<string, string>
                            {
                                ["Name"] = dash > 0 ? line.Substring(dash + 3).Trim() : null,
                                ["DeviceID"] = open >= 0 && close > open ? line.Substring(open + 1, close - open - 1).Trim() : null
                            };
                        }
                    }
                    break;
                    // DESKTOP_MONITOR: monitor names and logical DPI are not reported outside a
                    // Windows session, so there is no instance.
            }
        }

        private static long? MemInfoKb(string key)
        {
            return KeyValues("/proc/meminfo", ':').TryGetValue(key, out var v) && long.TryParse(v.Split(' ')[0], out var kb) ? kb : (long?)null;
        }

        private static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch
            {
                return null;
            }
        }

        private static Dictionary<string, string> KeyValues(string path, char separator)
        {
            var text = Read(path);
            return KeyValues(text == null ? new string[0] : text.Split('\n'), separator);
        }

        private static Dictionary<string, string> KeyValues(IEnumerable<string> lines, char separator)
        {
            var result = new Dictionary<string, string>();
            foreach (var line in lines)
            {
                var i = line.IndexOf(separator);
                if (i > 0 && !result.ContainsKey(line.Substring(0, i).Trim()))
                {
                    result[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return result;
        }
    }
}
