// Stand-in for OpenHardwareMonitor (not served): memory use from /proc/meminfo.
using System.Collections.Generic;
using System.IO;

namespace OpenHardwareMonitor.Hardware
{
    internal class MemoryHardware : IHardware
    {
        private readonly Sensor load = new Sensor("Memory", SensorType.Load);
        private readonly Sensor used = new Sensor("Used Memory", SensorType.Data);
        private readonly Sensor available = new Sensor("Available Memory", SensorType.Data);

        public HardwareType HardwareType => HardwareType.RAM;

        public ISensor[] Sensors => new ISensor[] { load, used, available };

        /// <summary>Load in percent, used and available memory in GB (MemTotal less MemAvailable is used).</summary>
        public void Update()
        {
            var kb = new Dictionary<string, float>();
            foreach (var line in File.ReadAllLines("/proc/meminfo"))
            {
                var parts = line.Split(new[] { ':', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value))
                {
                    kb[parts[0]] = value;
                }
            }
            if (!kb.TryGetValue("MemTotal", out var total) || !kb.TryGetValue("MemAvailable", out var free) || total <= 0)
            {
                return;
            }
            const float KbPerGb = 1024f * 1024f;
            available.Value = free / KbPerGb;
            used.Value = (total - free) / KbPerGb;
            load.Value = 100f * (total - free) / total;
        }
    }
}
