// Stand-in for OpenHardwareMonitor (not served): one reading of a hardware item.
namespace OpenHardwareMonitor.Hardware
{
    public interface ISensor
    {
        string Name { get; }

        SensorType SensorType { get; }

        /// <summary>Null while there is no reading.</summary>
        float? Value { get; }
    }
}
