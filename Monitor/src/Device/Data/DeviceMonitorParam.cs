/*
 * One sensor reading; value is 0 when the sensor had no current value.
 */
namespace NortaRix.Device.Data;

internal class DeviceMonitorParam
{
	public ParamType type { get; set; }

	public string? name { get; set; }

	public float value { get; set; }
}
