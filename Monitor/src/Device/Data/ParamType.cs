/*
 * Program casts the library's sensor type into this by numeric value, so member order matters.
 */
namespace NortaRix.Device.Data;

internal enum ParamType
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
