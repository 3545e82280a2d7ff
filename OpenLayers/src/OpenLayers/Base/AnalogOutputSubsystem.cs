using System;
using Acquisition;
using OpenLayers.ZenreLia;

namespace OpenLayers.Base
{
    /// <summary>
    /// Class to manage an Open Layers analog output subsystem, which Output analog (voltage) values. 
    /// </summary>
    public class AnalogOutputSubsystem : AnalogSubsystem
    {
        #region Members
        /// <summary>
        /// Placed in every channel slot of a multi-value write that the caller did not name, so
        /// those slots are distinct from any requested value.
        /// </summary>
        internal const int UnsetRawValue = 0x40808080;
        private bool mDisposed = false;
        private static Logger mLogger = new Logger(StringTable.ReadString(1722));

        private const uint IOCTL_OLDA_SET_SINGLE_VALUE = 0x22240C;
        private const uint IOCTL_OLDA_START = 0x222418;
        private const uint IOCTL_OLDA_RESET = 0x22241C;
        private const uint IOCTL_OLDA_FLUSH = 0x22242C;
        private const uint IOCTL_OLDA_SET_SINGLE_VALUES = 0x222488;
        private const uint IOCTL_OLDA_MUTE = 0x2224A0;
        private const uint IOCTL_OLDA_UNMUTE = 0x2224A4;
        #endregion

        #region Constructors
        /// <summary> 
        /// Creates a new AnalogOutputSubsystem object.
        /// </summary>
        /// <param name="device"> Device object that this subsystem belongs to. </param>
        /// <param name="element"> The element (of the class of the device object e.g. its input subsystem) that this object represents. </param>
        /// <remarks> This class is typically not instantiated directly by a client application - An instance is obtained from the SubsystemCollection
        /// collection, belonging to a parent Device object.
        /// </remarks>
        public AnalogOutputSubsystem(Device device, int element)
            : base(device, SubsystemType.AnalogOutput, element)
        {
            mLogger.BeginScope(StringTable.ReadString(1669));
            // Defaults must be loaded before the property reader is released two lines below.
            SetDefaultConfig();
            // The property reader is used only while the default configuration is loaded. It is
            // released here, and any later use of driverHandle will see null.
            driverHandle.Dispose();
            driverHandle = null;
            mLogger.EndScope(StringTable.ReadString(1669));
        }
        #endregion

       
        #region Destructor
        /// <summary>
        /// Destructor for the object
        /// </summary>
        ~AnalogOutputSubsystem()
        {
            // The finalizer calls the public Dispose, which leads to the Dispose(bool) override
            // below.
            Dispose();
        }

