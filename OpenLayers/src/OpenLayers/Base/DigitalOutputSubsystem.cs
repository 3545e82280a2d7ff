using System;
using OpenLayers.ZenreLia;
using Acquisition;

namespace OpenLayers.Base
{
    /// <summary>
    /// Subsystem that can be used for digital output.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The digital output subsystem outputs bits to the digital output lines. Depending on the
    /// features of the device, you may be able to write to the 
    /// bit subset of the digital output lines. 
    /// </para><para>
    /// To create and use a DigitalOuputSubsystem instance, first make a connection to 
    /// the device using the Device class, and then use the device's 
    /// CreateSubsystem method to create an instance and put it in the Unconfigured state.
    /// </para>
    /// </remarks>
    /// <example>
    /// <para>
    /// The following is a C# example of creating a Device object
    /// and then a DigitalOutputSubsystem for a device named "/dev/dhdmm".
    /// </para><code> 
    /// Device oDev = DeviceMgr.Get().GetDevice("/dev/dhdmm"); 
    /// DigitalOutputSubsystem oDout = (DigitalOutputSubsystem)oDev.CreateSubsystem(SubsystemType.DigitalOutput, 0);
    /// </code></example>
    public class DigitalOutputSubsystem : SubsystemBase
    {
        private bool mbDisposed = false;
        //declare a logging object to be used for logging within this class
        private static Logger logger = new Logger(StringTable.ReadString(5016));

        /// <summary> Constructor. </summary>
        /// <param name="device">The device that owns this subsystem.</param>
        /// <param name="element">The subsystem's element.</param>
        public DigitalOutputSubsystem(Device device, int element) : base(device, SubsystemType.DigitalOutput, element)
        {
            logger.BeginScope("DigitalOutputSubsystem Constructor");
            SetDefaultConfig();
            driverHandle.Dispose();
            driverHandle = null;
            logger.EndScope("DigitalOutputSubsystem Constructor");
        }

        /// <summary>Dispose of the DigitalOutputSubsystem and release unmanaged resources.</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!mbDisposed)
            {
                try
                {
                    if (streamController != null)
                    {
                        streamController.Dispose();
                    }
                    mbDisposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Return a string representing the object.
        /// </summary>
        /// <returns>string.</returns>
        public override string ToString()
        {
            return String.Format("DigitalOutputSubsystem, element {0}", this.mElement);
        }

        /// <summary>
        /// Set a value from the current buffer.
        /// </summary>
        /// <param name="inCodeValue">Value to be set in DigitalOutputSubsystem </param>
        public void SetSingleValue(int inCodeValue)
        {
            DtIoctl.SINGLE_VALUE_INFO svi = new DtIoctl.SINGLE_VALUE_INFO();
            svi.Channel = 0;
            // The gain is fixed at 1 and only channel 0 is written, so the whole port is set to
            // inCodeValue at once.
            ValueConverter.SplitDouble(1d, ref svi.Gain);
            svi.bAutoRange = false;
            svi.Value = inCodeValue;
            DtIoctl.SingleValueInterop sv = new DtIoctl.SingleValueInterop(ref svi);
            sv.ssType = SubsystemType.DigitalOutput;
            sv.ssElement = mElement;
            sv.ssState = state;
            // The driver's status is the only check made; the subsystem state is not tested before
            // writing.
            ErrorCode status = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_SETSINGLEVALUE, sv);

            if ((int)status != 0)
            {
                throw new OlException(new OlError(status), this);
            }
        }
    }   //end class DigitalOutputSubsystem
}
