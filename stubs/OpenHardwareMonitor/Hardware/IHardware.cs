// Stand-in for OpenHardwareMonitor (not served): a hardware item whose sensors Update refreshes.
namespace OpenHardwareMonitor.Hardware
{
    public interface IHardware
    {
        HardwareType HardwareType { get; }

        ISensor[] Sensors { get; }

        void Update();
    }
}