        #region Dispose
        /// <summary>
        /// Disposes the object
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guards against disposing twice, since both the finalizer and an explicit Dispose can
            // reach this point.
            if (!mDisposed)
            {
                try
                {
                    // Buffer queues are disposed before the base class, and the base dispose runs
                    // even if this throws.
                    if (streamController != null) streamController.Dispose();
                    // The flag is set only after the queues are disposed without error, so a
                    // failed dispose is attempted again on the next call.
                    mDisposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
        #endregion
        #endregion

        #region properties
        /// <summary> 
        /// Gets or sets the buffer wraparound mode. In wraparound mode the driver re-writes already-used buffers and re-uses them.
        /// </summary>
        /// <remarks> To use wraparound, a set of buffers should be queued before starting, and the WrapSingleBuffer property set to True. This will cause the first 
        /// single-buffer to be written and complete, and then immediately start re-writing it. To stop the wraparound mode, set WrapSingleBuffer to False, and the process 
        /// will wind down once the final buffer has been written.
        /// This capability may be used to continuously write the same data to the subsystem - e.g. for a clock source using a single cycle of a waveform.
        /// </remarks>
        public bool WrapSingleBuffer
        {
            get { return this.WrapSetting == WrapMode.Single; }
            // Any false value maps to WrapMode.None and true to WrapMode.Single, so no other wrap
            // mode can be set through this property.
            set { this.WrapSetting = ((value == false) ? WrapMode.None : WrapMode.Single); }
        }

        /// <summary> 
        /// Indicates whether the subsystem driver supports the Wraparound mode. 
        /// </summary>
        /// <remarks> For more information on wrapping around, see the WrapSingleBuffer property description. </remarks>
        public bool SupportsWrapSingle { get { return SupportsSingleWrap; } }

        /// <summary> 
        /// Indicates whether the subsystem driver supports muting. 
        /// </summary>
        /// <remarks> If muting is supported, then the Mute and UnMute methods can be used.
        /// </remarks>
        public bool SupportsMute { get { return mSetLastValueSupported; } }
        #endregion

        #region methods
        /// <summary> 
        /// Returns a string which represents the object. 
        /// </summary>
        public override string ToString()
        {
            // The element number is formatted into a string table entry, so subsystems of the same
            // type can be told apart.
            return string.Format(StringTable.ReadString(1580), mElement);
        }

        /// <summary> 
        /// Starts output on the subsystem using the buffers queued to it.
        /// </summary>
        /// <remarks> 
        /// The subsystem must be configured and at least one buffer must be queued before Start is called.
        /// </remarks>
        public override void Start()
        {
            mLogger.BeginScope(StringTable.ReadString(995));

            // Complete error checking first
            DtIoctl.DriverMessageInterop OlStart = new DtIoctl.DriverMessageInterop();
            OlStart.ssType = this.SubsystemType;
            OlStart.ssElement = mElement;
            OlStart.ssState = state;
            ErrorCode error = ErrorCode.NoError;

            if(!this.SupportsContinuous )
                error = ErrorCode.NotSupported;
            // The state checks form an else-if chain, so only the first failing condition sets the
            // error. Their order sets which error the caller sees when several conditions apply.
            if (!IsContinuousFlow())
                error = ErrorCode.DataFlowMismatch;
            else if (IsRunningState())
                error = ErrorCode.AlreadyRunning;
            else if (IsStopping())   //i.e. stopping
                error = ErrorCode.SubsystemStopping;
            else if (!IsConfigured())
                error = ErrorCode.NotConfigured;
            else if (mBufferQueue.QueuedCount == 0)
                error = ErrorCode.NoQueuedBuffers;

            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            //All's ok, lets start the subsystem
            streamController.PostCommand(0x4068);

            // The start request sends the state as it was before starting, because state is
            // updated only after this call succeeds.
            error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_START, OlStart);
            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }
    
            // The state becomes Running only after the driver accepts the start. If the start
            // request is refused, the exception leaves the previous state in place.
            state = States.Running;
    
            mLogger.EndScope(StringTable.ReadString(995));
        }

        /// <summary> 
        /// Stops acquisition or generation on the subsystem immediately at the end of the current cycle.
        /// </summary>
        /// <remarks> The subsystem remains configured and armed so Start may be called once more to resume acquisition/generation.
        /// <para> This function is intended for normal termination of a subsystem. It will stop the subsystem as soon as it reaches the end of a cycle. That could seemingly lead the 
        /// Stop method's execution freezing until the operation finishes if really small buffers are queued. This would be just a temporary stasis until the current 
        /// cycle finishes as the subsystem always completes the current cycle. In the worst case scenario you will have to wait the time it takes for the subsystem to process
        /// the currently queued buffers. So if you can't wait for the cycle, use the Abort method instead.</para>
        /// </remarks>
        public override void Stop()
        {
            mLogger.BeginScope(StringTable.ReadString(1006));
            ErrorCode error = ErrorCode.NoError;
    
            //Complete error checking first
            if (!this.SupportsContinuous)
                error = ErrorCode.NotSupported;
            if (!IsContinuousFlow())
                error = ErrorCode.DataFlowMismatch;
            else if (!IsRunning)
                error = ErrorCode.NotRunning;
            else if (IsStopping())
                error = ErrorCode.SubsystemStopping;

            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            //Request a stop
            state = States.Stopping;
            streamController.PostCommand(0x4069);
    
            mLogger.EndScope(StringTable.ReadString(1006));
        }
    
