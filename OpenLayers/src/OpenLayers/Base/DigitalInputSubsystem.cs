using System;
using OpenLayers.ZenreLia;
using Acquisition;


namespace OpenLayers.Base
{
    /// <summary> 
    /// Subsystem that can be used for digital input.
    /// </summary>
    /// <remarks> 
    /// <para>
    /// The Digital Input subsystem samples digital input lines to determine the state 
    /// of the inputs. Depending on the capabilities of the device, reading the
    /// current value, reading the interrupt-on-change state, and generating events on 
    /// state change are supported. 
    /// </para><para>
    /// To create a uses a DigitalInputSubsystem instance, first make a connection to 
    /// the device using the Device class, then use the device's 
    /// CreateSubsystem method to create instance and put it into Unconfigured state. 
    /// </para>
    /// </remarks>
    /// <example> 
    /// <para> 
    /// The following is a C# example of creating a Device object
    /// and then a DigitalInputSubsystem for a device named "/dev/dhdmm".
    /// </para><code> 
    /// Device oDev = DeviceMgr.Get().GetDevice("/dev/dhdmm"); 
    /// DigitalInputSubsystem oDin = (DigitalInputSubsystem)oDev.CreateSubsystem(SubsystemType.DigitalInput, 0);
    /// </code></example>
    public class DigitalInputSubsystem : SubsystemBase
    {
        private bool mbDisposed = false;
        //declare a logging object to be used for logging within this class
        private static Logger logger = new Logger(StringTable.ReadString(4837));

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="device">The device that owns this subsystem.</param>
        /// <param name="element">The subsystem's element.</param>
        public DigitalInputSubsystem(Device device, int element) : base(device, SubsystemType.DigitalInput, element)
        {
            // The default configuration is built and then released straight away, so no default
            // config object outlives construction.
            logger.BeginScope("DigitalInputSubsystem Constructor");
            SetDefaultConfig();
            driverHandle.Dispose();
            driverHandle = null;
            logger.EndScope("DigitalInputSubsystem Constructor");
        }

        /// <summary>Dispose of the DigitalInputSubsystem and release unmanaged resources.</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing, so the control handle is disposed
            // at most once.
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
                    // The base class is always disposed, even if disposing the control handle
                    // throws.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Read-only property that indicates whether the device supports an
        /// interrupt on 1-bit change.
        /// </summary>
        /// <remarks>
        /// This property's value is determined by the driver class.
        /// Some device drivers provide a check box for the Interrupt On Change feature
        /// in their Properties dialog. 
        /// <para>
        /// Interrupt on change allows a single bit in the digital I/O subsystem to
        /// generate an interrupt when it changes states. 
        /// </para>
        /// </remarks>
        public bool SupportsInterruptOnChange
        {
            get
            {
                return supportsInterruptOnChange;
            }
        }


        /// <summary>
        /// Return a string representing the object.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return String.Format("DigitalInputSubsystem, element {0}", this.mElement);
        }


