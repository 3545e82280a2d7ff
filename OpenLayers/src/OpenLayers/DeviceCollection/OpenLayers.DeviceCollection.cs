/*
 * Redeclares, under OpenLayers.DeviceCollection, enums with the same names and numbers as their
 * OpenLayers.Base counterparts. These are distinct types, so moving a value between namespaces
 * requires a cast, which keeps the number.
 */
using System;
using System.Text;

namespace OpenLayers.DeviceCollection
{
    public enum Encoding
    {
        Binary = 0xC8,
        TwosComplement = 0xC9
    }
    public enum ChannelType
    {
        SingleEnded = 100,
        Differential = 101
    }
    public enum ClockSource
    {
        Internal = 400,
        External = 401
    }
    public enum DataFlow
    {
        Continuous = 800,
        SingleValue = 801,
        ContinuousPreTrigger = 804,
        ContinuousPrePostTrigger = 805
    }
    public enum CouplingType
    {
        DC = 0x0,
        AC = 0x1
    }
    public enum ChannelDataType
    {
        Int16,
        Uint16,
        Int32,
        Float,
        Double
    }

    /// <summary>
    /// Handler signatures for this namespace, each taking a sender plus event arguments.
    /// </summary>
    public delegate void BufferDoneHandler(object sender, BufferDoneEventArgs eventArgs);
    public delegate void DeviceRemovedHandler(object sender, GeneralEventArgs eventArgs);
    public delegate void DriverRunTimeErrorEventHandler(object sender, DriverRunTimeErrorEventArgs eventArgs);
}
