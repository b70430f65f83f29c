/*
 * One hardware item and the sensor readings taken from it in one pass.
 */
using System.Collections.Generic;

namespace NortaRix.Device.Data;

internal class Device
{
	public DeviceType DeviceType { get; set; }

	public List<DeviceMonitorParam> Params { get; set; } = new List<DeviceMonitorParam>();
}
