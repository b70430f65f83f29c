// Stand-in for OpenHardwareMonitor (not served): sensor kinds, in the order the Device Monitor casts them.
namespace OpenHardwareMonitor.Hardware
{
    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Flow,
        Control,
        Level,
        Factor,
        Power,
        Data,
        SmallData,
        Throughput
    }
}
