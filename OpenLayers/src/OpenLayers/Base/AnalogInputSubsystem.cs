namespace OpenLayers.Base;

using Acquisition;
using System;
using System.Collections.Generic;
using System.Threading;
using OpenLayers.ZenreLia;
using static OpenLayers.ZenreLia.DtIoctl;

        
        /// <summary>
        /// The AnalogInputSubsystem class provides the specific functionality of controlling an 
        /// Analog Input subsystem. It provides methods to acquire analog data.
		///
		/// Note that not all devices contain input subsystems.  For those that do, not
		/// all the options available in this class are supported on all devices.  The
		/// Capabilities properties of this class can be used to query the device 
		/// for device capabilities at run-time.
        /// </summary>
        public class AnalogInputSubsystem : AnalogSubsystem
        {
            #region Member Variables

            private bool mDisposed;
            /// <summary>
            /// Set when the thermocouple settings change. It is sent to the driver, then cleared by
            /// ConfigureTemperatureSensors.
            /// </summary>
            internal bool thermocoupleConfigChanged;
            internal bool rtdConfigChanged;
            private bool mReturnCjcTemperaturesInStream;
            private TriggeredScan mTriggeredScan;
            private bool mSupportsMultiRecordAcquisition;
            private MultiRecordAcquisition mMultiRecordAcquistion;
            private bool mSupportsAutoCalibrate;
            private bool mSupportsThermocouple;
            private bool mSupportsRtd;
            private bool mSupportsCurrent;
            private bool mSupportsMultiSensor;
            private bool mSupportsThermistor;
            private bool mSupportsResistance;
            internal bool temperatureDataInStreamSupported;
            internal bool interleavedCjcSupported;
            internal bool cjcSourceInternalSupported;
            internal bool cjcSourceChannelSupported;
            private int[] mCjcChannels;
            private double mCjcResistorValue;
            private bool mSupportsSimultaneousSampleHold;
            private bool mSupportsInProcessFlush;
            private bool mSupportsTriggeredScan;
            private double[] mSupportedExcitationCurrentValues;
            private bool mSupportsTemperatureFilters;
            private ExcitationVoltageSource mExcitationVoltageSource;
            private OlBuffer mBuffer;
            /// <summary>
            /// The default filter is MovingAverage until a setter changes it.
            /// </summary>
            private TemperatureFilterType mTemperatureFilterType = OpenLayers.Base.TemperatureFilterType.MovingAverage;
            /// <summary>
            /// Starts unsignalled. It is set once per completed buffer and consumed by the wait in
            /// GetOneBuffer.
            /// </summary>
            private AutoResetEvent mAutoResetEvent = new AutoResetEvent(false);
            private OlException mOverlappedError;

            #endregion Member Variables

            #region static class and constructor

            /// <summary>
            /// Shared by all instances for scope and error logging.
            /// </summary>
            private static Logger logger = new Logger(StringTable.ReadString(1527));

            /// <summary>
            /// Instantiates a new instance of the AnalogInputSubsystem class.
            /// <para></para>
            /// While the underlying value being passed in is a zero-based integer value, this method converts
            /// it to the actual subsystem element (one-based integer value) as needed when
            /// called by the driver.
            /// </summary>
            /// <param name="device"> The Device object.</param>
            /// <param name="element"> The one-based integer value of this subsystem.</param>
            public AnalogInputSubsystem(Device device, int element)
                : base(device, SubsystemType.AnalogInput, element)
            {
                logger.BeginScope(StringTable.ReadString(1476));

                // create the TriggeredScan object
                mTriggeredScan = new TriggeredScan(this);

                // create the MultiRecordAcquisition object
                mMultiRecordAcquistion = new MultiRecordAcquisition(this);

                // initialize variables based on drivers Capabilities
                QueryCapabilities();

                // set the properties to their default value based on the
                // capabilities
                SetDefaultConfig();

                // Dispose of device capabilities object
                driverHandle.Dispose();
                driverHandle = null;

                logger.EndScope(StringTable.ReadString(1476));
            }

            #endregion static class and constructor

            #region IDisposable

            /// <summary>
            /// Implements dispose of AnalogInputSubsystem instance
            /// </summary>
            /// <param name="disposing">
            /// Disposing indicator
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // Guarded so that repeated Dispose calls release the buffer queues once. The base
                // is still disposed every first time through the finally.
                if (!mDisposed)
                {
                    try
                    {
                        if (streamController != null)
                        {
                            streamController.Dispose();
                        }
                        // Set to null even when it already was, so later access finds no disposed
                        // queues.
                        streamController = null;
                        mDisposed = true;
                    }
                    finally
                    {
                        // The base cleanup runs even if disposing the queues throws.
                        base.Dispose(disposing);
                    }
                }
            }

            #endregion IDisposable

            #region Internals

            /// <summary>
            /// ToString override
            /// </summary>
            /// <returns>
            /// A standard string for this subsystem type and element number.
            /// </returns>
            public override string ToString()
            {
                return string.Format(StringTable.ReadString(785), mElement);
            }

            #endregion Internals

            #region Configuration Methods

            /// <summary>
            /// Configures the subsystem for operation. The subsystem is set up based on the current
            /// configuration dictated by its properties.
            /// </summary>
            /// <remarks>
            /// This method is not used to set or change instance properties.  Rather, it causes the
            /// subsystem to be opened if it is not already open, and causes the underlying
            /// device driver to be configured based on existing instance properties.  By calling this
            /// method, all configuration methods are validated, and the driver's parameters (i.e.
            /// an underlying device) are made to correspond to the current configuration.  Once this
            /// method returns, the subsystem is ready to be started.
            /// </remarks>
            public override void Config()
            {
                logger.BeginScope(StringTable.ReadString(850));

                // The sensor configuration is sent only on devices that both handle a temperature
                // family and return temperature in the stream.
                if ((SupportsThermocouple) || (SupportsRTD))
                {
                    if (SupportsTemperatureDataInStream)
                    {
                        ConfigureTemperatureSensors(false);
                    }
                }

                // The bridge and shunt settings are pushed before the base configuration, together
                // with the excitation value and source below.
                if (SupportsStrainGage)
                {
                    ApplyStrainGageConfig();
                }

                // The input termination is sent on every Config, before the base configuration.
                ErrorCode terminationStatus = ApplyInputTermination();

                // The base configuration runs last, after all device-specific hardware parameters
                // were sent.
                base.Config();

                logger.EndScope(StringTable.ReadString(850));
            }

            /// <summary>
            /// Sends the temperature sensor configuration of all channels to the driver.
            /// </summary>
            /// <param name="doRead">Indicates whether the driver should read the configuration back.</param>
            /// <returns>The configuration that was sent to the driver.</returns>
            internal TemperatureSensorConfigInfo ConfigureTemperatureSensors(bool doRead)
            {
                logger.BeginScope(StringTable.ReadString(916));

                // Builds and sends the complete sensor configuration for every channel.
                // Single-value methods call it to switch one channel temporarily, so it must
                // always read the channel objects at the time of the call.
                TemperatureSensorConfigInfo configInfo = new TemperatureSensorConfigInfo();
                configInfo.ssType = SubsystemType;
                configInfo.ssElement = mElement;
                configInfo.ssState = state;
                configInfo.ssErrStatus = 0;
                configInfo.ReturnCjcVoltageInStream = mReturnCjcTemperaturesInStream;
                configInfo.DoRead = doRead ? 1 : 0;

                // The thermocouple type array holds one entry per channel of the current channel
                // type.
                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                if (SupportsThermocouple)
                {
                    // The driver is told whether the thermocouple settings changed since the last
                    // send. The flag is cleared at 242 after the call.
                    configInfo.ConfigHasChanged = thermocoupleConfigChanged ? 1 : 0;
                    for (int i = 0; i < noOfChannels; i++)
                    {
                        configInfo.ThermTypes[i] = (int)SupportedChannels[i].ThermocoupleType;
                    }
                }

                configInfo.numsensorConfigEntries = 0;
                // Only channels of this subsystem's type are counted. The loop at 220 then takes
                // the first entries in index order, so those channels are assumed to come first.
                for (int i = 0; i < SupportedChannels.Count; i++)
                {
                    if (SupportedChannels[i].SubsystemType == SubsystemType)
                    {
                        configInfo.numsensorConfigEntries++;
                    }
                }

                configInfo.sensorConfigEntryList = new SensorConfigEntry[configInfo.numsensorConfigEntries];
                for (int i = 0; i < configInfo.numsensorConfigEntries; i++)
                {
                    configInfo.sensorConfigEntryList[i] = new SensorConfigEntry();
                    configInfo.sensorConfigEntryList[i].ioType = SupportedChannels[i].MultiSensorType;
                    configInfo.sensorConfigEntryList[i].sensorWiringConfiguration = SupportedChannels[i].SensorWiringConfiguration;
                    configInfo.sensorConfigEntryList[i].rtdType = SupportedChannels[i].RTDType;
                    // RTD channels send their RTD coefficients. Every other sensor type sends the
                    // thermistor coefficients in the same fields.
                    configInfo.sensorConfigEntryList[i].CoefficientA = configInfo.sensorConfigEntryList[i].ioType == IOType.Rtd
                        ? SupportedChannels[i].RtdACoefficient : SupportedChannels[i].ThermistorACoefficient;
                    configInfo.sensorConfigEntryList[i].CoefficientB = configInfo.sensorConfigEntryList[i].ioType == IOType.Rtd
                        ? SupportedChannels[i].RtdBCoefficient : SupportedChannels[i].ThermistorBCoefficient;
                    configInfo.sensorConfigEntryList[i].CoefficientC = configInfo.sensorConfigEntryList[i].ioType == IOType.Rtd
                        ? SupportedChannels[i].RtdCCoefficient : SupportedChannels[i].ThermistorCCoefficient;
                    // R0 is sent for every sensor type. The driver is left to decide whether it
                    // applies.
                    configInfo.sensorConfigEntryList[i].NominalResistance = SupportedChannels[i].RtdR0;
                    configInfo.sensorConfigEntryList[i].CurrentSource = SupportedChannels[i].ExcitationCurrentSource;
                    configInfo.sensorConfigEntryList[i].CurrentVal = SupportedChannels[i].ExcitationCurrentValue;
                }

                ThermocoupleConfigInterop thermocoupleConfigInterop = new ThermocoupleConfigInterop(configInfo);
                // A driver status is not checked here, so the change flags below are cleared even
                // if the driver call did not succeed.
                NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_CONFIG_THERMCOUPLES, thermocoupleConfigInterop);

                // The change flags are cleared only for the sensor families the device supports.
                if (SupportsThermocouple)
                {
                    thermocoupleConfigChanged = false;
                }
                if (SupportsRTD)
                {
                    rtdConfigChanged = false;
                }

                logger.EndScope(StringTable.ReadString(916));
                return configInfo;
            }

            /// <summary>
            /// Sends the bridge configuration and the shunt calibration settings of all channels to the driver.
            /// </summary>
            /// <returns>The status returned by the driver.</returns>
            internal ErrorCode ApplyStrainGageConfig()
            {
                ErrorCode olStatus = ErrorCode.NoError;
                int bytesReturned = 0;

                // The excitation settings are stored in the hardware configuration, which is
                // applied later. They are not part of the strain gage parameter block.
                deviceConfigEx.excitationVoltageValue = mExcitationVoltageValue;
                deviceConfigEx.excitationVoltageSource = (uint)mExcitationVoltageSource;

                // Two bytes per channel: the bridge configuration, then the shunt calibration
                // enable. For example, channel 3 uses bytes 6 and 7.
                int bytesPerChannel = 2;
                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                byte[] parameters = new byte[noOfChannels * bytesPerChannel];

                for (int i = 0; i < noOfChannels; i++)
                {
                    // offset is reset to 0 for every channel, so it only chooses between the two
                    // bytes of the current channel.
                    int offset = 0;
                    IOType ioType;
                    // Multi-sensor channels take their effective type from MultiSensorType.
                    if (SupportedChannels[i].IOType == IOType.MultiSensor)
                    {
                        ioType = SupportedChannels[i].MultiSensorType;
                    }
                    else
                    {
                        ioType = SupportedChannels[i].IOType;
                    }

                    // Strain gage channels send their strain gage bridge configuration, and all
                    // other channels send their generic bridge configuration, in the same byte.
                    parameters[offset + i * bytesPerChannel] = ioType == IOType.StrainGage
                        ? (byte)SupportedChannels[i].StrainGageBridgeConfiguration
                        : (byte)SupportedChannels[i].BridgeConfiguration;
                    offset++;
                    parameters[offset + i * bytesPerChannel] = Convert.ToByte(SupportedChannels[i].StrainGageShuntCalibrationResistorEnabled);
                }

                HardwareParamInterop hardwareParamInterop = new HardwareParamInterop
                    (HW_PARAM_TYPE.HW_STRAIN_GAGE, ref parameters, 0, SubsystemType, Element);
                olStatus = NativeDriver.DeviceIoControl(mDevice.DriverHandle, DTOL_IRP_MN_WRITE_HW_PARAM, hardwareParamInterop, ref bytesReturned);

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                }
                return olStatus;
            }

            /// <summary>
            /// Sends the input termination setting of all channels to the driver.
            /// </summary>
            /// <returns>The status returned by the driver.</returns>
            internal ErrorCode ApplyInputTermination()
            {
                ErrorCode olStatus = ErrorCode.NoError;
                int bytesReturned = 0;

                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                // One byte per channel: 1 when input termination is enabled, 0 otherwise.
                byte[] parameters = new byte[noOfChannels];
                for (int i = 0; i < noOfChannels; i++)
                {
                    parameters[i] = Convert.ToByte(SupportedChannels[i].InputTerminationEnabled);
                }

                HardwareParamInterop hardwareParamInterop = new HardwareParamInterop
                    (HW_PARAM_TYPE.HW_INPUT_TERMINATION, ref parameters, 0, SubsystemType, Element);
                olStatus = NativeDriver.DeviceIoControl(mDevice.DriverHandle, DTOL_IRP_MN_WRITE_HW_PARAM, hardwareParamInterop, ref bytesReturned);

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                }
                return olStatus;
            }

            /// <summary>
            /// Sets the properties of this subsystem to their default values.
            /// </summary>
            protected internal override void SetDefaultConfig()
            {
                base.SetDefaultConfig();

                // The retrigger frequency limit is stored in both driver fields: the converted
                // form and the plain float.
                ValueConverter.SplitDouble(mTriggeredScan.MinRetriggerFreq, ref deviceConfig.liRetriggerFrequency);
                deviceConfig.ulRetriggerFrequency = default(ValueConverter.FrequencyField);
                deviceConfig.ulRetriggerFrequency.FloatValue = (float)mTriggeredScan.MinRetriggerFreq;

                // The retrigger source defaults to Software. The frequency is set only when
                // retriggering is supported, because otherwise the setter would be refused.
                mTriggeredScan.RetriggerSource = TriggerType.Software;
                if (mTriggeredScan.IsRetriggerSupported)
                {
                    mTriggeredScan.RetriggerFrequency = mTriggeredScan.MinRetriggerFreq;
                }

                deviceConfig.usRetriggerFreqMode = OpenLayers.Base.Clock.InternalSource;
                // The multi-scan count starts at 1 when the device allows multi-scan at all, and
                // at 0 otherwise. The same value is kept in the limits and in TriggeredScan.
                deviceConfig.usCount = (ushort)(mTriggeredScan.MaxMultiScanCount != 0 ? 1 : 0);
                mTriggeredScan.MultiScanCount = (short)deviceConfig.usCount;
            }

            #endregion Configuration Methods

            #region Capabilities

            /// <summary>
            /// Reads the capabilities of this subsystem from the device.
            /// </summary>
            internal void QueryCapabilities()
            {
                // Must run while PropertyReader still exists. The constructor disposes the reader
                // right after this method and SetDefaultConfig.
                mTriggeredScan.SyncState(driverHandle);

                driverHandle.ReadIndexFlag(RegisterAddress.Register54, ref mSupportsSimultaneousSampleHold);
                driverHandle.ReadIndexFlag(RegisterAddress.Register52, ref mSupportsInProcessFlush);
                driverHandle.ReadIndexFlag(RegisterAddress.Register23, ref mSupportsTriggeredScan);

                // The thermocouple and RTD capabilities are read first, because the CJC
                // capabilities depend on the thermocouple flag.
                QueryAdvancedCapabilities();

                driverHandle.TryReadDoubleArray((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel4, out mSupportedExcitationCurrentValues);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel18, out mSupportsAutoCalibrate);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel22, out mSupportsTemperatureFilters);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel47, out mSupportsCurrent);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel50, out mSupportsMultiSensor);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel54, out mSupportsMultiRecordAcquisition);
            }

            /// <summary>
            /// Reads the temperature related capabilities of this subsystem from the device.
            /// </summary>
            internal void QueryAdvancedCapabilities()
            {
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel5, out mSupportsThermocouple);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel19, out mSupportsRtd);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel20, out mSupportsResistance);
                driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                    ChannelIndex.Channel46, out mSupportsThermistor);

                // The CJC and stream capabilities are read only for thermocouple devices.
                // Otherwise they keep their default false, 0 and null.
                if (mSupportsThermocouple)
                {
                    driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                        ChannelIndex.Channel6, out temperatureDataInStreamSupported);
                    driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                        ChannelIndex.Channel7, out cjcSourceChannelSupported);
                    driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                        ChannelIndex.Channel8, out cjcSourceInternalSupported);
                    driverHandle.TryReadDouble((uint)mDevice.BoardSerial, SubsystemType, mElement,
                        ChannelIndex.Channel10, out mCjcResistorValue);
                    driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                        ChannelIndex.Channel12, out interleavedCjcSupported);

                    // The CJC channel map is read only when CJC channels are supported. Otherwise
                    // CjcChannels throws NotSupported.
                    if (cjcSourceChannelSupported)
                    {
                        driverHandle.TryReadIntArray((uint)mDevice.BoardSerial, SubsystemType, mElement,
                            ChannelIndex.Channel9, out mCjcChannels);
                    }
                }

                // Temperature data in stream is also read for RTD-only devices. On a device with
                // both, the second read overwrites the first.
                if (mSupportsRtd)
                {
                    driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement,
                        ChannelIndex.Channel6, out temperatureDataInStreamSupported);
                }
            }

            #endregion Capabilities

            #region Calibrate Methods

            /// <summary>
            /// Performs an autocalibration of the A/D converter that backs this Subsystem.
            /// </summary>
            /// <remarks>
            /// The autocalibration is a self-calibration function built into the A/D converter on
            /// the board.  Upon executing the function, the A/D converter will set its internal
            /// zero and gain circuits to the necessary values required to provide reliable data
            /// from it.  This function should be run each time the system is powered on, and any
            /// time there is concern about the accuracy of the A/D converter due to a large change
            /// in environmental conditions.
            /// </remarks>
            public void AutoCalibrate()
            {
                logger.BeginScope(StringTable.ReadString(889));

                DriverMessageInterop olDriverMessageInterop = new DriverMessageInterop();
                olDriverMessageInterop.ssType = SubsystemType;
                olDriverMessageInterop.ssElement = mElement;
                olDriverMessageInterop.ssState = state;
                ErrorCode olStatus = ErrorCode.NoError;

                // The state is checked in a fixed order: stopping, then running, then capability,
                // so a busy subsystem reports its state before NotSupported.
                if (IsStopping())
                {
                    olStatus = ErrorCode.SubsystemStopping;
                }
                else if (IsRunningState())
                {
                    olStatus = ErrorCode.AlreadyRunning;
                }
                else if (!SupportsAutoCalibrate)
                {
                    olStatus = ErrorCode.AutoCalibrateNotSupported;
                }

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                // Calibration is a blocking driver call. It is only reached when the subsystem is
                // idle and supports calibration.
                olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_AUTO_CALIBRATE, olDriverMessageInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                logger.EndScope(StringTable.ReadString(889));
            }

            #endregion Calibrate Methods

            #region State Transition Methods

            /// <summary>
            /// Starts data collection on an analog input subsystem previously configured by calling Configure(),
            /// using the currently queued Buffer object(s).  Data collected from the Start() method is acquired
            /// asynchronously by the device driver while the application continues to perform other tasks.
            /// </summary>
            /// <remarks>
            /// There must be at least one valid buffer associated with this subsystem,
            /// The start method will return immediately, but the subsystem will subsequently change state to Running.
            /// </remarks>
            public override void Start()
            {
                logger.BeginScope(StringTable.ReadString(995));

                ErrorCode olStatus = ErrorCode.NoError;
                DriverMessageInterop olDriverMessageInterop = new DriverMessageInterop();
                olDriverMessageInterop.ssType = SubsystemType;
                olDriverMessageInterop.ssElement = mElement;
                olDriverMessageInterop.ssState = state;

                // The first failing check decides the error. The buffer check comes last, so a
                // subsystem that is not configured reports that before NoQueuedBuffers.
                if (!SupportsContinuous)
                {
                    olStatus = ErrorCode.NotSupported;
                }
                else if (!this.IsContinuousFlow())
                {
                    olStatus = ErrorCode.DataFlowMismatch;
                }
                else if (IsStopping())
                {
                    olStatus = ErrorCode.SubsystemStopping;
                }
                else if (IsRunningState())
                {
                    olStatus = ErrorCode.AlreadyRunning;
                }
                else if (!IsConfigured())
                {
                    olStatus = ErrorCode.NotConfigured;
                }
                else if (mBufferQueue.QueuedCount == 0)
                {
                    olStatus = ErrorCode.NoQueuedBuffers;
                }

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                //Set buffers to their initial state if supports buffering
                if (SupportsBuffering)
                {
                    mBufferQueue.IdleBufferCount = 0;
                    mBufferQueue.SetQueuedBuffersToInitialState();
                }

                // The state is set to Running before the driver call so that driver events seen
                // during the start find the subsystem running. It is rolled back if the start
                // fails.
                SubsystemBase.States previousSubsystemState = state;
                this.state = SubsystemBase.States.Running;

                // The run-time error handler is armed before the driver starts, so errors raised
                // immediately are caught.
                streamController.PostCommand(16488);

                olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_START, olDriverMessageInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    //reset the state after the Sync call is done
                    this.state = previousSubsystemState;
                    throw new OlException(new OlError(olStatus), this);
                }

                logger.EndScope(StringTable.ReadString(995));
            }

            /// <summary>
            /// Stops a running AnalogInput subsystem after the next trigger event occurs.
            /// </summary>
            /// <remarks>
            /// Calling this method stops data acquisition during continuous
            /// scan operations after next received start trigger. If Stop() method is invoked successfully while subsystem is still acquiring data,
            /// the state of the subsystem remains at RUNNING until the <see  cref="QueueStoppedEvent"/> occurs.
            /// Buffers that receive all samples
            /// will be returned to the application with the <see  cref="BufferDoneEvent"/>.
            /// </remarks>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public override void Stop()
            {
                logger.BeginScope(StringTable.ReadString(1006));

                ErrorCode olStatus = ErrorCode.NoError;

                if (!SupportsContinuous)
                {
                    olStatus = ErrorCode.NotSupported;
                }
                else if (!this.IsContinuousFlow())
                {
                    olStatus = ErrorCode.DataFlowMismatch;
                }
                else if (IsStopping())
                {
                    olStatus = ErrorCode.SubsystemStopping;
                }
                else if (!IsRunningState())
                {
                    olStatus = ErrorCode.NotRunning;
                }
                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                // Stop only marks the subsystem as Stopping and signals the queue. The state
                // becomes final only when the queue reports that it stopped.
                this.state = SubsystemBase.States.Stopping;

                streamController.PostCommand(16489);
                mBufferQueue.SetQueuedBuffersToInitialState();

                logger.EndScope(StringTable.ReadString(1006));
            }

            /// <summary>
            /// Aborts a running analog input subsystem.
            /// </summary>
            /// <remarks>
            /// Calling this method immediately aborts the acquisition process.
            /// This method will not wait for a start or stop trigger event to occur. Rather it stops the acquisition
            /// as soon as possible.
            /// When Abort() method is invoked successfully while subsystem is still acquiring data,
            /// the state of the subsystem remains at RUNNING until the <see  cref="QueueStoppedEvent"/> occurs.
            /// Buffers that receive all samples
            /// will be returned to the application with the <see  cref="BufferDoneEvent"/>.
            /// </remarks>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public override void Abort()
            {
                logger.BeginScope(StringTable.ReadString(1015));

                ErrorCode olStatus = ErrorCode.NoError;

                if (!SupportsContinuous)
                {
                    olStatus = ErrorCode.NotSupported;
                }
                else if (IsStopping())
                {
                    olStatus = ErrorCode.SubsystemStopping;
                }
                else if (!IsRunningState())
                {
                    olStatus = ErrorCode.NotRunning;
                }
                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                // Abort does not check data flow, unlike Stop, so it can end any running
                // acquisition.
                this.state = SubsystemBase.States.Aborting;

                streamController.PostCommand(16493);
                // The queued buffers are reset at once, as in Stop.
                mBufferQueue.SetQueuedBuffersToInitialState();

                logger.EndScope(StringTable.ReadString(1015));
            }

            #endregion State Transition Methods

            #region Native Methods

            /// <summary>
            /// Reset the subsystem in the kernel driver.
            /// </summary>
            internal override void Resume()
            {
                logger.BeginScope(StringTable.ReadString(1026));

                DriverMessageInterop olDriverMessageInterop = new DriverMessageInterop();
                olDriverMessageInterop.ssType = SubsystemType;
                olDriverMessageInterop.ssElement = mElement;
                olDriverMessageInterop.ssState = state;

                ErrorCode olStatus = NativeDriver.DeviceIoControl
					(DeviceHandle, 2237468u, olDriverMessageInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                logger.EndScope(StringTable.ReadString(1026));
            }

            /// <summary>
            /// Clears the buffers of this subsystem in the driver.
            /// </summary>
            internal override void Flush()
            {
                logger.BeginScope(StringTable.ReadString(1051));

                DriverMessageInterop olDriverMessageInterop = new DriverMessageInterop();
                olDriverMessageInterop.ssType = SubsystemType;
                olDriverMessageInterop.ssElement = mElement;
                olDriverMessageInterop.ssState = state;

                ErrorCode olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_ABORT, olDriverMessageInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                logger.EndScope(StringTable.ReadString(1051));
            }

            #endregion Native Methods

            #region Single Value Methods

            /// <summary>
            /// A synchronous operation that acquires a single analog input value for
            /// a given channel from the device driver in Volts.
            /// </summary>
            /// <param name="physicalChannel">The physical channel to obtain analog input value from.</param>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The single value in volts.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsVolts(int physicalChannel, double gain)
            {
                if (!returnsFloats)
                {

                    // Devices without float data return a raw code, which is scaled to volts with
                    // the gain.
                    int RawValue = GetSingleValueAsRawWrapper(physicalChannel, gain);
                    double volts = RawValueToVolts(RawValue, gain);

                    return volts;
                }
                else
                {
                    OlError err = new OlError(ErrorCode.NoError);
                    // must turn off temperature mode before doing a single value
                    if (SupportsTemperatureDataInStream == true)
                    {
                        if (SupportsThermocouple == true)
                        {
                            ThermocoupleType oldthermocoupleType = SupportedChannels[physicalChannel].ThermocoupleType;
                            // Only the driver configuration changes. The channel object is
                            // restored straight after, so later configurations again carry the
                            // user's type.
                            SupportedChannels[physicalChannel].ThermocoupleType = ThermocoupleType.None;
                            TemperatureSensorConfigInfo retInfoThermo = ConfigureTemperatureSensors(false);
                            SupportedChannels[physicalChannel].ThermocoupleType = oldthermocoupleType;
                        }
                    }
                    //to turn off muliti sensor mode
                    if (SupportsTemperatureDataInStream == true && SupportsMultiSensor == true)
                    {
                        IOType oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                        SupportedChannels[physicalChannel].MultiSensorType = IOType.VoltageIn;
                        TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);
                        SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                    }


                    // This read must follow the configuration calls above, or it would still
                    // return temperature or another unit.
                    double singleValueVolts = GetSingleValueAsVoltsWrapper(physicalChannel, gain);

                    return singleValueVolts;
                }

            }


            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input value for
            /// a given channel from the device driver in volts.
            /// </summary>
            /// <param name="physicalChannel">The physical channel to obtain analog input value from.</param>
            /// <param name="gain">The desired analog input gain.</param>
            /// <param name="sensorGain">The sensor gain in engineering units per volt.</param>
            /// <param name="sensorOffset">The sensor offset in engineering units.</param>
            /// <returns>The value expressed in engineering units as defined by the SensorUnit.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsSensor(int physicalChannel, double gain, double sensorGain, double sensorOffset)
            {
                // The sensor value is always computed from the raw code, even on float-capable
                // devices.
                int RawValue = GetSingleValueAsRawWrapper(physicalChannel, gain);
                double sensorValue = RawValueToSensor(RawValue, gain, sensorGain, sensorOffset);

                return sensorValue;
            }


            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input value for
            /// a given channel from the device driver in straight binary format.
            /// </summary>
            /// <param name="physicalChannel">The one-based integer value of the channel.</param>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The value in straight binary.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public int GetSingleValueAsRaw(int physicalChannel, double gain)
            {
                int value = GetSingleValueAsRawWrapper(physicalChannel, gain);
                return value;
            }


            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input value for
            /// a given channel from the device driver in straight binary format.
            /// </summary>
            /// <param name="channel">The physical channel to obtain analog input value from.</param>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The value in straight binary.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            private int GetSingleValueAsRawWrapper(int channel, double gain)
            {
                ErrorCode olStatus = ErrorCode.NoError;

                SINGLE_VALUE_INFO single_value = new SINGLE_VALUE_INFO();
                single_value.Channel = (uint)channel;

                ValueConverter.SplitDouble(gain, ref single_value.Gain);
                // Auto ranging is always off, so the reading uses the gain given.
                single_value.bAutoRange = false;
                // Unsupported channel or gain combinations are rejected before any driver call.
                olStatus = ValidateSingleValue(single_value);
                if (olStatus == ErrorCode.NoError)
                {
                    SingleValueInterop olSingleValueInterop = new SingleValueInterop(ref single_value);
                    olSingleValueInterop.ssType = SubsystemType.AnalogInput;
                    olSingleValueInterop.ssElement = mElement;
                    olSingleValueInterop.ssState = state;

                    olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_GETSINGLEVALUE, olSingleValueInterop);
                }

                if (olStatus != ErrorCode.NoError)
                {
                    // Driver failures are thrown without logging, unlike the state checks of other
                    // methods.
                    throw new OlException(new OlError(olStatus), this);
                }
                return single_value.Value;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input value for
            /// a given channel from the device driver as a floating point value.
            /// </summary>
            /// <param name="channel">The physical channel to obtain analog input value from.</param>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The value as returned by the driver.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            private float GetSingleValueAsVoltsWrapper(int channel, double gain)
            {
                ErrorCode olStatus = ErrorCode.NoError;

                SINGLE_FLOAT_INFO single_value = new SINGLE_FLOAT_INFO();
                single_value.Channel = (uint)channel;

                ValueConverter.SplitDouble(gain, ref single_value.Gain);

                olStatus = ValidateSingleFloat(single_value);

                if (olStatus == ErrorCode.NoError)
                {
                    // Handoff to the driver to collect the single value.
                    SingleFloatInterop olSingleFloatInterop = new SingleFloatInterop(ref single_value);
                    olSingleFloatInterop.ssType = SubsystemType.AnalogInput;
                    olSingleFloatInterop.ssElement = mElement;
                    olSingleFloatInterop.ssState = state;

                    olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_GETSINGLEFLOAT, olSingleFloatInterop);
                }

                if (olStatus != ErrorCode.NoError)
                {
                    throw new OlException(new OlError(olStatus), this);
                }

                return single_value.Value;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// CJC temperature value for
            /// a given channel from the device driver.
            /// </summary>
            /// <param name="channel">The physical channel to obtain the CJC value for.</param>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The CJC temperature as returned by the driver.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            private float GetSingleCjcValueInTempWrapperForThermocouple(int channel, double gain)
            {
                ErrorCode olStatus = ErrorCode.NoError;

                SINGLE_FLOAT_INFO single_value = new SINGLE_FLOAT_INFO();
                single_value.Channel = (uint)channel;

                ValueConverter.SplitDouble(gain, ref single_value.Gain);

                olStatus = ValidateSingleFloat(single_value);

                if (olStatus == ErrorCode.NoError)
                {
                    // Handoff to the driver to collect the single value.
                    SingleFloatInterop olSingleFloatInterop = new SingleFloatInterop(ref single_value);
                    olSingleFloatInterop.ssType = SubsystemType.AnalogInput;
                    olSingleFloatInterop.ssElement = mElement;
                    olSingleFloatInterop.ssState = state;

                    olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_GETCJCVOLTAGE, olSingleFloatInterop);
                }

                if (olStatus != ErrorCode.NoError)
                {
                    throw new OlException(new OlError(olStatus), this);
                }

                return single_value.Value;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input value for
            /// all channels from the device driver in volts.
            /// </summary>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The single values in volts.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsVolts(double gain)
            {
                // The channel count follows the current channel type. It must not exceed the
                // length of the array returned by the driver.
                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                if (!returnsFloats)
                {
                    int[] values = GetSingleValuesAsRaw(gain);
                    double[] convertedVoltValue = new double[noOfChannels];
                    for (int i = 0; i < noOfChannels; i++)
                    {
                        convertedVoltValue[i] = RawValueToVolts(values[i], gain);
                    }
                    return convertedVoltValue;
                }
                else
                {
                    float[] valuesInVolts = GetSingleValueAsVoltsWrapperForAll(gain);
                    double[] convertedVoltValues = new double[noOfChannels];
                    for (int i = 0; i < noOfChannels; i++)
                    {
                        convertedVoltValues[i] = valuesInVolts[i];
                    }
                    return convertedVoltValues;
                }
            }

            /// <summary>
            /// A synchronous operation that acquires the single
            /// CJC temperature values of all channels
            /// from the device driver.
            /// </summary>
            /// <param name="tempUnit">The desired temperature unit.</param>
            /// <returns>The single CJC values in the desired temperature unit.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleCjcValuesAsTemperature(TemperatureUnit tempUnit)
            {
                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsThermocouple)
                {
                    err.Code = ErrorCode.NoThermocoupleSupport;
                    err.PrependDetail = StringTable.ReadString(1078);
                    throw new OlException(err);
                }
                else if (!this.SupportsTemperatureDataInStream ||
                        !returnsFloats)
                {
                    err.Code = ErrorCode.NotSupported;
                    err.PrependDetail = StringTable.ReadString(1078);
                    throw new OlException(err);
                }
                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;

                // The CJC temperature of every channel is read in one driver call. Gain 1 because
                // the driver returns temperatures, not volts.
                float[] valuesInTemp = GetSingleCjcValueAsTemperatureWrapperForThermocouple(1);
                double[] convertedTempValues = new double[noOfChannels];
                for (int i = 0; i < noOfChannels; i++)
                {
                    if (tempUnit == TemperatureUnit.Fahrenheit)
                    {
                        // Celsius to Fahrenheit. For example, 25 °C gives 25 · 9/5 + 32 = 77 °F.
                        convertedTempValues[i] = (valuesInTemp[i] * 9.0f / 5.0f) + 32.0f;
                    }
                    else if (tempUnit == TemperatureUnit.Kelvin)
                    {
                        // Celsius to Kelvin. For example, 25 °C gives 298.15 K.
                        convertedTempValues[i] = (valuesInTemp[i] + 273.15);
                    }

                    else
                    {
                        convertedTempValues[i] = valuesInTemp[i];
                    }

                }
                return convertedTempValues;

            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input temperature value of all channels from the device driver.
            /// </summary>
            /// <param name="tempUnit">The desired temperature unit.</param>
            /// <returns>The single values in the desired temperature unit.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsTemperature(TemperatureUnit tempUnit)
            {
                OlError err = new OlError(ErrorCode.NoError);

                // Any one of thermocouple, RTD or thermistor support is enough to pass this check.
                if (!this.SupportsThermocouple)
                {
                    if (!this.SupportsRTD && !this.SupportsThermistor)
                    {
                        err.Code = ErrorCode.NotSupported;
                        throw new OlException(err);
                    }
                }
                if (!this.SupportsTemperatureDataInStream ||
                        !returnsFloats)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }
                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;

                // The driver returns temperatures already in degrees Celsius through the float
                // path. Gain 1 is passed because the reading is not a scaled voltage.
                float[] valuesInTemp = GetSingleValueAsVoltsWrapperForAll(1);
                double[] convertedTempValues = new double[noOfChannels];
                for (int i = 0; i < noOfChannels; i++)
                {
                    convertedTempValues[i] = valuesInTemp[i];
                    bool ConversionRequired = false;
                    // On a multi-sensor channel, the per-channel sensor type decides whether the
                    // value is a temperature. Otherwise only a thermocouple type other than None
                    // does.
                    if (SupportedChannels.GetChannelInfo(i).IOType == IOType.MultiSensor)
                    {
                        if (SupportedChannels.GetChannelInfo(i).MultiSensorType == IOType.Thermocouple ||
                            SupportedChannels.GetChannelInfo(i).MultiSensorType == IOType.Thermistor ||
                            SupportedChannels.GetChannelInfo(i).MultiSensorType == IOType.Rtd)
                        {
                            ConversionRequired = true;
                        }
                    }
                    else
                    {
                        if (SupportsThermocouple)
                        {
                            if (SupportedChannels.GetChannelInfo(i).ThermocoupleType != ThermocoupleType.None)
                            {
                                ConversionRequired = true;
                            }
                        }
                    }
                    // Only channels that actually report a temperature are converted. Voltage,
                    // current or resistance channels keep the driver value unchanged whatever unit
                    // is requested.
                    if (ConversionRequired == true)
                    {
                        if (tempUnit == TemperatureUnit.Fahrenheit)
                        {
                            // Values equal to these exact readings are passed through unchanged in
                            // every unit. Only other readings are converted.
                            if (convertedTempValues[i] != 99999.0 && convertedTempValues[i] != 88888.0 && convertedTempValues[i] != -88888.0)
                            {
                                convertedTempValues[i] = (convertedTempValues[i] * 9.0 / 5.0) + 32.0;
                            }
                        }
                        else if (tempUnit == TemperatureUnit.Kelvin)
                        {
                            if (convertedTempValues[i] != 99999.0 && convertedTempValues[i] != 88888.0 && convertedTempValues[i] != -88888.0)
                            {
                                convertedTempValues[i] += 273.15;
                            }
                        }
                    }
                }
                return convertedTempValues;

            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// CJC value and returns the temperature on respective channel
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <param name="tempUnit">The desired temperature unit</param>
            /// <returns>The single value in degree celsius or farenhiet or kelvin.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleCjcValueAsTemperature(int physicalChannel, TemperatureUnit tempUnit)
            {

                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsThermocouple)
                {
                    err.Code = ErrorCode.NoThermocoupleSupport;
                    throw new OlException(err);
                }

                double tempValue = 0;

                // If not supported then calculate the temperature using the voltage.
                if (!SupportsTemperatureDataInStream)
                {
                    // convert the physicalChannel to the cjc channel
                    int cjcChannel = CjcChannels[physicalChannel];

                    // The CJC channel is read at a fixed gain of 10.
                    double voltage = GetSingleValueAsVolts(cjcChannel, 10);
                    // The CJC resistor value is divided by 1000 to get volts per degree. For
                    // example, 0.25 V with a value of 10 gives 0.25 / 0.01 = 25 °C. This relies on
                    // CjcResistorValue being non-zero.
                    tempValue = voltage / (CjcResistorValue / 1000);
                }
                else
                {

                    tempValue = GetSingleCjcValueInTempWrapperForThermocouple(physicalChannel, 1);
                }

                if (tempUnit == TemperatureUnit.Fahrenheit)
                {
                    // converts celsius to fahrenheit
                    tempValue = ((tempValue * 9.0) / 5.0) + 32;
                }
                else if (tempUnit == TemperatureUnit.Kelvin)
                {
                    // converts celsius to kelvin
                    tempValue = tempValue + 273.15;
                }

                return tempValue;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input temperature value from the device driver in celsius.
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <param name="thermocoupleType">The type on thermocouple</param>
            /// <param name="tempUnit">The desired temperature unit</param>
            /// <returns>The single value in degree celsius or farenhiet or kelvin.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsTemperature(int physicalChannel, ThermocoupleType thermocoupleType, TemperatureUnit tempUnit)
            {

                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsThermocouple)
                {
                    err.Code = ErrorCode.NoThermocoupleSupport;
                    throw new OlException(err);
                }
                else if (thermocoupleType == ThermocoupleType.None)
                {
                    err.Code = ErrorCode.NoThermocoupleTypeSpecified;
                    throw new OlException(err);
                }

                double tempValue = 0;

                // If thermocouple temperature reading in the data stream is not supported.
                if (!SupportsTemperatureDataInStream)
                {
                    // convert the physicalChannel to the cjc channel
                    int cjcChannel = CjcChannels[physicalChannel];

                    // reads the single value as volts from the CJC channel
                    double cjcVoltage = GetSingleValueAsVolts(cjcChannel, 10);
                    // Same voltage-to-temperature scaling as GetSingleCjcValueAsTemperature. The
                    // result is still the CJC temperature in °C at this point, despite the
                    // variable name.
                    cjcVoltage /= (CjcResistorValue / 1000);
                    // converts the CJC temperature to the equivalent thermocouple voltage
                    cjcVoltage = ThermocoupleTables.TemperatureToVoltage
												(thermocoupleType, cjcVoltage);

                    // read the signal on the physical channel
                    tempValue = GetSingleValueAsVolts(physicalChannel, 100);

                    // add the cjc voltage
                    tempValue = tempValue + cjcVoltage;

                    // convert the voltage to temperature using the thermocouple type
                    tempValue = ThermocoupleTables.VoltageToTemperature
												(thermocoupleType, tempValue);
                }
                else
                {
                    // The requested type is written in, sent to the driver, then the old channel
                    // settings are restored. The driver stays configured for this read while the
                    // channel objects keep the user's values.
                    ThermocoupleType oldthermocoupleType = SupportedChannels[physicalChannel].ThermocoupleType;
                    SupportedChannels[physicalChannel].ThermocoupleType = thermocoupleType;
                    // Without multi-sensor support this default is never written back. The restore
                    // at 1198 is guarded the same way.
                    IOType oldMultiSensorType = IOType.Thermocouple;
                    if (SupportsMultiSensor)
                    {
                        oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                        SupportedChannels[physicalChannel].MultiSensorType = IOType.Thermocouple;
                    }

                    // The configuration must reach the driver before the value is read at 1202,
                    // otherwise the reading would use the previous sensor type.
                    TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);
                    SupportedChannels[physicalChannel].ThermocoupleType = oldthermocoupleType;
                    if (SupportsMultiSensor)
                    {
                        SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                    }
                    // Gain 1 because the driver returns a temperature in °C, not a voltage.
                    tempValue = GetSingleValueAsVoltsWrapper(physicalChannel, 1);
                }

                if (tempUnit == TemperatureUnit.Fahrenheit)
                {
                    // converts celsius to fahrenheit
                    if (tempValue != 99999.0 && tempValue != 88888.0 && tempValue != -88888.0)
                    {
                        tempValue = ((tempValue * 9.0) / 5.0) + 32;
                    }
                }
                else if (tempUnit == TemperatureUnit.Kelvin)
                {
                    // converts celsius to kelvin
                    if (tempValue != 99999.0 && tempValue != 88888.0 && tempValue != -88888.0)
                    {
                        tempValue = tempValue + 273.15;
                    }
                }

                return tempValue;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input temperature value from the device driver in celsius.
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <param name="rtdType">RTD members</param>
            /// <param name="sensorWiringConfiguration">Termination of RTD sensor</param>
            /// <param name="RtdR0">Resistance in ohms at 0 degrees Celsius, known as R0.</param>
            /// <param name="tempUnit">The desired temperature unit</param>
            /// <returns>The single value in degree celsius or farenhiet or kelvin.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsTemperature(int physicalChannel, RTDType rtdType, SensorWiringConfiguration sensorWiringConfiguration, double RtdR0, TemperatureUnit tempUnit)
            {

                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsRTD)
                {
                    err.Code = ErrorCode.NoRTDSupport;
                    throw new OlException(err);
                }

                double tempValue = 0;

                // Save RTD information
                RTDType oldrtdType = SupportedChannels[physicalChannel].RTDType;
                SensorWiringConfiguration oldSensorWiringConfiguration = SupportedChannels[physicalChannel].SensorWiringConfiguration;
                double oldRtdR0 = SupportedChannels[physicalChannel].RtdR0;
                double oldRtdA = SupportedChannels[physicalChannel].RtdACoefficient;
                double oldRtdB = SupportedChannels[physicalChannel].RtdBCoefficient;
                double oldRtdC = SupportedChannels[physicalChannel].RtdCCoefficient;

                IOType oldMultiSensorType = IOType.Thermocouple;
                if (SupportsMultiSensor)
                {
                    oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                    SupportedChannels[physicalChannel].MultiSensorType = IOType.Rtd;
                }

                // Update the RTD information
                SupportedChannels[physicalChannel].RTDType = rtdType;
                SupportedChannels[physicalChannel].SensorWiringConfiguration = sensorWiringConfiguration;
                SupportedChannels[physicalChannel].RtdR0 = RtdR0;

                // Apply the config
                TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);

                // Revert the RTD information
                SupportedChannels[physicalChannel].RTDType = oldrtdType;
                // The A, B and C coefficients are restored only when the restored type is Custom.
                // For other types they were never overwritten in this method.
                if (SupportedChannels[physicalChannel].RTDType == RTDType.Custom)
                {
                    SupportedChannels[physicalChannel].RtdACoefficient = oldRtdA;
                    SupportedChannels[physicalChannel].RtdBCoefficient = oldRtdB;
                    SupportedChannels[physicalChannel].RtdCCoefficient = oldRtdC;
                }
                SupportedChannels[physicalChannel].SensorWiringConfiguration = oldSensorWiringConfiguration;
                SupportedChannels[physicalChannel].RtdR0 = oldRtdR0;

                if (SupportsMultiSensor)
                {
                    SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                }

                // The value is read after the restore. The driver keeps the configuration sent at
                // 1272 until the next ConfigureTemperatureSensors.
                tempValue = GetSingleValueAsVoltsWrapper(physicalChannel, 1);

                if (tempUnit == TemperatureUnit.Fahrenheit)
                {
                    // converts celsius to fahrenheit
                    if (tempValue != 99999.0 && tempValue != 88888.0 && tempValue != -88888.0)
                    {
                        tempValue = ((tempValue * 9.0) / 5.0) + 32;
                    }
                }
                else if (tempUnit == TemperatureUnit.Kelvin)
                {
                    // converts celsius to kelvin
                    if (tempValue != 99999.0 && tempValue != 88888.0 && tempValue != -88888.0)
                    {
                        tempValue = tempValue + 273.15;
                    }
                }

                return tempValue;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input temperature value from the device driver in celsius.
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <param name="sensorWiringConfiguration">Termination of the thermistor sensor</param>
            /// <param name="thermistorACoefficient">Thermistor A coefficient.</param>
            /// <param name="thermistorBCoefficient">Thermistor B coefficient.</param>
            /// <param name="thermistorCCoefficient">Thermistor C coefficient.</param>
            /// <param name="tempUnit">The desired temperature unit</param>
            /// <returns>The single value in degree celsius or farenhiet or kelvin.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsTemperature
												(int physicalChannel, SensorWiringConfiguration sensorWiringConfiguration,
													double thermistorACoefficient, double thermistorBCoefficient,
													double thermistorCCoefficient, TemperatureUnit tempUnit)
            {

                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsThermistor)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                double tempValue = 0;

                // Save thermistor information
                SensorWiringConfiguration oldSensorWiringConfiguration = SupportedChannels[physicalChannel].SensorWiringConfiguration;
                double oldThermistorA = SupportedChannels[physicalChannel].ThermistorACoefficient;
                double oldThermistorB = SupportedChannels[physicalChannel].ThermistorBCoefficient;
                double oldThermistorC = SupportedChannels[physicalChannel].ThermistorCCoefficient;
                IOType oldMultiSensorType = IOType.Thermistor;

                if (SupportsMultiSensor)
                {
                    oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                    SupportedChannels[physicalChannel].MultiSensorType = IOType.Thermistor;
                }
                // Update the Thermistor information
                SupportedChannels[physicalChannel].SensorWiringConfiguration = sensorWiringConfiguration;
                SupportedChannels[physicalChannel].ThermistorACoefficient = thermistorACoefficient;
                SupportedChannels[physicalChannel].ThermistorBCoefficient = thermistorBCoefficient;
                SupportedChannels[physicalChannel].ThermistorCCoefficient = thermistorCCoefficient;

                // Apply the config
                TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);

                // Revert the thermistor information
                if (SupportsMultiSensor)
                {
                    SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                }
                SupportedChannels[physicalChannel].SensorWiringConfiguration = oldSensorWiringConfiguration;
                SupportedChannels[physicalChannel].ThermistorACoefficient = oldThermistorA;
                SupportedChannels[physicalChannel].ThermistorBCoefficient = oldThermistorB;
                SupportedChannels[physicalChannel].ThermistorCCoefficient = oldThermistorC;

                tempValue = GetSingleValueAsVoltsWrapper(physicalChannel, 1);

                if (tempUnit == TemperatureUnit.Fahrenheit)
                {
                    // converts celsius to fahrenheit
                    if (tempValue != 99999.0 && tempValue != 88888.0 && tempValue != -88888.0)
                    {
                        tempValue = ((tempValue * 9.0) / 5.0) + 32;
                    }
                }
                else if (tempUnit == TemperatureUnit.Kelvin)
                {
                    // converts celsius to kelvin
                    if (tempValue != 99999.0 && tempValue != 88888.0 && tempValue != -88888.0)
                    {
                        tempValue = tempValue + 273.15;
                    }
                }

                return tempValue;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input resistance value from the device driver.
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <returns>The single resistance value.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsResistance(int physicalChannel)
            {

                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsResistance)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                double sensorValue = 0;

                // The default is never written back unless multi-sensor is supported, because the
                // restore is guarded the same way.
                IOType oldMultiSensorType = IOType.Resistance;

                if (SupportsMultiSensor)
                {
                    oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                    SupportedChannels[physicalChannel].MultiSensorType = IOType.Resistance;
                }

                // Apply the config
                TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);

                if (SupportsMultiSensor)
                {
                    SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                }

                // The float path returns the value in the unit the driver was just configured for,
                // so here it is resistance, not volts.
                sensorValue = GetSingleValueAsVoltsWrapper(physicalChannel, 1);

                return sensorValue;
            }


            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input current value from the device driver.
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <returns>The single current value.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsCurrent(int physicalChannel)
            {

                OlError err = new OlError(ErrorCode.NoError);

                if (!this.SupportsCurrent)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                double sensorValue = 0;

                IOType oldMultiSensorType = IOType.Current;

                if (SupportsMultiSensor)
                {
                    oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                    SupportedChannels[physicalChannel].MultiSensorType = IOType.Current;
                }

                // Apply the config
                TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);

                if (SupportsMultiSensor)
                {
                    SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                }

                sensorValue = GetSingleValueAsVoltsWrapper(physicalChannel, 1);

                return sensorValue;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// bridge based sensor value for all channels.
            /// </summary>
            /// <returns>The single values in the units of the transducer.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsBridgeBasedSensor()
            {
                OlError err = new OlError(ErrorCode.NoError);
                if (!SupportsBridgeBasedSensors && !SupportsStrainGage)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                // A zero excitation voltage would make every normalized output divide by zero, so
                // it is rejected before any reading is taken.
                if (ExcitationVoltageValue == 0)
                {
                    err.Code = ErrorCode.InvalidValue;
                    err.PrependDetail = StringTable.ReadString(1141) + ExcitationVoltageValue.ToString();
                    throw new OlException(err, this);
                }

                double[] onlyStrainGageChannelValues = GetSingleValuesAsVolts(1);

                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                double[] values = new double[noOfChannels];

                for (int i = 0; i < noOfChannels; i++)
                {
                    SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(i);
                    // Every channel in the range must be configured as a strain gage. One
                    // non-strain channel fails the whole call after the readings were already
                    // taken.
                    if (ChannelInfo.IOType != IOType.StrainGage)
                    {
                        err.Code = ErrorCode.NotSupported;
                        throw new OlException(err);
                    }

                    double leadWireResistance = ChannelInfo.StrainGageLeadWireResistance;
                    double nominalBridgeResistance = ChannelInfo.StrainGageNominalResistance;
                    double offsetNulling = ChannelInfo.StrainGageOffsetNullingValueInVolts;
                    double excitationVoltage = ExcitationVoltageValue;
                    double shuntCalibration = ChannelInfo.StrainGageShuntCalibrationValue;
                    double transducerCapacity = ChannelInfo.TransducerCapacity;
                    double transducerOutput = ChannelInfo.TransducerRatedOutputInMv / 1000.0;

                    // Lead wire factor for two leads. For example, Rl = 1 Ω and a 350 Ω bridge
                    // give 1 + 2/350 ≈ 1.0057.
                    double leadWireFactor = 1 + (2 * leadWireResistance / nominalBridgeResistance);

                    // Normalized bridge output in volts per volt. For example, 2 mV read, 0.1 mV
                    // nulling and 5 V excitation give 0.00038.
                    double calculatedNormalizedBridgeOutput = (onlyStrainGageChannelValues[i] - offsetNulling) / excitationVoltage;

                    // Scales from volts per volt to transducer units by the rated output. The
                    // rated output is in mV/V and is converted to V/V at 1526. For example,
                    // capacity 100 with 2 mV/V rated output, 0.00038 V/V, factor 1 and shunt 1
                    // give 100 · 0.00038 / 0.002 = 19.
                    values[i] = calculatedNormalizedBridgeOutput * transducerCapacity / transducerOutput * leadWireFactor * shuntCalibration;

                }

                return values;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// normalized bridge output value for all channels.
            /// </summary>
            /// <returns>The single values in millivolts per volt.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsNormalizedBridgeOutput()
            {
                OlError err = new OlError(ErrorCode.NoError);
                if (!SupportsBridgeBasedSensors && !SupportsStrainGage)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                if (ExcitationVoltageValue == 0)
                {
                    err.Code = ErrorCode.InvalidValue;
                    err.PrependDetail = StringTable.ReadString(1141) + ExcitationVoltageValue.ToString();
                    throw new OlException(err, this);
                }


                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                // On multi-sensor devices, every channel must already be set to Bridge before any
                // reading is taken. No per-call override is applied here.
                if (SupportsMultiSensor)
                {
                    for (int i = 0; i < noOfChannels; i++)
                    {
                        SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(i);
                        if (ChannelInfo.MultiSensorType != IOType.Bridge)
                        {
                            err.Code = ErrorCode.NotSupported;
                            throw new OlException(err);
                        }
                    }
                }

                double[] onlyStrainGageChannelValues = GetSingleValuesAsVolts(1);


                double[] values = new double[noOfChannels];

                for (int i = 0; i < noOfChannels; i++)
                {
                    SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(i);

                    // Multi-sensor channels are accepted here as well as strain gage channels,
                    // because the loop at 1567 has already required them to be set to Bridge.
                    if (ChannelInfo.IOType != IOType.StrainGage && ChannelInfo.IOType != IOType.MultiSensor)
                    {
                        err.Code = ErrorCode.NotSupported;
                        throw new OlException(err);
                    }

                    double offsetNulling = ChannelInfo.StrainGageOffsetNullingValueInVolts;
                    double excitationVoltage = ExcitationVoltageValue;

                    // Normalized bridge output in mV/V. For example, 2 mV read, no nulling and 5 V
                    // excitation give 1000 · 0.002 / 5 = 0.4.
                    values[i] = 1000.0 * (onlyStrainGageChannelValues[i] - offsetNulling) / excitationVoltage;

                }

                return values;
            }



            /// <summary>
            /// A synchronous operation that acquires a single
            /// bridge based sensor value for
            /// a given channel.
            /// </summary>
            /// <param name="physicalChannel">The physical channel to obtain analog input value from</param>
            /// <returns>The single value in the units of the transducer.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsBridgeBasedSensor(int physicalChannel)
            {
                OlError err = new OlError(ErrorCode.NoError);
                SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(physicalChannel);

                if (!SupportsBridgeBasedSensors && !SupportsStrainGage)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                if (ExcitationVoltageValue == 0)
                {
                    err.Code = ErrorCode.InvalidValue;
                    err.PrependDetail = StringTable.ReadString(1141) + ExcitationVoltageValue.ToString();
                    throw new OlException(err, this);
                }

                double onlyStrainGageChannelValue = GetSingleValueAsVolts(physicalChannel, 1);

                double value = 0.0;
                double leadWireResistance = ChannelInfo.StrainGageLeadWireResistance;
                double nominalBridgeResistance = ChannelInfo.StrainGageNominalResistance;
                double offsetNulling = ChannelInfo.StrainGageOffsetNullingValueInVolts;
                double excitationVoltage = ExcitationVoltageValue;
                double shuntCalibration = ChannelInfo.StrainGageShuntCalibrationValue;
                double transducerCapacity = ChannelInfo.TransducerCapacity;
                double transducerOutput = ChannelInfo.TransducerRatedOutputInMv / 1000.0;

                double leadWireFactor = 1 + (2 * leadWireResistance / nominalBridgeResistance);

                double calculatedNormalizedBridgeOutput = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;

                value = calculatedNormalizedBridgeOutput * transducerCapacity / transducerOutput * leadWireFactor * shuntCalibration;

                return value;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// normalized bridge output value for
            /// a given channel.
            /// </summary>
            /// <param name="physicalChannel">The physical channel to obtain analog input value from</param>
            /// <returns>The single value in millivolts per volt.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsNormalizedBridgeOutput(int physicalChannel)
            {
                OlError err = new OlError(ErrorCode.NoError);
                SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(physicalChannel);

                if (!SupportsBridgeBasedSensors && !SupportsStrainGage)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                // On devices without multi-sensor support this default is never written back,
                // because the restore below is also guarded by SupportsMultiSensor.
                IOType oldMultiSensorType = IOType.Bridge;
                if (SupportsMultiSensor)
                {
                    oldMultiSensorType = SupportedChannels[physicalChannel].MultiSensorType;
                    SupportedChannels[physicalChannel].MultiSensorType = IOType.Bridge;
                }

                // Apply the config
                TemperatureSensorConfigInfo retInfo = ConfigureTemperatureSensors(false);
                if (SupportsMultiSensor)
                {
                    SupportedChannels[physicalChannel].MultiSensorType = oldMultiSensorType;
                }

                // This check runs after the sensor configuration has been sent to the driver, so
                // the driver configuration is already changed when a zero excitation throws here.
                if (ExcitationVoltageValue == 0)
                {
                    err.Code = ErrorCode.InvalidValue;
                    err.PrependDetail = StringTable.ReadString(1141) + ExcitationVoltageValue.ToString();
                    throw new OlException(err, this);
                }

                double onlyStrainGageChannelValues = GetSingleValueAsVolts(physicalChannel, 1);

                double offsetNulling = ChannelInfo.StrainGageOffsetNullingValueInVolts;
                double excitationVoltage = ExcitationVoltageValue;

                // Same mV/V scaling as the all-channel version: 1000 · (volts - nulling) /
                // excitation.
                double value = 1000.0 * (onlyStrainGageChannelValues - offsetNulling) / excitationVoltage;

                return value;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// strain value for all channels.
            /// </summary>
            /// <returns>The single strain values.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsStrain()
            {
                OlError err = new OlError(ErrorCode.NoError);

                if (ExcitationVoltageValue == 0)
                {
                    err.Code = ErrorCode.InvalidValue;
                    err.PrependDetail = StringTable.ReadString(1141) + ExcitationVoltageValue.ToString();
                    throw new OlException(err, this);
                }

                double[] onlyStrainGageChannelValues = GetSingleValuesAsVolts(1);

                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                double[] values = new double[noOfChannels];

                for (int i = 0; i < noOfChannels; i++)
                {
                    SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(i);
                    // Only strain gage channels are accepted. The first other channel aborts the
                    // whole call with NotSupported.
                    if (ChannelInfo.IOType != IOType.StrainGage)
                    {
                        err.Code = ErrorCode.NotSupported;
                        throw new OlException(err);
                    }

                    // Conversion uses each channel's own bridge configuration, but the shared
                    // excitation voltage.
                    values[i] = GetSingleValueAsStrainWrapper(ChannelInfo, onlyStrainGageChannelValues[i]);
                }

                return values;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// strain value for
            /// a given channel.
            /// </summary>
            /// <param name="physicalChannel">The physical channel</param>
            /// <returns>The single strain value.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double GetSingleValueAsStrain(int physicalChannel)
            {
                OlError err = new OlError(ErrorCode.NoError);
                SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(physicalChannel);

                if (!SupportsStrainGage)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                if (ExcitationVoltageValue == 0)
                {
                    err.Code = ErrorCode.InvalidValue;
                    err.PrependDetail = StringTable.ReadString(1141) + ExcitationVoltageValue.ToString();
                    throw new OlException(err, this);
                }

                double onlyStrainGageChannelValues = GetSingleValueAsVolts(physicalChannel, 1);

                double value = GetSingleValueAsStrainWrapper(ChannelInfo, onlyStrainGageChannelValues);

                return value;
            }

            /// <summary>
            /// Converts a voltage read from a strain gage channel to strain.
            /// </summary>
            /// <param name="ChannelInfo">The strain gage configuration of the channel.</param>
            /// <param name="onlyStrainGageChannelValue">The voltage read from the channel.</param>
            /// <returns>The strain value.</returns>
            private double GetSingleValueAsStrainWrapper(SupportedChannelInfo ChannelInfo, double onlyStrainGageChannelValue)
            {
                // Converts one voltage reading to strain using the channel's bridge configuration,
                // gage factor, Poisson ratio, lead wire and nominal resistance, offset nulling and
                // the subsystem excitation voltage.
                double value = 0.0;

                double cr = 0.0;
                double ps = 0.0;
                double ef = 0.0;

                double leadWireResistance = ChannelInfo.StrainGageLeadWireResistance;
                double nominalBridgeResistance = ChannelInfo.StrainGageNominalResistance;
                double gf = ChannelInfo.StrainGageGageFactor;
                double offsetNulling = ChannelInfo.StrainGageOffsetNullingValueInVolts;
                double excitationVoltage = ExcitationVoltageValue;
                double pr = ChannelInfo.StrainGagePoissonRatio;
                // Scaled by 1e6 so every case below returns microstrain instead of strain.
                double shuntCalibration = ChannelInfo.StrainGageShuntCalibrationValue * 1000000;

                // Any bridge configuration not listed falls through with value still 0.0, so the
                // caller gets zero strain rather than an exception.
                switch (ChannelInfo.StrainGageBridgeConfiguration)
                {
                    case StrainGageBridgeConfiguration.QuarterBridge:
                    case StrainGageBridgeConfiguration.QuarterBridgeTempCompensation:
                        {
                            // Quarter bridge: cr scales for lead wire resistance in one arm only,
                            // so it is 1 + Rl/Rg, not 1 + 2·Rl/Rg as in the full bridge cases. For
                            // example, Rl = 0.5 and Rg = 350 give cr ≈ 1.00143.
                            cr = 1 + (leadWireResistance / nominalBridgeResistance);
                            ps = -4 / gf * cr;
                            // Output normalized to the excitation, in volts per volt. For example,
                            // 1.2 mV read with no nulling and 5 V excitation gives outScaled =
                            // 0.00024.
                            double outScaled = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;
                            // This term corrects the non-linearity of a single active arm. With
                            // outScaled = 0.00024, ef = 1.00048. The result is divided by ef
                            // below.
                            ef = 1 + 2 * outScaled;
                            // shuntCalibration was already multiplied by 1e6, so strain comes out
                            // in microstrain. For example, gf = 2, cr = 1, outScaled = 0.00024 and
                            // a factor of 1 give 1e6 · (0.00024 / 1.00048) · -2 ≈ -479.8.
                            value = shuntCalibration * (outScaled / ef) * ps;
                        }
                        break;
                    case StrainGageBridgeConfiguration.HalfBridgePoisson:
                        {
                            cr = 1 + (leadWireResistance / nominalBridgeResistance);
                            ps = -4 / gf * cr;
                            double outScaled = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;
                            // The half bridge Poisson linearization depends on the Poisson ratio
                            // pr as well as the output. With pr = 0.3 and outScaled = 0.0001, ef =
                            // 1.3 + 0.00014 = 1.30014.
                            ef = 1 + pr - 2 * outScaled * (pr - 1);
                            value = shuntCalibration * (outScaled / ef) * ps;
                        }
                        break;
                    case StrainGageBridgeConfiguration.HalfBridgeBending:
                        {
                            cr = 1 + (leadWireResistance / nominalBridgeResistance);
                            // A bending half bridge has two active arms, so the factor is -2/gf
                            // rather than -4/gf. No linearization term is applied.
                            ps = -2 / gf * cr;
                            ef = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;
                            value = shuntCalibration * (ef) * ps;
                        }
                        break;
                    case StrainGageBridgeConfiguration.FullBridgeBendingPoisson:
                        {
                            // Full bridge cases correct for lead wire resistance on two leads: 1 +
                            // 2·Rl/Rg.
                            cr = 1 + 2 * leadWireResistance / nominalBridgeResistance;
                            // Full bridge bending Poisson divides by gf·(pr + 1). For example, gf
                            // = 2 and pr = 0.3 give ps = -2 / 2.6 ≈ -0.769 before the lead wire
                            // factor.
                            ps = -2 / (gf * (pr + 1)) * cr;
                            ef = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;
                            value = shuntCalibration * (ef) * ps;
                        }
                        break;
                    case StrainGageBridgeConfiguration.FullBridgeAxialPoisson:
                        {
                            cr = 1 + 2 * leadWireResistance / nominalBridgeResistance;
                            ps = -2 / gf * cr;
                            double outScaled = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;
                            // The axial Poisson full bridge uses pr + 1 - outScaled·(pr - 1) as
                            // its non-linearity term. With pr = 0.3 and outScaled = 0.0001, this
                            // is 1.30007.
                            ef = pr + 1 - (outScaled * (pr - 1));
                            value = shuntCalibration * (outScaled / ef) * ps;
                        }
                        break;
                    case StrainGageBridgeConfiguration.FullBridgeBending:
                        {
                            cr = 1 + 2 * leadWireResistance / nominalBridgeResistance;
                            ef = (onlyStrainGageChannelValue - offsetNulling) / excitationVoltage;
                            // Full bridge bending needs neither a Poisson nor a linearization
                            // term: strain = -ef·cr/gf, scaled to microstrain.
                            value = shuntCalibration * (-1 * ef) * cr / gf;
                        }
                        break;
                }

                return value;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// analog input value for
            /// all channels from the device driver in engineering units.
            /// </summary>
            /// <param name="gain">The desired analog input gain.</param>
            /// <param name="sensorGain">The sensor gain in engineering units per volt.</param>
            /// <param name="sensorOffset">The sensor offset in engineering units.</param>
            /// <returns>The values in engineering units.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsSensor
                (double gain, double sensorGain, double sensorOffset)
            {
                int[] values = GetSingleValuesAsRaw(gain);
                int NoOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                double[] convertedValues = new double[NoOfChannels];
                for (int i = 0; i < NoOfChannels; i++)
                {
                    convertedValues[i] = RawValueToSensor(values[i], gain, sensorGain, sensorOffset);
                }
                return convertedValues;
            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// current value for all channels from the device driver.
            /// </summary>
            /// <returns>The single current values in Amp.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsCurrent()
            {
                OlError err = new OlError(ErrorCode.NoError);
                if (!SupportsCurrent)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;

                if (SupportsMultiSensor)
                {
                    for (int i = 0; i < noOfChannels; i++)
                    {
                        SupportedChannelInfo ChannelInfo = SupportedChannels.GetChannelInfo(i);
                        // On multi-sensor devices every channel must already be a current channel.
                        if (ChannelInfo.MultiSensorType != IOType.Current)
                        {
                            err.Code = ErrorCode.NotSupported;
                            throw new OlException(err);
                        }
                    }
                }
                // The float path returns the values in the unit each channel is configured for, so
                // the amperes come from the channel configuration, not from a conversion here.
                float[] valuesInAmp = GetSingleValueAsVoltsWrapperForAll(1);
                double[] convertedTempValues = new double[noOfChannels];
                for (int i = 0; i < noOfChannels; i++)
                {
                    convertedTempValues[i] = valuesInAmp[i];
                }
                return convertedTempValues;

            }

            /// <summary>
            /// A synchronous operation that acquires a single
            /// resistance value for all channels from the device driver.
            /// </summary>
            /// <returns>The single resistance values.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public double[] GetSingleValuesAsResistance()
            {
                OlError err = new OlError(ErrorCode.NoError);
                if (!SupportsResistance)
                {
                    err.Code = ErrorCode.NotSupported;
                    throw new OlException(err);
                }

                // No channel type check is made. Each value is whatever the driver returns for
                // that channel's configuration.
                float[] valuesInResistance = GetSingleValueAsVoltsWrapperForAll(1);
                int noOfChannels = ChannelType == ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels;
                double[] convertedTempValues = new double[noOfChannels];
                for (int i = 0; i < noOfChannels; i++)
                {
                    convertedTempValues[i] = valuesInResistance[i];
                }
                return convertedTempValues;

            }

            /// <summary>
            /// A synchronous operation that acquires the array of analog
            /// single values for
            /// a given set of channels from the device driver
            ///  in straight binary format.
            /// </summary>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The single value array in straight binary.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            public int[] GetSingleValuesAsRaw(double gain)
            {
                ErrorCode olStatus = ErrorCode.NoError;
                // The array is sized by NumberOfChannels. Callers index it up to the differential
                // or single-ended maximum.
                int[] value = new int[NumberOfChannels];

                // Reading all channels at once needs either simultaneous sample and hold or
                // simultaneous clocking. With neither, the call is refused.
                if (!SupportsSimultaneousSampleHold)
                {
                    if (!Clock.SupportsSimultaneousClocking)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        err.PrependDetail = StringTable.ReadString(1184);
                        logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                        throw new OlException(err, this);
                    }
                }

                // A single-values read cannot share the hardware with a running or stopping
                // acquisition.
                if (IsRunningState())
                {
                    OlError err = new OlError(ErrorCode.AlreadyRunning);
                    err.PrependDetail = StringTable.ReadString(1184);
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(err, this);
                }

                if (IsStopping())
                {
                    OlError err = new OlError(ErrorCode.SubsystemStopping);
                    err.PrependDetail = StringTable.ReadString(1184);
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(err, this);
                }

                SINGLE_VALUES_INFO single_values = new SINGLE_VALUES_INFO();
                ValueConverter.SplitDouble(gain, ref single_values.Gain);

                // The interop fills value in place. The array returned is the one given here.
                SingleValuesInterop olSingleValuesInterop = new SingleValuesInterop(ref single_values, ref value, NumberOfChannels);
                olSingleValuesInterop.ssType = SubsystemType.AnalogInput;
                olSingleValuesInterop.ssElement = mElement;
                olSingleValuesInterop.ssState = state;

                olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_GETSINGLEVALUES, olSingleValuesInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    throw new OlException(new OlError(olStatus), this);
                }
                return value;
            }


            /// <summary>
            /// A synchronous operation that acquires the array of analog
            /// single values for
            /// all channels from the device driver
            ///  as floating point values.
            /// </summary>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The single value array as returned by the driver.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            private float[] GetSingleValueAsVoltsWrapperForAll(double gain)
            {
                ErrorCode olStatus = ErrorCode.NoError;
                // One float per channel, filled by the driver in the unit configured for each
                // channel.
                float[] value = new float[NumberOfChannels];

                if (!SupportsSimultaneousSampleHold)
                {
                    if (!Clock.SupportsSimultaneousClocking)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        err.PrependDetail = StringTable.ReadString(1184);
                        logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                        throw new OlException(err, this);
                    }
                }

                if (IsRunningState())
                {
                    OlError err = new OlError(ErrorCode.AlreadyRunning);
                    err.PrependDetail = StringTable.ReadString(1184);
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(err, this);
                }

                if (IsStopping())
                {
                    OlError err = new OlError(ErrorCode.SubsystemStopping);
                    err.PrependDetail = StringTable.ReadString(1184);
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(err, this);
                }

                SINGLE_FLOATS_INFO single_values = new SINGLE_FLOATS_INFO();
                ValueConverter.SplitDouble(gain, ref single_values.Gain);

                SingleFloatsInterop olSingleValuesInterop = new SingleFloatsInterop(ref single_values, ref value, NumberOfChannels);
                olSingleValuesInterop.ssType = SubsystemType.AnalogInput;
                olSingleValuesInterop.ssElement = mElement;
                olSingleValuesInterop.ssState = state;

                olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_GETSINGLEFLOATS, olSingleValuesInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    throw new OlException(new OlError(olStatus), this);
                }
                return value;
            }


            /// <summary>
            /// A synchronous operation that acquires the CJC array of
            /// single temperature values for
            /// all channels from the device driver.
            /// </summary>
            /// <param name="gain">The desired analog input gain.</param>
            /// <returns>The single CJC value array as returned by the driver.</returns>
            /// <exception cref="OlException">
            /// OlException is thrown when the SubsystemType being this subsystem and Sync I/O fails.
            /// </exception>
            private float[] GetSingleCjcValueAsTemperatureWrapperForThermocouple(double gain)
            {
                ErrorCode olStatus = ErrorCode.NoError;
                float[] value = new float[NumberOfChannels];

                if (!SupportsSimultaneousSampleHold)
                {
                    if (!Clock.SupportsSimultaneousClocking)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        err.PrependDetail = StringTable.ReadString(1215);
                        logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                        throw new OlException(err, this);
                    }
                }

                // CJC values exist only through the float temperature path.
                if (!SupportsTemperatureDataInStream || !returnsFloats)
                {
                    OlError err = new OlError(ErrorCode.NotSupported);
                    err.PrependDetail = StringTable.ReadString(1215);
                    throw new OlException(err, this);
                }

                if (IsRunningState())
                {
                    OlError err = new OlError(ErrorCode.AlreadyRunning);
                    err.PrependDetail = StringTable.ReadString(1215);
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(err, this);
                }

                if (IsStopping())
                {
                    OlError err = new OlError(ErrorCode.SubsystemStopping);
                    err.PrependDetail = StringTable.ReadString(1215);
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(err, this);
                }

                SINGLE_FLOATS_INFO single_values = new SINGLE_FLOATS_INFO();
                ValueConverter.SplitDouble(gain, ref single_values.Gain);

                SingleFloatsInterop olSingleValuesInterop = new SingleFloatsInterop(ref single_values, ref value, NumberOfChannels);
                olSingleValuesInterop.ssType = SubsystemType.AnalogInput;
                olSingleValuesInterop.ssElement = mElement;
                olSingleValuesInterop.ssState = state;

                olStatus = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_GETCJCVOLTAGES, olSingleValuesInterop);

                if (olStatus != ErrorCode.NoError)
                {
                    throw new OlException(new OlError(olStatus), this);
                }
                return value;
            }

            #endregion Single Value Methods

            #region FlushInProcess

            /// <summary>
            /// Moves the queued buffer contents in the driver while the subsystem is running into the application; 
            /// does not release the buffer to the application. Your application can access this data via the property
            /// <see cref="OlBuffer.Data"/>.
            /// </summary>
            /// <param name="dtBuffer">
            /// OlBuffer object defining a new or existing OlBuffer instance. If an existing
            /// object is submitted it must belong to the association subsystem or an
            /// OlException will be thrown.</param>
            /// <param name="numberOfSamples"> Number of samples currently available in the buffer.</param>
            /// <remarks>
            ///<para>
            /// A buffer extracted from the queue can never be reinserted back in the queue while the subsystem
            /// is running.
            ///</para>
            /// </remarks>
            public void MoveFromBufferInprocess(OlBuffer dtBuffer, int numberOfSamples)
            {
                logger.BeginScope(StringTable.ReadString(1266));

                ErrorCode olStatus = ErrorCode.NoError;

                // Flushing while running requires in-process flush support, a running subsystem,
                // matching data flow and no wrap mode.
                if (!SupportsContinuous || !SupportsInProcessFlush)
                    olStatus = ErrorCode.NotSupported;
                else if (IsStopping())
                    olStatus = ErrorCode.SubsystemStopping;
                else if (!IsRunningState())
                    olStatus = ErrorCode.NotRunning;
                else if (!this.IsContinuousFlow())
                    olStatus = ErrorCode.DataFlowMismatch;
                else if (WrapSetting != WrapMode.None)
                    olStatus = ErrorCode.WrapModeMismatch;

                if (olStatus != ErrorCode.NoError)
                {
                    logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                    throw new OlException(new OlError(olStatus), this);
                }

                // now flush the data
                mNumFlushSamples = numberOfSamples;
                mFlushBuffer = dtBuffer;

                streamController.PostCommand(16499);

                logger.EndScope(StringTable.ReadString(1266));
            }

            #endregion FlushInProcess

            #region Properties

            /// <summary>
            /// Gets or sets whether CJC temperatures are returned interleaved in the data stream.
            /// </summary>
            public bool ReturnCjcTemperaturesInStream
            {
                get
                {
                    return mReturnCjcTemperaturesInStream;
                }
                set
                {
                    // Refused on devices that cannot interleave CJC data. The value takes effect
                    // only on the next sensor configuration.
                    if (!interleavedCjcSupported)
                    {
                        throw new OlException(new OlError(ErrorCode.NotSupported), this);
                    }
                    mReturnCjcTemperaturesInStream = value;
                }
            }

            /// <summary>
            /// Gets or sets the filter applied to temperature data.
            /// </summary>
            public TemperatureFilterType TemperatureFilterType
            {
                get
                {
                    return mTemperatureFilterType;
                }
                set
                {
                    ErrorCode olStatus = ErrorCode.NoError;
                    // The filter cannot change while running or stopping. It is stored in the
                    // hardware configuration and applied by the next Config.
                    if (IsStopping())
                    {
                        olStatus = ErrorCode.SubsystemStopping;
                    }
                    else if (IsRunningState())
                    {
                        olStatus = ErrorCode.AlreadyRunning;
                    }
                    else if (!mSupportsTemperatureFilters)
                    {
                        olStatus = ErrorCode.NotSupported;
                    }

                    if (olStatus != ErrorCode.NoError)
                    {
                        logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                        throw new OlException(new OlError(olStatus), this);
                    }

                    mTemperatureFilterType = value;
                    deviceConfigEx.FilterType = (int)mTemperatureFilterType;
                }
            }

            /// <summary>
            /// Gets or sets the filter applied to the acquired data.
            /// </summary>
            public DataFilterType DataFilterType
            {
                get
                {
                    // DataFilterType and TemperatureFilterType share one field. Setting either one
                    // changes both.
                    return (OpenLayers.Base.DataFilterType)mTemperatureFilterType;
                }
                set
                {
                    ErrorCode olStatus = ErrorCode.NoError;
                    if (IsStopping())
                    {
                        olStatus = ErrorCode.SubsystemStopping;
                    }
                    else if (IsRunningState())
                    {
                        olStatus = ErrorCode.AlreadyRunning;
                    }
                    else if (!mSupportsTemperatureFilters)
                    {
                        olStatus = ErrorCode.NotSupported;
                    }

                    if (olStatus != ErrorCode.NoError)
                    {
                        logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                        throw new OlException(new OlError(olStatus), this);
                    }

                    mTemperatureFilterType = (OpenLayers.Base.TemperatureFilterType)value;
                    deviceConfigEx.FilterType = (int)mTemperatureFilterType;
                }
            }

            /// <summary>
            /// Occurs when a buffer holding pre-trigger data is done.
            /// </summary>
            public event PreTriggerBufferDoneHandler PreTriggerBufferDoneEvent
            {
                add
                {
                    Events.PreTriggerBufferDone += value;
                }
                remove
                {
                    Events.PreTriggerBufferDone -= value;
                }
            }

            /// <summary>
            /// Gets the TriggeredScan object of this subsystem.
            /// </summary>
            public TriggeredScan TriggeredScan
            {
                get
                {
                    return mTriggeredScan;
                }
            }

            /// <summary>
            /// Gets the multi-record acquisition settings of this subsystem.
            /// </summary>
            public MultiRecordAcquisition MultiRecordAcquisition
            {
                get
                {
                    return mMultiRecordAcquistion;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports multi record acquisition.
            /// </summary>
            public bool SupportsMultiRecordAcquisition
            {
                get
                {
                    return mSupportsMultiRecordAcquisition;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports autocalibration.
            /// </summary>
            public bool SupportsAutoCalibrate
            {
                get
                {
                    return mSupportsAutoCalibrate;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports thermocouples.
            /// </summary>
            public bool SupportsThermocouple
            {
                get
                {
                    return mSupportsThermocouple;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports RTDs.
            /// </summary>
            public bool SupportsRTD
            {
                get
                {
                    return mSupportsRtd;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports current measurements.
            /// </summary>
            public bool SupportsCurrent
            {
                get
                {
                    return mSupportsCurrent;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports channels with configurable sensor types.
            /// </summary>
            public bool SupportsMultiSensor
            {
                get
                {
                    return mSupportsMultiSensor;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports thermistors.
            /// </summary>
            public bool SupportsThermistor
            {
                get
                {
                    return mSupportsThermistor;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports resistance measurements.
            /// </summary>
            public bool SupportsResistance
            {
                get
                {
                    return mSupportsResistance;
                }
            }

            /// <summary>
            /// Gets whether the subsystem returns temperature data in the data stream.
            /// </summary>
            public bool SupportsTemperatureDataInStream
            {
                get
                {
                    return temperatureDataInStreamSupported;
                }
            }

            /// <summary>
            /// Gets whether CJC temperatures can be interleaved in the data stream.
            /// </summary>
            public bool SupportsInterleavedCjcTemperaturesInStream
            {
                get
                {
                    return interleavedCjcSupported;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports an internal CJC source.
            /// </summary>
            public bool SupportsCjcSourceInternal
            {
                get
                {
                    return cjcSourceInternalSupported;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports CJC channels.
            /// </summary>
            public bool SupportsCjcSourceChannel
            {
                get
                {
                    return cjcSourceChannelSupported;
                }
            }

            /// <summary>
            /// Gets a copy of the CJC channel of each physical channel.
            /// </summary>
            internal int[] CjcChannels
            {
                get
                {
                    // A copy is returned so callers cannot change the stored map. A missing or
                    // empty map throws NotSupported instead of returning an empty array.
                    if (mCjcChannels == null || mCjcChannels.Length == 0)
                    {
                        throw new OlException(new OlError(ErrorCode.NotSupported), this);
                    }
                    int[] channels = new int[mCjcChannels.Length];
                    mCjcChannels.CopyTo(channels, 0);
                    return channels;
                }
            }

            /// <summary>
            /// Gets the CJC resistor value of the device.
            /// </summary>
            internal double CjcResistorValue
            {
                get
                {
                    return mCjcResistorValue;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports simultaneous sample and hold.
            /// </summary>
            public bool SupportsSimultaneousSampleHold
            {
                get
                {
                    return mSupportsSimultaneousSampleHold;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports in-process flushing.
            /// </summary>
            public bool SupportsInProcessFlush
            {
                get
                {
                    return mSupportsInProcessFlush;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports triggered scans.
            /// </summary>
            public bool SupportsTriggeredScan
            {
                get
                {
                    return mSupportsTriggeredScan;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports AC coupling.
            /// </summary>
            public bool SupportsACCoupling
            {
                get
                {
                    return mSupportsACCoupling;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports DC coupling.
            /// </summary>
            public bool SupportsDCCoupling
            {
                get
                {
                    return mSupportsDCCoupling;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports IEPE sensors.
            /// </summary>
            public bool SupportsIepe
            {
                get
                {
                    return mSupportsIepe;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports an internal excitation current source.
            /// </summary>
            public bool SupportsInternalExcitationCurrentSrc
            {
                get
                {
                    return mSupportsInternalCurrentSrc;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports an external excitation current source.
            /// </summary>
            public bool SupportsExternalExcitationCurrentSrc
            {
                get
                {
                    return mSupportsExternalCurrentSrc;
                }
            }

            /// <summary>
            /// Gets a copy of the supported excitation current values.
            /// </summary>
            public double[] SupportedExcitationCurrentValues
            {
                get
                {
                    // Empty or missing values throw rather than return an empty array, and the
                    // stored array is copied.
                    if (mSupportedExcitationCurrentValues == null || mSupportedExcitationCurrentValues.Length == 0)
                    {
                        throw new OlException(new OlError(ErrorCode.NotSupported), this);
                    }
                    double[] values = new double[mSupportedExcitationCurrentValues.Length];
                    mSupportedExcitationCurrentValues.CopyTo(values, 0);
                    return values;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports temperature filters.
            /// </summary>
            public bool SupportsTemperatureFilters
            {
                get
                {
                    return mSupportsTemperatureFilters;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports data filters.
            /// </summary>
            public bool SupportsDataFilters
            {
                get
                {
                    return mSupportsTemperatureFilters;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports an internal excitation voltage source.
            /// </summary>
            public bool SupportsInternalExcitationVoltageSrc
            {
                get
                {
                    return mSupportsInternalExcitationVoltageSrc;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports an external excitation voltage source.
            /// </summary>
            public bool SupportsExternalExcitationVoltageSrc
            {
                get
                {
                    return mSupportsExternalExcitationVoltageSrc;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports shunt calibration.
            /// </summary>
            internal bool SupportsShuntCalibration
            {
                get
                {
                    return mSupportsShuntCalibration;
                }
            }

            /// <summary>
            /// Gets or sets the excitation voltage source.
            /// </summary>
            public ExcitationVoltageSource ExcitationVoltageSource
            {
                get
                {
                    return mExcitationVoltageSource;
                }
                set
                {
                    // Rejected when no source is supported at all, then per requested source.
                    if (!mSupportsInternalExcitationVoltageSrc && !mSupportsExternalExcitationVoltageSrc)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        throw new OlException(err, this);
                    }
                    if (value == OpenLayers.Base.ExcitationVoltageSource.Internal && !SupportsInternalExcitationVoltageSrc)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        throw new OlException(err, this);
                    }
                    if (value == OpenLayers.Base.ExcitationVoltageSource.External && !SupportsExternalExcitationVoltageSrc)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        throw new OlException(err, this);
                    }
                    mExcitationVoltageSource = value;
                }
            }

            /// <summary>
            /// Gets or sets the excitation voltage value.
            /// </summary>
            public double ExcitationVoltageValue
            {
                get
                {
                    return mExcitationVoltageValue;
                }
                set
                {
                    // The value can be set only with internal excitation support, and only within
                    // the device minimum and maximum, both inclusive.
                    if (!SupportsInternalExcitationVoltageSrc)
                    {
                        OlError err = new OlError(ErrorCode.NotSupported);
                        throw new OlException(err, this);
                    }
                    if (value < MinExcitationVoltageValue || value > MaxExcitationVoltageValue)
                    {
                        OlError err = new OlError(ErrorCode.InvalidValue);
                        err.PrependDetail = StringTable.ReadString(1315) + value.ToString();
                        throw new OlException(err, this);
                    }
                    mExcitationVoltageValue = value;
                }
            }

            /// <summary>
            /// Gets the minimum excitation voltage value.
            /// </summary>
            public double MinExcitationVoltageValue
            {
                get
                {
                    return mMinExcitationVoltageValue;
                }
            }

            /// <summary>
            /// Gets the maximum excitation voltage value.
            /// </summary>
            public double MaxExcitationVoltageValue
            {
                get
                {
                    return mMaxExcitationVoltageValue;
                }
            }

            /// <summary>
            /// Gets whether the excitation voltage can be set per channel.
            /// </summary>
            public bool SupportsPerChannelVoltageExcitation
            {
                get
                {
                    // Always false. The excitation voltage is one value for the whole subsystem.
                    return false;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports strain gages.
            /// </summary>
            public bool SupportsStrainGage
            {
                get
                {
                    return mSupportsStrainGage;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports bridge based sensors.
            /// </summary>
            public bool SupportsBridgeBasedSensors
            {
                get
                {
                    return mSupportsBridgeBasedSensors;
                }
            }

            /// <summary>
            /// Gets whether the subsystem supports remote sensing.
            /// </summary>
            public bool SupportsRemoteSense
            {
                get
                {
                    return mSupportsRemoteSense;
                }
            }

            #endregion Properties

            #region Buffering

            /// <summary>
            /// This method retrieves one OlBuffer object filled with data acquired by
            /// the A/D. It is blocking method and will wait for the desired amount 
            /// of data specified by NumberOfSamples and timeout specified in
            /// TimeoutMSecs.
            /// </summary>
            /// <param name="ChannelInfo">SupportedChannelInfo describing the physical channel that should be read.</param>
            /// <param name="NumberOfSamples">
            /// Amount of samples that should be acquired from the A/D and returned to the user in a single buffer object.
            /// </param>
            /// <param name="TimeoutMSecs">
            /// Timeout in milliseconds for the amount of time that should elapse before the method returns if NumberOfSamples is not
            /// filled by the driver. If the timer expires this method will abort the A/D operation and throw an exception.
            /// </param>
            /// <returns>OlBuffer object filled with 'NumberOfSamples' samples.</returns>
            public OlBuffer GetOneBuffer
                (SupportedChannelInfo ChannelInfo, int NumberOfSamples, int TimeoutMSecs)
            {
                // At least one sample is required. Zero or negative counts throw before any event
                // or state is touched.
                if (NumberOfSamples < 1)
                {
                    throw new System.ArgumentException(StringTable.ReadString(1366));
                }

                // Subscribe to all the events in case the driver encounters an error, because we need to
                // clean up duing this process.
                BufferDoneEvent += new BufferDoneHandler(
                    BufferDoneEventHandler);
                DriverRunTimeErrorEvent += new DriverRunTimeErrorEventHandler(
                    OnDriverRunTimeError);
                GeneralFailureEvent += new GeneralFailureHandler(
                    OnGeneralFailure);
                QueueDoneEvent += new QueueDoneHandler(
                    OnQueueDone);
                QueueStoppedEvent += new QueueStoppedHandler(
                    OnQueueStopped);

                // Load all of the channels so that we can grab data off them.
                ChannelListEntry channelListEntry = new ChannelListEntry(ChannelInfo);

                // if they haven't set up the synchronous buffer done, then do it here and make sure to reset it.
                bool tempSynchronousBufferDone = this.SynchronousBufferDone;
                if (tempSynchronousBufferDone == false)
                {
                    SynchronousBufferDone = true;
                }

                // save the old DataFlow and reset it later.
                OpenLayers.Base.DataFlow oldDataFlow = DataFlow;

                OlBuffer buffer = null;

                // Try to aquire the data and handle things appropriately.
                try
                {
                    // set the number of buffers, and the number of samples.
                    // set up the channel lists, queue up the buffer, and
                    // make sure that dataflow is set to continuous since
                    // we are running continuously.
                    buffer = new OlBuffer(NumberOfSamples, this);
                    // Any buffers already queued are freed, so this single buffer is the only one
                    // filled.
                    this.BufferQueue.FreeAllQueuedBuffers();
                    this.BufferQueue.QueueBuffer(buffer);
                    // This capture uses continuous data flow and a one-entry channel list. The
                    // caller's channel list is not restored.
                    this.DataFlow = DataFlow.Continuous;

                    // set the channel lists up.
                    this.ChannelList.Clear();
                    this.ChannelList.Add(channelListEntry);

                    // config, start, wait, and stop.
                    mOverlappedError = null;
                    this.Config();
                    this.Start();

                    //Wait for the data to be set, time out if we reach it
                    bool waitResponce = mAutoResetEvent.WaitOne(TimeoutMSecs, false);

                    // On timeout the acquisition is aborted and the catch block restores the state
                    // before rethrowing.
                    if (!waitResponce)
                    {
                        this.Abort();
                        throw new System.Exception(StringTable.ReadString(1435));
                    }
                    OlException overlappedError = mOverlappedError;
                    if (overlappedError != null)
                    {
                        try
                        {
                            this.Abort();
                        }
                        catch (OlException)
                        {
                        }
                        throw overlappedError;
                    }
                }
                catch (System.Exception)
                {
                    // clean up after ourselves, and reset the dataflow and everything

                    if (tempSynchronousBufferDone == false)
                    {
                        SynchronousBufferDone = false;
                    }

                    this.DataFlow = oldDataFlow;
                    BufferDoneEvent -= new BufferDoneHandler(
                        BufferDoneEventHandler);
                    DriverRunTimeErrorEvent -= new DriverRunTimeErrorEventHandler(
                        OnDriverRunTimeError);
                    GeneralFailureEvent -= new GeneralFailureHandler(
                        OnGeneralFailure);
                    QueueDoneEvent -= new QueueDoneHandler(
                        OnQueueDone);
                    QueueStoppedEvent -= new QueueStoppedHandler(
                        OnQueueStopped);
                    throw;
                }

                // make sure we are cleaned up after a valid exit.
                try
                {
                    // The running acquisition is aborted after the buffer arrived. An OlException
                    // here is ignored because the data is already in the buffer.
                    this.Abort();
                }
                catch (OlException)
                {
                    // Even if we don't abort successfuly, we should continue to clean
                    // up, since we may have gotten our data.
                }

                // don't forget to reset the synchronous buffer done flag appropriately
                if (tempSynchronousBufferDone == false)
                {
                    SynchronousBufferDone = false;
                }

                // clean up after ourselves, and reset the dataflow and everything
                this.DataFlow = oldDataFlow;
                BufferDoneEvent -= new BufferDoneHandler(
                    BufferDoneEventHandler);
                DriverRunTimeErrorEvent -= new DriverRunTimeErrorEventHandler(
                    OnDriverRunTimeError);
                GeneralFailureEvent -= new GeneralFailureHandler(
                    OnGeneralFailure);
                QueueDoneEvent -= new QueueDoneHandler(
                    OnQueueDone);
                QueueStoppedEvent -= new QueueStoppedHandler(
                    OnQueueStopped);

                // return the buffer.
                return buffer;
            }

            /// <summary>
            /// Method to run when the driver has stopped queueing buffers.
            /// </summary>
            /// <param name="sender"> The object initiating the event.</param>
            /// <param name="olGeneralEventArgs">The basic event argument with no data.</param>
            private void OnQueueStopped(object sender, GeneralEventArgs olGeneralEventArgs)
            {

            }

            /// <summary>
            /// Method to run when the acquisition queue is done.
            /// </summary>
            /// <param name="sender"> The object initiating the event.</param>
            /// <param name="olGeneralEventArgs">The basic event argument with no data.</param>
            private void OnQueueDone(object sender, GeneralEventArgs olGeneralEventArgs)
            {

            }

            /// <summary>
            /// Method to run when the driver has a general error.
            /// </summary>
            /// <param name="sender">The object initiating the event.</param>
            /// <param name="olGeneralEventArgs">The basic event argument with no data.</param>
            private void OnGeneralFailure(object sender, GeneralEventArgs olGeneralEventArgs)
            {
                // Recorded and the waiting GetOneBuffer call released, which then raises it.
                mOverlappedError = new OlException(new OlError(ErrorCode.GeneralFailure), this);
                mAutoResetEvent.Set();
            }

            /// <summary>
            /// Method to run when the driver has a run time error.
            /// </summary>
            /// <param name="sender">The object initiating the event.</param>
            /// <param name="olDriverRunTimeErrorEventArgs">The capture event
            /// arguments that contain the error code.</param>
            private void OnDriverRunTimeError(object sender, DriverRunTimeErrorEventArgs olDriverRunTimeErrorEventArgs)
            {
                // Get the error code from the event handler
                mOverlappedError = new OlException(new OlError(olDriverRunTimeErrorEventArgs.ErrorCode), this);
                mAutoResetEvent.Set();
            }

            /// <summary>
            /// Method for event handler for buffer done. This method
            /// simply gets the buffer object from the capture 
            /// </summary>
            /// <param name="sender">The object intiating the event.</param>
            /// <param name="olBufferDoneEventArgs">
            /// The capture event arguments which contain the
            /// OlBuffer object.</param>
            private void BufferDoneEventHandler(object sender, BufferDoneEventArgs olBufferDoneEventArgs)
            {
                // the buffer has been given to us,
                mBuffer = olBufferDoneEventArgs.OlBuffer;

                // signal the waiting caller that a buffer is available.
                mAutoResetEvent.Set();
            }

            #endregion Buffering
        }