        /// <summary> 
        /// Causes an immediate abort of data acquisition or generation on the subsystem. 
        /// </summary>
        /// <remarks> 
        /// The subsystem remains configured and armed so Start may be called once more to resume 
        /// acquisition/generation. The difference with the Stop method is that the Abort method 
        /// will stop operations immediately, potentially while the last DMA buffer is queued. 
        /// </remarks>
        public override void Abort()
        {
            mLogger.BeginScope(StringTable.ReadString(1015));
            ErrorCode error = ErrorCode.NoError;

            // Complete error checking first
            if(!this.SupportsContinuous)
                error = ErrorCode.NotSupported;
            else if (!IsRunning)
                error = ErrorCode.NotRunning;
            else if (IsStopping())
                error = ErrorCode.SubsystemStopping;

            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            //Request an abort
            state = States.Aborting;
            streamController.PostCommand(0x406D);
    
            mLogger.EndScope(StringTable.ReadString(1015));
        }

        /// <summary> 
        /// Causes the subsystem driver to continually output the last written data value to all channels of the output subsystem. 
        /// </summary>
        /// <remarks> Note that this method only works if the subsystem supports muting (see SupportsMute).
        /// </remarks>
        public void Mute()
        {
            mLogger.BeginScope(StringTable.ReadString(1647));
            ErrorCode error = ErrorCode.NoError;

            // Complete error checking first
            if (!this.SupportsMute) error = ErrorCode.NotSupported;

            if(error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            DtIoctl.DriverMessageInterop OlMute = new DtIoctl.DriverMessageInterop();
            OlMute.ssType = this.SubsystemType;
            OlMute.ssElement = mElement;
            // The driver message carries the subsystem type, element and current state, and every
            // request in this class fills it the same way.
            OlMute.ssState = state;

            error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_MUTE, OlMute);
            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            mLogger.EndScope(StringTable.ReadString(1647));
        }
        
        /// <summary> 
        /// UnMutes the subsystem.
        /// </summary>
        public void UnMute()
        {
            mLogger.BeginScope(StringTable.ReadString(1656));
            ErrorCode error = ErrorCode.NoError;

            // Complete error checking first
            if (!this.SupportsMute) error = ErrorCode.NotSupported;

            if(error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            DtIoctl.DriverMessageInterop OlUnMute = new DtIoctl.DriverMessageInterop();
            OlUnMute.ssType = this.SubsystemType;
            OlUnMute.ssElement = mElement;
            OlUnMute.ssState = state;

            error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_UNMUTE, OlUnMute);
            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            mLogger.EndScope(StringTable.ReadString(1656));
        }

        /// <summary> 
        /// Outputs the specified scaled single analog voltage value for the specified channel. 
        /// </summary>
        /// <param name="channel"> The subsystem channel number. </param>
        /// <param name="inValue"> The Voltage value to be output. </param>
        /// <remarks> The driver checks to see if the subsystem is busy doing DMA operations. If so, single value operations are
        /// prohibited and the call flagged with an error. No additional device configuration is required and no queued buffers are needed.
        /// The subsystem need not be configured or armed, and may (should) be stopped.
        /// Note that if the subsystem is currently configured, the single voltage value is expected to be within the voltage 
        /// range previously selected.
        /// </remarks>
        public void SetSingleValueAsVolts(int channel, double inValue)
        {
            // Volts are converted to a raw count at unity gain and then sent through the raw path,
            // so both methods apply the same validation.
            SetSingleValueAsRaw(channel, VoltsToRawValue(inValue, 1.0));
        }

