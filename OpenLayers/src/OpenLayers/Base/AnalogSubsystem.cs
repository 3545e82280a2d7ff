#region Using directives

using System;
using Acquisition;

#endregion

namespace OpenLayers.Base
{
	/// <summary>
	/// Abstract class representing Analog
	/// Input or Analog Output subsystem.
	/// </summary>
	public abstract class AnalogSubsystem : SubsystemBase
	{
		/// <summary>
		/// Voltage range for this subsystem. For multi range devices this
		/// corresponds to current active hardware range
		/// </summary>
		private Range voltageRange;

		/// <summary>
		/// Voltage maximum increment for this subsystem. For multi range
		/// devices this corresponds to current active hardware range
		/// </summary>
		private double valuePerIncrement;

		/// <summary>
		/// Maximum raw value for this subsystem
		/// </summary>
		private uint maxCode;

		/// <summary>
		/// Number of different voltage ranges supported by this subsystem
		/// </summary>
		private int numberOfRanges;

		/// <summary>
		/// List of voltage ranges supported by this subsystem
		/// </summary>
		private Range[] voltageRanges;

		/// <summary>
		/// List of maximum values for each supported voltage range
		/// </summary>
		private double[] supportedRangesMax;

		/// <summary>
		/// List of minimum values for each supported voltage range
		/// </summary>
		private double[] supportedRangesMin;

		/// <summary>
		/// Number of gains supported by this subsystem
		/// </summary>
		private int numberOfSupportedGains;

		/// <summary>
		/// List of gains supported by this subsystem
		/// </summary>
		private double[] supportedGains;

		/// <summary>
		/// Always holds current range minimum value
		/// </summary>
		private double currentRangeMin;

		/// <summary>
		/// Always holds current range maximum value
		/// </summary>
		private double currentRangeMax;

        // IOComplete event
        public event IOCompleteHandler IOCompleteEvent
        {
            add
            {
                // Handlers are held by DriverEvents, not by this subsystem. Removing a handler
                // must go through the same event.
                Events.IOComplete += value;
            }
            remove
            {
                Events.IOComplete -= value;
            }
        }

        // DriverRunTimeError event
        public event DriverRunTimeErrorEventHandler DriverRunTimeErrorEvent
        {
            add
            {
                // This is stored in DriverEvents, the same as IOCompleteEvent.
                Events.DriverRunTimeError += value;
            }
            remove
            {
                Events.DriverRunTimeError -= value;
            }
        }

        // settings and status of doAsync operation
        private bool doAsyncSynchronousBufferDone; // determines operation's doneEvent behavior

        // holds error object to avoid allocations
        private OlError lastError = new OlError(ErrorCode.NoError);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentDevice">Device owning this subsystem.</param>
        /// <param name="subsystemType">Type of this subsystem.</param>
        /// <param name="elementIndex">Element index in the parent any element counter.</param>
        internal AnalogSubsystem(Device parentDevice,
            SubsystemType subsystemType, int elementIndex)
            : base(parentDevice, subsystemType, elementIndex)
        {
            // Gains and ranges are read once, at construction. SetDefaultConfig relies on these
            // arrays already being sized and filled.
            InitializeLocalData();
        } // AnalogSubsystem(Device, SubsystemType, int)