        /// <summary>
        /// Begin acquisition with the current configuration.
        /// </summary>
        /// <remarks>
        /// <para>
        /// After calling this function, the subsystem transitions from the
        /// Configured state to the Running state. Some
        /// properties that were previously writeable for the subsytem are
        /// now read-only, e.g., their values cannot be changed until after returning
        /// to the Configured state by calling Stop or Abort.
        /// </para><para>
        /// This digital input subsystem must be in the Configured state when calling this function.
        /// </para>
        /// </remarks>
        public override void Start()
        {
            logger.BeginScope("Start");
            DtIoctl.DriverMessageInterop driverMessage = new DtIoctl.DriverMessageInterop();
            driverMessage.ssType = SubsystemType;
            driverMessage.ssElement = mElement;
            driverMessage.ssState = state;

            ErrorCode status = ErrorCode.NoError;

            // The checks run in a fixed order and only the first failing one sets the status, so a
            // subsystem that lacks continuous mode reports NotSupported before any state error.
            if (SupportsContinuous == false)
            {
                status = ErrorCode.NotSupported;
            }
            // Check whether subsystem does not support continuous start
            else if (IsContinuousFlow() == false)
            {
                status = ErrorCode.DataFlowMismatch;
            }
            // Check if attempting to start a subsystem that is currently in the process of stopping
            else if (IsStopping())
            {
                status = ErrorCode.SubsystemStopping;
            }
            // Check if attempting to start a subsystem that is currently running
            else if (IsRunningState())
            {
                status = ErrorCode.AlreadyRunning;
            }
            // Check that the subsystem is already configured
            else if (!IsConfigured())
            {
                status = ErrorCode.NotConfigured;
            }

            // All precondition failures are raised here, before any request reaches the driver, so
            // the state stays as it was.
            if ((int)status != 0)
            {
                logger.WriteLineIfEnabled(LoggerLevel.Error, "Throwing OlException for unexpected error");
                throw new OlException(new OlError(status), this);
            }

            // The state changes to Running only after the driver accepts the start request; if the
            // call fails, the state is left unchanged.
            status = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_START, driverMessage);
            if ((int)status != 0)
            {
                logger.WriteLineIfEnabled(LoggerLevel.Error, "Throwing OlException for unexpected error");
                throw new OlException(new OlError(status), this);
            }