        /// <summary> 
        /// Sets the specified raw single analog value for the specified channel. 
        /// </summary>
        /// <param name="channel"> The subsystem channel number. </param>
        /// <param name="inRawValue"> Raw analog integer value to be output. </param>
        /// <remarks> The driver checks to see if the subsystem is busy doing DMA operations. If so, single value operations are prohibited 
        /// and the call is flagged with an error. No device configuration is required and no queued buffers are needed.
        /// The subsystem need not be configured or armed, and may (should) be stopped.
        /// For more information on using single values, see the SetSingleValueAsVolts method remarks.
        /// </remarks>
        public void SetSingleValueAsRaw(int channel, int inRawValue)
        {
            DtIoctl.SINGLE_VALUE_INFO SingleValue = new DtIoctl.SINGLE_VALUE_INFO();
            SingleValue.Channel = (UInt32)channel;
            // The gain is fixed at 1.0 and auto-ranging is turned off, so the raw value is sent
            // unchanged.
            ValueConverter.SplitDouble(1.0, ref SingleValue.Gain);
            SingleValue.bAutoRange = false;
            SingleValue.Value = inRawValue;

            // The driver is called only if validation passes. Either failure is reported through
            // the single throw below.
            ErrorCode error = ValidateSingleValue(SingleValue);
            if (error == ErrorCode.NoError)
            {
                DtIoctl.SingleValueInterop SetSingleValue = new DtIoctl.SingleValueInterop(ref SingleValue);
                SetSingleValue.ssType = SubsystemType.AnalogOutput;
                SetSingleValue.ssElement = mElement;
                SetSingleValue.ssState = state;
            
                error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_SET_SINGLE_VALUE, SetSingleValue);
            }

            // Unlike Start and Stop, this path throws without writing to the error log.
            if (error != ErrorCode.NoError)
                throw new OlException(new OlError(error), this);
        }

        /// <summary> 
        /// Outputs the specified raw multiple single analog values to each channel specified.
        /// </summary>
        /// <param name="singleValuesInfo">An array of SingleValuesInfoRaw structures which are used to set multiple output values on various channels. </param>
        /// <remarks> The driver checks to see if the subsystem is busy doing DMA operations. If so, single value operations are
        /// prohibited and the call flagged with an error. No additional device configuration is required and no queued buffers are needed.
        /// The subsystem need not be configured or armed, and may (should) be stopped.
        /// For more information on using single values, see the SetSingleValueAsVolts method remarks.
        /// </remarks>
        public void SetSingleValuesAsRaw(SingleValuesInfoRaw[] singleValuesInfo)
        {
            DtIoctl.SINGLE_VALUES_INFO singleValuesInt = new DtIoctl.SINGLE_VALUES_INFO();
            ValueConverter.SplitDouble(1.0, ref singleValuesInt.Gain);

            // The validated header carries only the unity gain; the per-channel values are checked
            // by the helpers that follow.
            ErrorCode error = ValidateSingleValues(singleValuesInt);
            // A device that cannot set several values at once is refused here, not by the driver.
            if (!SupportsSetSingleValues)
                error = ErrorCode.SetSingleValuesNotSupported;
            if (SingleValuesDuplicateChannelOrInvalidGain(singleValuesInfo))
                error = ErrorCode.DuplicateChannelSpecified;
            // The checks run in sequence and each failure overwrites the previous one, so an
            // invalid channel is reported ahead of a duplicate, and a duplicate ahead of missing
            // support.
            if (SingleValuesInvalidChannel(singleValuesInfo))
                error = ErrorCode.InvalidChannel;

            if(error == ErrorCode.NoError)
            {
                // Setup Data array to hold outputs for the appropriate physical channels only
                int[] singleValues = new int[NumberOfChannels];
                // The array length is NumberOfChannels, so there is one slot for each physical
                // channel of the subsystem.
                int index;
                // Every channel slot starts at UnsetRawValue, so channels the caller did not name
                // carry that marker instead of zero, which would be a real output value.
                for (index = 0; index < singleValues.Length; index++)
                    singleValues[index] = UnsetRawValue;

                // Now store values to be output to the appropriate channels
                int valuesIndex, channelsIndex;
                for(valuesIndex = 0; valuesIndex < singleValuesInfo.Length; valuesIndex++)
                {
                    for(channelsIndex = 0; channelsIndex < singleValues.Length; channelsIndex++)
                    {
                        // Each requested value goes into the slot whose index equals its physical
                        // channel, so the array sent to the driver is ordered by physical channel
                        // and not by the order of the caller's array.
                        if (singleValuesInfo[valuesIndex].PhysicalChannel == channelsIndex)
                        {
                            singleValues[channelsIndex] = singleValuesInfo[valuesIndex].RawValue;
                            break;
                        }
                    }
                }

                DtIoctl.SetSingleValuesInterop SetSingleValues = new DtIoctl.SetSingleValuesInterop(ref singleValuesInt, singleValues);
                SetSingleValues.ssType = SubsystemType.AnalogOutput;
                SetSingleValues.ssElement = mElement;
                SetSingleValues.ssState = state;

                error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_SET_SINGLE_VALUES, SetSingleValues);
            }