        /// <seealso cref="SubsystemBase.SetDefaultConfig"/>
        protected internal override void SetDefaultConfig()
        {
            base.SetDefaultConfig();

            // setup current range
            if (numberOfRanges >= 1)
            {
                ValueConverter.SplitDouble(supportedRangesMin[0], ref deviceConfig.liRangeMin1);
                ValueConverter.SplitDouble(supportedRangesMax[0], ref deviceConfig.liRangeMax1);
                currentRangeMin = supportedRangesMin[0];
                currentRangeMax = supportedRangesMax[0];
            }

            // setup user ranges
            if (numberOfRanges == 2)
            {
                ValueConverter.SplitDouble(supportedRangesMin[1], ref deviceConfig.liRangeMin2);
                ValueConverter.SplitDouble(supportedRangesMax[1], ref deviceConfig.liRangeMax2);
            }

            for (int i = 0; i < numberOfRanges; i++)
            {
                // For 8-bit analog output on the drivers matched below, every supported range is
                // replaced by a fixed range. The current range is reset to entry 0 each time, so
                // the forced value wins over the one set above.
                if (SubsystemType == SubsystemType.AnalogOutput)
                {
                    if ((Resolution == 8) &&
                        (Device.DriverName ==
                        StringTable.ReadString(670)))
                    {
                        supportedRangesMin[i] = -10.0;
                        supportedRangesMax[i] = (double)10.0;
                        voltageRanges[i] = new Range(-10.0, 10.0);
                        currentRangeMin = supportedRangesMin[0];
                        currentRangeMax = supportedRangesMax[0];
                        continue;
                    }
                    else if ((Resolution == 8) &&
                        ((Device.DriverName ==
                        StringTable.ReadString(683)) ||
                        (Device.DriverName ==
                        StringTable.ReadString(696))))
                    {
                        supportedRangesMin[i] = 0.0;
                        supportedRangesMax[i] = (double)10.0;
                        voltageRanges[i] = new Range(0.0, 10.0);
                        currentRangeMin = supportedRangesMin[0];
                        currentRangeMax = supportedRangesMax[0];
                        continue;
                    }
                }
            }

            // save range objects to be used by subsystem methods
            voltageRange = new Range(this, currentRangeMin, currentRangeMax);

            // compute minimum increment and maximum code
            double height = MaxVoltage - MinVoltage;
            // One increment is the range height split into 2^Resolution steps. For example,
            // -10..10 V at 16 bits gives 20 / 65536, about 0.000305 V. VoltsToRawValue uses this
            // to keep a full-scale input one step below MaxVoltage.
            valuePerIncrement = height / Math.Pow(2, (double)this.Resolution);
            // maxCode is always 2^Resolution - 1, the largest code the converter can hold. The
            // common widths are listed directly, and any other width is computed.
            switch (Resolution)
            {
                case 12:
                    maxCode = 0xFFF;
                    break;
                case 16:
                    maxCode = 65535;
                    break;
                case 24:
                    maxCode = 0x00FFFFFF;
                    break;
                case 32:
                    maxCode = 0xFFFFFFFF;
                    break;
                default:
                    maxCode = (uint)(Math.Pow(2, (double)this.Resolution) - 1);
                    break;
            }
        }  // SetDefaultConfig()

        /// <summary>
        /// Find closest gain supported by this device.
        /// </summary>
        /// <param name="userGain">user gain</param>
        /// <returns>the closest gain supported by this device</returns>
        protected internal double FindClosestGain(double userGain)
        {
            int i;
            // supportedGains must hold at least one entry, because index 0 is read
            // unconditionally. An empty list makes this line throw.
            double diff = Math.Abs(userGain - supportedGains[0]);
            double u;
            int index = 0;

            for (i = 1; i < supportedGains.Length; ++i)
            {
                u = Math.Abs(userGain - supportedGains[i]);
                // A strict comparison keeps the first of two equally close gains. With gains 1, 2,
                // 4, 8, a request of 3 returns 2.
                if (u < diff)
                {
                    diff = u;
                    index = i;
                }
            }
            return supportedGains[index];
        } // FindClosestGain(double)

