/*
 * Defines logging levels as combinable bit flags; Assert is the union of the EnterExit and
 * Exception bits.
 */
using System;
using OpenLayers.DeviceCollection;


namespace OpenLayers.ZenreLia
{
	[Flags]
	internal enum LoggerLevel
	{
		None = 0x00,
		EnterExit = 0x01,
		Error = 0x2,
		Info = 0x4,
		Detailed = 0x08,
		Exception = 0x10,
		Assert = LoggerLevel.EnterExit | LoggerLevel.Exception,
		Custom = 0x20
	}

}