            if (error != ErrorCode.NoError)
                throw new OlException(new OlError(error), this);
        }

        /// <summary> 
        /// Outputs the specified scaled multiple single analog voltage values to each channel specified. 
        /// </summary>
        /// <param name="singleValuesInfo">An array of SingleValuesInfoVolts structures which are used to set multiple output values on various channels. </param>
        /// <remarks> The driver checks to see if the subsystem is busy doing DMA operations. If so, single value operations are
        /// prohibited and the call flagged with an error. No additional device configuration is required and no queued buffers are needed.
        /// The subsystem need not be configured or armed, and may (should) be stopped.
        /// For more information on using single values, see the SetSingleValueAsVolts method remarks.
        /// </remarks>
        public void SetSingleValuesAsVolts(SingleValuesInfoVolts[] singleValuesInfo)
        {
            DtIoctl.SINGLE_VALUES_INFO singleValuesInt = new DtIoctl.SINGLE_VALUES_INFO();
            ValueConverter.SplitDouble(1.0, ref singleValuesInt.Gain);

            ErrorCode error = ValidateSingleValues(singleValuesInt);
            if (!SupportsSetSingleValues)
                error = ErrorCode.SetSingleValuesNotSupported;
            if (SingleValuesDuplicateChannelOrInvalidGain(singleValuesInfo))
                error = ErrorCode.DuplicateChannelSpecified;
            // As in the raw version, the last failing check decides which error is thrown.
            if (SingleValuesInvalidChannel(singleValuesInfo))
                error = ErrorCode.InvalidChannel;

            if(error == ErrorCode.NoError)
            {
                // Setup Data array to hold outputs for the appropriate physical channels only
                int[] singleValues = new int[NumberOfChannels];
                int index;
                // Unnamed channels keep UnsetRawValue here as well, so only the requested channels
                // receive a new voltage.
                for (index = 0; index < singleValues.Length; index++)
                    singleValues[index] = UnsetRawValue;
                
                int valuesIndex, channelsIndex;
                for(valuesIndex = 0; valuesIndex < singleValuesInfo.Length; valuesIndex++)
                {
                    for(channelsIndex = 0; channelsIndex < singleValues.Length; channelsIndex++)
                    {
                        if (singleValuesInfo[valuesIndex].PhysicalChannel == channelsIndex)
                        {
                            // Each voltage is converted to raw at a gain of 1.0, the same gain
                            // copied into the request header above.
                            singleValues[channelsIndex] = VoltsToRawValue(singleValuesInfo[valuesIndex].Voltage, 1.0);
                            break;
                        }
                    }
                }

                DtIoctl.SetSingleValuesInterop SetSingleValues = new DtIoctl.SetSingleValuesInterop(ref singleValuesInt, singleValues);
                SetSingleValues.ssType = SubsystemType.AnalogOutput;
                SetSingleValues.ssElement = mElement;
                SetSingleValues.ssState = state;

                error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_SET_SINGLE_VALUES, SetSingleValues);
            }

            if (error != ErrorCode.NoError)
                throw new OlException(new OlError(error), this);
        }

        private bool SingleValuesDuplicateChannelOrInvalidGain(SingleValuesInfoVolts[] singleValuesInfo)
        {   
            // If we have duplicate channels then there is a Duplicate Channel issue
            bool duplicateChannel = false;

            int index, index1;
            int channelNumber;
            for (index = 0; index < singleValuesInfo.Length; index++)
            {
                channelNumber = singleValuesInfo[index].PhysicalChannel;

                // Check if the channel is specified more than once and if so return value is true.
                for (index1 = index + 1; index < singleValuesInfo.Length && index1 < singleValuesInfo.Length; index1++)
                {
                    // Each entry is compared only with the entries after it, so every pair is
                    // checked once.
                    if (singleValuesInfo[index1].PhysicalChannel == channelNumber) 
                    {
                        duplicateChannel = true;
                        break;
                    }
                }
            }
            // An empty array returns false, so the duplicate check passes.
            return duplicateChannel;
        }

        private bool SingleValuesInvalidChannel(SingleValuesInfoVolts[] singleValuesInfo)
        {   
            // If we have an Invalid Channel then there is a Invalid Channel issue
            bool invalidChannel = false;

            int index;
            int channelNumber;
            for (index = 0; index < singleValuesInfo.Length; index++)
            {
                channelNumber = singleValuesInfo[index].PhysicalChannel;

                // A channel is valid only in the range 0 to NumberOfChannels - 1. With 4 channels,
                // both 4 and -1 are rejected.
                if ((channelNumber > NumberOfChannels - 1) || channelNumber < 0) 
                {
                    invalidChannel = true;
                    break;
                }
            }
            // An empty array returns false. The caller then sends an array in which every slot
            // holds UnsetRawValue.
            return invalidChannel;
        }

        private bool SingleValuesInvalidChannel(SingleValuesInfoRaw[] singleValuesInfo)
        {   
            // If we have an Invalid Channel then there is a Invalid Channel issue
            bool invalidChannel = false;

            int index;
            int channelNumber;
            for (index = 0; index < singleValuesInfo.Length; index++)
            {
                channelNumber = singleValuesInfo[index].PhysicalChannel;

                // The same range rule as the voltage overload: for 4 channels, only 0 to 3 are
                // accepted.
                if ((channelNumber > NumberOfChannels - 1) || channelNumber < 0) 
                {
                    invalidChannel = true;
                    break;
                }
            }
            return invalidChannel;
        }

        private bool SingleValuesDuplicateChannelOrInvalidGain(SingleValuesInfoRaw[] singleValuesInfo)
        {   
            // If we have duplicate channels then there is a Duplicate Channel issue
            bool duplicateChannel = false;

            int index, index1;
            int channelNumber;
            for (index = 0; index < singleValuesInfo.Length; index++)
            {
                channelNumber = singleValuesInfo[index].PhysicalChannel;

                // Check if the channel is specified more than once and if so return value is true.
                for (index1 = index + 1; index < singleValuesInfo.Length && index1 < singleValuesInfo.Length; index1++)
                {
                    // The same pairwise comparison as in the voltage overload: an entry is
                    // compared with those after it.
                    if (singleValuesInfo[index1].PhysicalChannel == channelNumber) 
                    {
                        duplicateChannel = true;
                        break;
                    }
                }
            }
            return duplicateChannel;
        }

        internal override void Resume()
        {
            mLogger.BeginScope(StringTable.ReadString(1026));
            DtIoctl.DriverMessageInterop OlReset = new DtIoctl.DriverMessageInterop();
            OlReset.ssType = this.SubsystemType;
            OlReset.ssElement = mElement;
            OlReset.ssState = state;

            // Reset is sent directly to the driver with no state checks here, and any driver error
            // is thrown.
            ErrorCode error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_RESET, OlReset);
            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            mLogger.EndScope(StringTable.ReadString(1026));
        }

        internal override void Flush()
        {
            mLogger.BeginScope(StringTable.ReadString(1051));
            DtIoctl.DriverMessageInterop OlFlush = new DtIoctl.DriverMessageInterop();
            OlFlush.ssType = this.SubsystemType;
            OlFlush.ssElement = mElement;
            OlFlush.ssState = state;

            // Flush passes the current state to the driver and leaves state unchanged.
            ErrorCode error = NativeDriver.DeviceIoControl(DeviceHandle, IOCTL_OLDA_FLUSH, OlFlush);
            if (error != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(error), this);
            }

            mLogger.EndScope(StringTable.ReadString(1051));
        }
        #endregion
    }

}