		/// <summary>
		/// Returns the raw value corresponding to the specified voltage
		/// for this channel. The raw value is the value that would be
		/// written to the DAC if sent to the device.
		/// </summary>
		/// <param name="volts">Voltage to convert to raw value.</param>
		/// <param name="gain">Gain in V/V.</param>
		/// <returns>Raw value corresponding to volts at this gain.</returns>
		public int VoltsToRawValue(double volts, double gain)
		{
			if (gain <= 0)
			{
				throw new OlException(new OlError(ErrorCode.InvalidGain));
			}

			uint code;
			double height = MaxVoltage - MinVoltage;

			// handle overranges
			if (volts >= MaxVoltage)
			{
				// bound to under highest value
				volts = MaxVoltage - this.valuePerIncrement;
			}
			if (volts < MinVoltage)
			{
				// bound to above low value
				volts = MinVoltage;
			}
			if (Encoding == Encoding.Binary)
			{
				// take volts, adjust for low end, put into range 0 -> 1,
				// multiply by total number of codes
				double d = ((volts * gain) - MinVoltage) / height;
				code = (uint)(d * Math.Pow(
					2, (double)Resolution));
				// A normalised value of exactly 1 would give 2^Resolution, one past the largest
				// code, so it is capped here.
				if (code > maxCode)
				{
					code = maxCode;
				}
			}
			else
			{
				// two's complement
				double halfrange = (MaxVoltage - MinVoltage) / 2.0;
				double offset = (MaxVoltage + MinVoltage) / 2.0;
				// Two's complement: the voltage is normalised to -1..1 about the range centre and
				// scaled by 2^(Resolution-1). For example, at ±10 V and 16 bits, 5 V gives 0.5 *
				// 32768 = 16384.
				double d = ((volts * gain) - offset) / halfrange;
				code = (uint)(d * Math.Pow(2, (double)(Resolution - 1)));
			}

			return (int)code;
		} // VoltsToRawValue(double, double)

		/// <summary>
		/// Returns the voltage represented by the specified
		/// raw value for this channel.
		/// </summary>
		/// <param name="code">Raw value to convert to eng units.</param>
		/// <param name="gain">Gain in V/V.</param>
		/// <returns>Voltage represented by the specified raw value.</returns>
        [CLSCompliant(false)]
		public double RawValueToVolts(ushort code, double gain)
		{
			return RawValueToVolts((int)code, gain);
		} // RawValueToVolts(ushort, double)

		/// <summary>
		/// Returns the voltage represented by the specified
		/// raw value for this channel.
		/// </summary>
		/// <param name="code">Raw value to convert to eng units.</param>
		/// <param name="gain">Gain in V/V.</param>
		/// <returns>Voltage represented by the specified raw value.</returns>
		public double RawValueToVolts(int code, double gain)
		{
			if (gain <= 0)
			{
                throw new OlException(new OlError(ErrorCode.InvalidGain));
			}

			double volts;

			if (Encoding == Encoding.Binary)
			{
				// find range amplitude
				double height = MaxVoltage - MinVoltage;

				// find normalized code in range 0->1
				double normCode = (double)code / (double)(1L << Resolution);

				// scale this out over total height
				// then add in low end, finally divide by gain to get units
				volts = ((normCode * height) + MinVoltage) / gain;
			}
			else    // two's comp
			{
				// Need to figure out what the 16's bit is weighted at
				//		'bits_count' = 16 bits
				//		'max / 2' = .5, positive offset = .5     
				//		'min / 2' = -.5, negative offset +.5

				//bits_count-1 is the number for conversions since 15 bits                   
				long numCodes = (1L << (Resolution - 1));

				// If 16's bit is set, shift amplitude by negative offset
				// and clear 16 bit
				double offset;
				// numCodes is the sign bit, for example 0x8000 at 16 bits. When it is set, the
				// result starts from MinVoltage instead of 0.
				if ((code & numCodes) != 0)
				{
					offset = MinVoltage; // shift amplitude by negative offset
				}
				else
				{
					offset = 0.0;    // no negative offset, +.5 assumed
				}

				// clear all bits above 15 leaving 15 bits for conv
				code &= (int)(numCodes - 1);

				// This is the voltage of one code step, (Max - Min) / 2^Resolution. For example,
				// at ±10 V and 16 bits, code 0x8000 gives -10 V and code 16384 gives 16384 *
				// 0.000305 = 5 V.
				double halfrange = (MaxVoltage - MinVoltage) / numCodes / 2.0;

				// use percentage of wordsize to determine voltage	
				volts = ((code * halfrange) + offset) / gain;
			}

			return volts;
		} // RawValueToVolts(int, double)