            // Update the state
            state = States.Running;
            logger.EndScope("Start");
        }
        /// <summary>
        /// Stop acquiring data.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Stop transfering data to/from the subsystem allowing for the completion of in-process buffers.
        /// It may take a while (several seconds) for all data transfer and for the subsystem to transition from the
        /// Running to the Configured state.
        /// </para>
        /// </remarks>
        public override void Stop()
        {
            logger.BeginScope("Stop");
            ErrorCode status = ErrorCode.NoError;

            // This check is not chained to the ones below, so a later data-flow or state failure
            // overwrites NotSupported and decides which error is thrown.
            if (SupportsContinuous == false)
            {
                status = ErrorCode.NotSupported;
            }

            if (IsContinuousFlow() == false)
            {
                status = ErrorCode.DataFlowMismatch;

            }
            // Check if attempting to start a subsystem that is currently in the process of stopping
            else if (IsStopping())
            {
                status = ErrorCode.SubsystemStopping;
            }
            // Check that the subsystem is already running
            else if (!IsRunningState())
            {
                status = ErrorCode.NotRunning;
            }

            if ((int)status != 0)
            {
                logger.WriteLineIfEnabled(LoggerLevel.Error, "Throwing OlException for unexpected error");
                throw new OlException(new OlError(status), this);
            }

            // Update the state
            state = States.Stopping;

            streamController.PostCommand(16489);
            logger.EndScope("Stop");
        }
        /// <summary>
        /// Attempt to abort data acquisition, transitioning the subsystem from
        /// the Running state to the Configured state immediately, even
        /// if there are buffers that have not been fully transferred.      
        /// </summary>
        public override void Abort()
        {
            logger.BeginScope("Abort");
            ErrorCode status = ErrorCode.NoError;

            // When any check fails, the status is set but the throw sits only in the final branch,
            // so that failure ends the method without an exception or a command.
            if (SupportsContinuous == false)
            {
                status = ErrorCode.NotSupported;
            }

            // Check if attempting to start a subsystem that is currently in the process of stopping
            else if (IsStopping())
            {
                status = ErrorCode.SubsystemStopping;
            }
            // Check that the subsystem is already running
            else if (!IsRunningState())
            {
                status = ErrorCode.NotRunning;
            }

            else
            {
                if ((int)status != 0)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, "Throwing OlException for unexpected error");
                    throw new OlException(new OlError(status), this);
                }

                // Update the state
                state = States.Aborting;

                streamController.PostCommand(16493);
            }
            logger.EndScope("Abort");
        }
        /// <summary>
        /// Sample a digital input port, returning the current state.
        /// </summary>
        public int GetSingleValue()
        {
            DtIoctl.SINGLE_VALUE_INFO svi = new DtIoctl.SINGLE_VALUE_INFO();
            // Only channel 0 is read; the whole port comes back as one integer in Value.
            svi.Channel = 0;
            svi.bAutoRange = false;
            DtIoctl.SingleValueInterop sv = new DtIoctl.SingleValueInterop(ref svi);
            sv.ssType = SubsystemType.DigitalInput;
            sv.ssElement = mElement;
            sv.ssState = state;
            ErrorCode status = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_GETSINGLEVALUE, sv);

            if ((int)status != 0)
            {
                throw new OlException(new OlError(status), this);
            }
            // Value is read from svi after the call, so this relies on the driver writing its
            // result back through the interop wrapper that was built from svi.
            return svi.Value;
        }

        /// <summary>
        /// Write the interrupt-on-change mask.
        /// </summary>
        /// <param name="interruptOnChangeMask">
        /// Each bit set to 1 represents a digital bit that will cause an
        /// interrupt when it changes states.
        /// </param><remarks>
        /// <para>
        /// Interrupt on change allows a single bit in the digital I/O subsystem to
        /// generate an interrupt when it changes state. Set bits in the interruptOnChange
        /// mask indicate which bits will generate an interrupt.
        /// </para><para>
        /// If the device doesn't support interrupting on a change by an individual
        /// state, then an exception is thrown indicating failure.
        /// </para>
        /// </remarks>
        [CLSCompliant(false)]
        public void WriteInterruptOnChangeMask(uint interruptOnChangeMask)
        {
            ErrorCode status = ErrorCode.NoError;

            // The mask can only be changed while the subsystem is not running.
            if (!IsConfigurable())
                throw new OlException(new OlError(ErrorCode.AlreadyRunning), this);

            // This checks it it's possible to configure interrupt on change
            // Some driver support setting via IOCTL, others via registry and/or sysfs
            if (SupportsInterruptOnChange)
            {
                // Each driver family keeps the mask in a different place: some in a diagnostic
                // register and some in the driver-specific hardware info. Drivers not listed here
                // report NotSupported even when the device claims the feature.
                if (Device.DriverName == "daqboard2k" || Device.DriverName == "daq1200")
                {
                    // Only the low 8 bits are written; for example, a mask of 0x1234 writes 0x34.
                    Device.DiagWriteReg(0x4004, interruptOnChangeMask & 0xFF, 1);
                }
                else if (Device.DriverName == "n1203as" || Device.DriverName == "iotiny-d4" || Device.DriverName == "iotiny-d8" || Device.DriverName == "iotinye")
                {
                    DtIoctl.HARDWARE_INFO hwInfo = Device.ReadHardwareInfo();
                    uint mask = 0xFF;

                    // This driver takes a 16-bit mask and the others here take 8 bits, so 0x12345
                    // is stored as 0x2345 for it and 0x45 for the others.
                    if (Device.DriverName == "n1203as")
                        mask = 0xFFFF;

                    interruptOnChangeMask &= mask;
                    // The rest of the hardware info is read first and written back unchanged, so
                    // only the first driver-specific slot changes.
                    hwInfo.DriverSpecificInfo[0] = interruptOnChangeMask;
                    Device.WriteHardwareInfo(hwInfo);

                }
                else if (Device.DriverName == "dipdaq")
                {
                    Device.DiagWriteReg(0x4000, interruptOnChangeMask & 0xFF, 1);
                }
                else
                {
                    status = ErrorCode.NotSupported;
                }
            }
            else
            {
                status = ErrorCode.NotSupported;
            }

            if ((int)status != 0)
            {
                throw new OlException(new OlError(status), this);
            }

        }

        /// <summary>
        /// Read the interrupt-on-change mask.
        /// </summary>
        /// <returns>
        /// The value of the interrupt-on-change mask.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Interrupt on change allows a single bit in the digital I/O subsystem to
        /// generate an interrupt when it changes state.  Set bits in the interruptOnChange
        /// mask indicate which bits will generate an interrupt.
        /// </para>
        /// </remarks>
        [CLSCompliant(false)]
        public uint ReadInterruptOnChangeMask()
        {
            uint mask = 0;
            ErrorCode status = ErrorCode.NoError;

            // This checks it it's possible to configure interrupt on change
            // Some driver support setting via IOCTL, others via registry and/or sysfs
            if (SupportsInterruptOnChange)
            {
                // This list differs from the one in WriteInterruptOnChangeMask: "daq1200" is not
                // listed here, so reading its mask ends in NotSupported.
                if (Device.DriverName == "daqboard2k")
                {
                    mask = Device.DiagReadReg(0x4004, 1);
                }
                else if (Device.DriverName == "n1203as" || Device.DriverName == "iotiny-d4" || Device.DriverName == "iotiny-d8" || Device.DriverName == "iotinye")
                {
                    uint mask1 = 0xFF;

                    if (Device.DriverName == "n1203as")
                        mask1 = 0xFFFF;

                    DtIoctl.HARDWARE_INFO hwInfo = Device.ReadHardwareInfo();
                    // The same width mask used when writing is applied, so stray upper bits in the
                    // stored value are not returned.
                    mask = hwInfo.DriverSpecificInfo[0] & mask1;
                }
                else if (Device.DriverName == "dipdaq")
                {
                    mask = Device.DiagReadReg(0x4000, 1);
                }
                else
                {
                    status = ErrorCode.NotSupported;
                }
            }

            // If reading the Smi information not supported by driver then throw exception
            else
            {
                status = ErrorCode.NotSupported;
            }

            if ((int)status != 0)
            {
                throw new OlException(new OlError(status), this);
            }

            return mask;
        }
        /// <summary>
        /// Configure digital input subsytem.
        /// </summary>
        internal override void Resume()
        {
            logger.BeginScope("Config");
            DtIoctl.DriverMessageInterop driverMessage = new DtIoctl.DriverMessageInterop();
            driverMessage.ssType = SubsystemType;
            driverMessage.ssElement = mElement;
            driverMessage.ssState = state;

            ErrorCode status = ErrorCode.NoError;
            // No error situations to check for in this function

            status = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_STOP, driverMessage);

            if ((int)status != 0)
            {
                logger.WriteLineIfEnabled(LoggerLevel.Error, "Throwing OlException for unexpected error");
                throw new OlException(new OlError(status), this);
            }
            logger.EndScope("Config");
        }

        /// <summary>
        /// Unconfigure diigital input subsytem.
        /// </summary>
        internal override void Flush()
        {
            logger.BeginScope("Unconfig");
            DtIoctl.DriverMessageInterop driverMessage = new DtIoctl.DriverMessageInterop();
            driverMessage.ssType = SubsystemType;
            driverMessage.ssElement = mElement;
            driverMessage.ssState = state;

            ErrorCode status = ErrorCode.NoError;
            // No error situations to check for in this function

            status = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_ABORT, driverMessage);

            if ((int)status != 0)
            {
                logger.WriteLineIfEnabled(LoggerLevel.Error, "Throwing OlException for unexpected error");
                throw new OlException(new OlError(status), this);
            }
            logger.EndScope("Unconfig");
        }

        /// <summary>
        /// Occurs when an assigned bit in the digital input subsystem changes state.
        /// </summary>
        public event InterruptOnChangeHandler InterruptOnChangeEvent
        {
            add
            {
                // Handlers are attached to the shared DriverEvents source, not kept on this
                // instance.
                Events.InterruptOnChange += value;
            }
            remove
            {
                Events.InterruptOnChange -= value;
            }
        }
    }  // end class DigitalInputSubsystem
}
