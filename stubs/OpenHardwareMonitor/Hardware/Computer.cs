// Stand-in for OpenHardwareMonitor (not served): the hardware of this machine, read from /proc and /sys
// (Linux). CPU load, clocks and temperatures, and memory; no GPU or other hardware.
using System.Collections.Generic;

namespace OpenHardwareMonitor.Hardware
{
    public class Computer
    {
        private bool open;
        private CpuHardware cpu;
        private MemoryHardware ram;

        public bool CPUEnabled { get; set; }

        public bool GPUEnabled { get; set; }

        public bool RAMEnabled { get; set; }

        /// <summary>The enabled hardware found while open; the flags may be set after Open.</summary>
        public IHardware[] Hardware
        {
            get
            {
                var list = new List<IHardware>();
                if (open && CPUEnabled)
                {
                    list.Add(cpu ?? (cpu = new CpuHardware()));
                }
                if (open && RAMEnabled)
                {
                    list.Add(ram ?? (ram = new MemoryHardware()));
                }
                return list.ToArray();
            }
        }

        public void Open()
        {
            open = true;
        }

        public void Close()
        {
            open = false;
            cpu = null;
            ram = null;
        }
    }
}