        /// <summary>
        /// Returns the sensor value represented by the specified
        /// raw value for this channel.
        /// </summary>
        /// <param name="code">Raw value to convert to eng units.</param>
        /// <param name="gain">Gain in V/V.</param>
        /// <param name="sensorGain">Sensor full scale value.</param>
        /// <param name="sensorOffset">Sensor offset value.</param>
        /// <returns>Sensor value in engineering units.</returns>
        [CLSCompliant(false)]
        public double RawValueToSensor(ushort code, double gain,
            double sensorGain, double sensorOffset)
        {
            return RawValueToSensor((int)code, gain, sensorGain,
                sensorOffset);
        } // RawValueToSensor(ushort, double, double, double)

		/// <summary>
		/// Returns the sensor value represented by the specified
		/// raw value for this channel.
		/// </summary>
		/// <param name="code">Raw value to convert to eng units.</param>
		/// <param name="gain">Gain in V/V.</param>
		/// <param name="sensorGain">Sensor full scale value.</param>
		/// <param name="sensorOffset">Sensor offset value.</param>
		/// <returns>Sensor value in engineering units.</returns>
		public double RawValueToSensor(int code, double gain,
			double sensorGain, double sensorOffset)
		{
			// The sensor gain must also be positive, and it is reported with the same InvalidGain
			// code as the amplifier gain.
			if (gain <= 0 || sensorGain <= 0)
			{
                throw new OlException(new OlError(ErrorCode.InvalidGain));
			}

			double val;

			if (Encoding == Encoding.Binary)
			{
				// find range amplitude
				double height = MaxVoltage - MinVoltage;

				// find normalized code in range 0->1
				double normCode = (double)code / (double)(1L << Resolution);

				// scale this out over total height
				// then add in low end, finally divide by gain to get units
				// finally multiply by sensor gain and offset
				val = (((normCode * height) + MinVoltage) * sensorGain) / gain
					+ sensorOffset;
			}
			else    // two's comp
			{
				// Need to figure out what the 16's bit is weighted at
				//		'bits_count' = 16 bits
				//		'max / 2' = .5, positive offset = .5     
				//		'min / 2' = -.5, negative offset +.5

				//bits_count-1 is the number for conversions since 15 bits                   
				long numCodes = (1L << (Resolution - 1));

				// If 16's bit is set, shift amplitude by negative offset
				// and clear 16 bit
				double offset;
				if ((code & numCodes) != 0)
				{
					offset = MinVoltage; // shift amplitude by negative offset
				}
				else
				{
					offset = 0.0;    // no negative offset, +.5 assumed
				}

				// clear all bits above 15 leaving 15 bits for conv
				code &= (int)(numCodes - 1);

				double halfrange = (MaxVoltage - MinVoltage) / numCodes / 2.0;

				// use percentage of wordsize to determine voltage	
				val = sensorGain * ((code * halfrange) + offset) / gain
					+ sensorOffset;
			}

			return val;
		} // RawValueToSensor(int, double, double, double)

        #region Properties
        /// <summary>
        /// Get absolute number of voltage ranges supported by this subsystem.
        /// </summary>
        public int NumberOfRanges
        {
            get
            {
                return numberOfRanges;
            }
        } // NumberOfRanges

        /// <summary>
        /// Get absolute list of voltage ranges supported by this subsystem.
        /// </summary>
        public Range[] SupportedVoltageRanges
        {
            get
            {
                // return a deep copy of the list of supported ranges
                Range[] tmp = new Range[voltageRanges.Length];
                // The caller gets a new array, so replacing its entries does not change this
                // subsystem's list.
                voltageRanges.CopyTo(tmp, 0);
                return tmp;
            }
        } // SupportedVoltageRanges

