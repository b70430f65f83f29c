/*
 * One polling snapshot; Program builds a fresh one each pass and sends it.
 */
using System.Collections.Generic;

namespace NortaRix.Device.Data;

internal class Computer
{
	public List<Device> Devices { get; set; } = new List<Device>();
}
