/*
 * Opens a board and drives it in a fixed order: get the manager, check for hardware, open a device
 * by name, then for each analog subsystem set single-value data flow and call Config before
 * touching a channel. The nested using blocks dispose each subsystem before the device that handed
 * it out.
 */
using System;
using OpenLayers.Base;

// Lists the boards, opens the first, prints its identity and subsystem counts,
// reads one analog input value in volts and writes one analog output value.
static class Program
{
    static int Main()
    {
        DeviceMgr mgr = DeviceMgr.Get();
        if (!mgr.HardwareAvailable())
        {
            Console.WriteLine("No boards found.");
            // Exit code 1 marks a machine without boards; a run that gets through ends with 0.
            return 1;
        }
        string[] names = mgr.GetDeviceNames();
        Console.WriteLine("Boards: " + string.Join(", ", names));

        using (Device device = mgr.GetDevice(names[0]))
        {
            Console.WriteLine("{0}: model {1}, driver {2} {3}", device.DeviceName, device.BoardModelName, device.DriverName, device.DriverVersion);
            // {0,-18} left-aligns the subsystem type name in 18 characters, so the element counts
            // line up in one column.
            foreach (SubsystemType type in new[] { SubsystemType.AnalogInput, SubsystemType.AnalogOutput, SubsystemType.DigitalInput,
                SubsystemType.DigitalOutput, SubsystemType.CounterTimer, SubsystemType.QuadratureDecoder, SubsystemType.Tachometer })
                Console.WriteLine("  {0,-18} {1}", type, device.GetNumSubsystemElements(type));

            // Asking for element 0 only when the count is above zero keeps a board without analog
            // input from failing here.
            if (device.GetNumSubsystemElements(SubsystemType.AnalogInput) > 0)
                using (AnalogInputSubsystem ai = device.AnalogInputSubsystem(0))
                {
                    ai.DataFlow = DataFlow.SingleValue;
                    ai.Config();
                    // The arguments are channel 0 and gain 1.0; F4 prints the volts with four
                    // decimals.
                    Console.WriteLine("Analog input 0, channel 0: {0:F4} V", ai.GetSingleValueAsVolts(0, 1.0));
                }

            if (device.GetNumSubsystemElements(SubsystemType.AnalogOutput) > 0)
                using (AnalogOutputSubsystem ao = device.AnalogOutputSubsystem(0))
                {
                    ao.DataFlow = DataFlow.SingleValue;
                    ao.Config();
                    ao.SetSingleValueAsVolts(0, 2.5);
                    Console.WriteLine("Analog output 0, channel 0: 2.5 V written");
                }
        }
        return 0;
    }
}