        /// <summary>
        /// Get number of PGA gain settings.
        /// </summary>
        public int NumberOfSupportedGains
        {
            get
            {
                return numberOfSupportedGains;
            }
        } // NumberOfSupportedGains

        /// <summary>
        /// Get list of PGA gain settings.
        /// </summary>
        /// <exception cref="OlException">Error code is
        /// <see cref="ErrorCode.NotSupported"/>.</exception>
        public double[] SupportedGains
        {
            get
            {
                // When no gains are reported, the list is treated as unsupported rather than
                // returned empty.
                if (numberOfSupportedGains == 0)
                {
                    // The single lastError instance is reused for every throw, so its Code is
                    // overwritten each time.
                    lastError.Code = ErrorCode.NotSupported;
                    throw new OlException(lastError, this);
                }
                // return a deep copy
                double[] tmp = new double[supportedGains.Length];
                // The caller gets a new array, so the stored gains cannot be changed through it.
                supportedGains.CopyTo(tmp, 0);
                return tmp;
            }
        } // SupportedGains

        /// <summary>
        /// Get or set range minimum value.
        /// </summary>
        /// <exception cref="OlException">
        /// <para>Error code is:</para>
        /// <para><see cref="ErrorCode.NotSupported"/> if numRanges is zero.</para>
        /// <para>-or-</para>
        /// <para><see cref="ErrorCode.AlreadyRunning"/> if subsystem
        /// is not currently stopped.</para>
        /// <para>-or-</para>
        /// <para><see cref="ErrorCode.InvalidRange"/> if the specified
        /// range is not supported.</para>
        /// </exception>
        internal double MinVoltage
        {
            get
            {
                // if no ranges
                if (numberOfRanges == 0)
                {
                    lastError.Code = ErrorCode.NotSupported;
                    throw new OlException(lastError, this);
                }

                return currentRangeMin;

            } // get
            set
            {
                // if running
                if (!IsConfigurable())
                {
                    lastError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(lastError, this);
                }
                // validate chosen range
                bool validRange = false;
                for (int i = 0; i < NumberOfRanges; ++i)
                {
                    // The match uses exact double equality against the list read from the driver.
                    // A value must equal a stored minimum exactly, and it is checked independently
                    // of the current maximum.
                    if (supportedRangesMin[i] == value)
                    {
                        validRange = true;
                    }
                }
                if (validRange)
                {
                    currentRangeMin = value;
                    ValueConverter.SplitDouble(currentRangeMin,
                        ref deviceConfig.liRangeMin1);
                    // After a range change the subsystem goes back to Initialized, so a later
                    // start works with the new limits.
                    state = SubsystemBase.States.Initialized;
                }// if (validRange)
                else
                {
                    lastError.Code = ErrorCode.InvalidRange;
                    // The rejected value is appended to the detail text of the error.
                    lastError.PrependDetail =
                        StringTable.ReadString(709) + value;
                    throw new OlException(lastError, this);
                }
            } // set
        } // MinVoltage

        /// <summary>
        /// Get or set range maximum value.
        /// </summary>
        /// <exception cref="OlException">
        /// <para>Error code is:</para>
        /// <para><see cref="ErrorCode.NotSupported"/> if numRanges is zero.</para>
        /// <para>-or-</para>
        /// <para><see cref="ErrorCode.AlreadyRunning"/> if subsystem
        /// is not currently stopped.</para>
        /// <para>-or-</para>
        /// <para><see cref="ErrorCode.InvalidRange"/> if the specified
        /// range is not supported.</para>
        /// </exception>
        internal double MaxVoltage
        {
            get
            {
                if (numberOfRanges == 0)
                {
                    lastError.Code = ErrorCode.NotSupported;
                    throw new OlException(lastError, this);
                }
                return currentRangeMax;
            } // get
            set
            {
                // if running
                if (!IsConfigurable())
                {
                    lastError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(lastError, this);
                }
                // validate chosen range
                bool validRange = false;
                for (int i = 0; i < NumberOfRanges; ++i)
                {
                    // This is exact equality against the stored maxima, checked independently of
                    // the current minimum.
                    if (supportedRangesMax[i] == value)
                    {
                        validRange = true;
                    }
                }
                if (validRange)
                {
                    currentRangeMax = value;
                    ValueConverter.SplitDouble(currentRangeMax,
                        ref deviceConfig.liRangeMax1);
                    // The state returns to Initialized, the same as in the MinVoltage setter.
                    state = SubsystemBase.States.Initialized;
                }// if (validRange)
                else
                {
                    lastError.Code = ErrorCode.InvalidRange;
                    lastError.PrependDetail =
                        StringTable.ReadString(746) + value;
                    throw new OlException(lastError, this);
                }
            } // set
        } // MaxVoltage

