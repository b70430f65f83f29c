// Stand-in for OpenHardwareMonitor (not served): a sensor whose value its hardware sets on Update.
namespace OpenHardwareMonitor.Hardware
{
    internal class Sensor : ISensor
    {
        public Sensor(string name, SensorType sensorType)
        {
            Name = name;
            SensorType = sensorType;
        }

        public string Name { get; }

        public SensorType SensorType { get; }

        public float? Value { get; set; }
    }
}
