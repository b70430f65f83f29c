/*
 * Program casts the library's hardware type into this by numeric value, so member order matters.
 */
namespace NortaRix.Device.Data;

internal enum DeviceType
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