        /// <summary>
        /// Get current bit resolution of this subsystem.
        /// </summary>
        public new short Resolution
        {
            get
            {
                return base.Resolution;
            }
        } // Resolution

        /// <summary>
        /// Get or set the voltage range currently used by the subsystem.
        /// </summary>
        public Range VoltageRange
        {
            get
            {
                return voltageRange;
            }
            set
            {
                // This changes the existing Range object in place rather than replacing it, so
                // holders of the reference see the new bounds. High is set before Low.
                voltageRange.High = value.High;
                voltageRange.Low = value.Low;
            }
        } // VoltageRange

        /// <summary>
        /// Gets the number of doAsync buffers completed since last
        /// call to transfer.
        /// </summary>
        public int QueuedBufferDones
        {
            get
            {
                // This counts the completion cookies queued so far for doAsync buffers.
                return streamController.asyncCookies.Count;
            }
        } // QueuedBufferDones

        /// <summary>
        /// Gets/Sets the doAsync operation's doneEvent behavior.
        /// When false, each doAsync buffer completion produces an event.
        /// When true, single event is produced after all buffers are done.
        /// </summary>
        public bool SynchronousBufferDone
        {
            get
            {
                return this.doAsyncSynchronousBufferDone;
            }
            set
            {
                // This only stores the flag. The done-event behaviour described in the summary
                // depends on the code that reads it.
                this.doAsyncSynchronousBufferDone = value;
            }
        } // SynchronousBufferDone
        #endregion Proprties

        #region Private methods
        /// <summary>
        /// Initializes local data.
        /// </summary>
        private void InitializeLocalData()
        {
            // query the number of supported gains for this subsystem
            driverHandle.ReadIndexValue(RegisterAddress.Register4,
                ref numberOfSupportedGains);

            // query the list of supported gains for this subsystem
            supportedGains = new double[numberOfSupportedGains];
            // The count must be read before this call, because it sizes the array the values are
            // read into.
            driverHandle.CopyPrimaryValues(ref supportedGains,
                numberOfSupportedGains);

            // query the number of ranges this subsystem supports
            driverHandle.ReadIndexValue(RegisterAddress.Register5,
                ref numberOfRanges);

            // query the range arrays
            supportedRangesMin = new double[numberOfRanges];
            supportedRangesMax = new double[numberOfRanges];
            // Both arrays are sized from numberOfRanges, which is read just above. Index i of the
            // two arrays describes the same range.
            driverHandle.CopySeriesPair(
            ref supportedRangesMin, ref supportedRangesMax, numberOfRanges);

            // create the voltage ranges array
            voltageRanges = new Range[numberOfRanges];
            for (int i = 0; i < numberOfRanges; ++i)
            {
                // These Range objects pair min[i] with max[i]. SetDefaultConfig may later replace
                // some of them.
                voltageRanges[i] = new Range(supportedRangesMin[i],
                supportedRangesMax[i]);
            }
        } // InitializeLocalData()
        #endregion Private methods
    } // class AnalogSubsystem
} // namespace OpenLayers.Base
