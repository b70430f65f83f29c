// Stand-in for OpenHardwareMonitor (not served): hardware kinds, in the order the Device Monitor casts them.
namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        TBalancer,
        Heatmaster,
        HDD
    }
}
