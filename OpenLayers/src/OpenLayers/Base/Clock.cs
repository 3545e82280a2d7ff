/*
 * Holds a subsystem's clock settings (frequency, source and external divider) and copies each
 * accepted change into the DtIoctl.DEVICE_CFG object passed to the constructor. LoadSettings fills
 * the limits and support flags from a DriverSession and restores a stored frequency.
 * InitializeLimits can override those limits for one driver and module, then writes the current
 * frequency into the configuration. The setters depend on those flags and limits: until they are
 * loaded, both support flags are false, so setting Frequency, ExtClockDivider or a source throws
 * NotSupported. Each setter first requires the subsystem to be configurable, then checks support
 * and validates the value, and finally sets the subsystem state to Initialized.
 */
using System;

using Acquisition;
using OpenLayers.ZenreLia;
using OpenLayers.ZenreLia.Util;

namespace OpenLayers.Base
{
    /// <summary>
    /// This class is used for setting the clock frequencies and clock sources of subsystems.
    /// </summary>
    public class Clock
    {
        private SubsystemBase mSubsystem = null;
        /// <summary>
        /// The configuration object shared with the subsystem; the setters write into it directly
        /// rather than keeping a separate copy.
        /// </summary>
        private DtIoctl.DEVICE_CFG mConfig = null;
        private double mFreq = 1000.0;
        private ClockSource mSource = ClockSource.Internal;
        /// <summary>
        /// Stays 0 until LoadSettings or InitializeLimits sets it to the minimum divider.
        /// </summary>
        private uint mClockDivider;

        /// <summary>
        /// These support flags and limits stay false or zero until LoadSettings reads them from the
        /// driver session.
        /// </summary>
        private bool mSupportsInt = false;
        private bool mSupportsExt = false;
        private double mMinFreq = 0;
        private double mMaxFreq = 0;
        private double mMinExtClockDivider = 0;
        private double mMaxExtClockDivider = 0;
        private double mBaseFreq = 0;
        private bool mSupportsSimultaneousClocking = false;

        /// <summary>
        /// A single error object reused by every throw; each failure overwrites its Code before
        /// throwing.
        /// </summary>
        private OlError mError = new OlError(ErrorCode.NoError);

        internal Clock(SubsystemBase subsystem, DtIoctl.DEVICE_CFG config)
        {
            this.mSubsystem = subsystem;
            this.mConfig = config;
            this.mFreq = 1000.0;
            this.mSource = ClockSource.Internal;
        }

        internal static ushort InternalSource = 0;
        internal static ushort ExternalSource = 1;
        
        /// <summary>
        /// Merges the split value into mFreq through CombineDouble without clamping or updating the
        /// configuration.
        /// </summary>
        internal void ApplyFrequency(ValueConverter.FrequencyValue value)
        {
            ValueConverter.CombineDouble(value, ref this.mFreq);
        }

        internal void ApplyFrequency(ValueConverter.FrequencyField field)
        {
            // Takes the single-precision value, so any precision beyond float is lost.
            this.mFreq = field.FloatValue;
        }

        /// <summary>
        /// Sets and gets the frequency of the subsystem's clock.  In Hertz.
        /// </summary>
        public double Frequency
        {
            get
            {
                // The stored frequency is hidden when the internal clock is unsupported, even
                // though mFreq still holds a value.
                if (!SupportsInternalClock)
                {
                    this.mError.Code = ErrorCode.NotSupported;
                    this.mError.PrependDetail = ErrorInfo.Instance().Format(LOCI.NonInternalClockFrequency);
					throw new OlException(this.mError, this.mSubsystem);
                }
                else
                {
                    return this.mFreq;
                }

            }

            set
            {
                // Configuration changes are only allowed while the subsystem is configurable;
                // otherwise AlreadyRunning is raised.
                if (!this.mSubsystem.IsConfigurable())
                {
                    this.mError.Code = ErrorCode.AlreadyRunning;
					throw new OlException(this.mError, this.mSubsystem);
				}

                if (!SupportsInternalClock)
                {
                    this.mError.Code = ErrorCode.NotSupported;
                    this.mError.PrependDetail = ErrorInfo.Instance().Format(LOCI.NonInternalClockFrequency);
					throw new OlException(this.mError, this.mSubsystem);
				}

                // Out-of-range values are clamped, not rejected: with limits 1 and 100000, setting
                // 250000 stores 100000 and raises no error.
                if (value < this.mMinFreq)
                {
                    this.mFreq = this.mMinFreq;
                }
                else if (value > this.mMaxFreq)
                {
                    this.mFreq = this.mMaxFreq;
                }
                else
                {
                    this.mFreq = value;
                }

                // The frequency is stored twice, as a float field and as a split double, so both
                // forms stay in step.
                this.mConfig.ulClockFrequency.FloatValue = (float)this.mFreq;
                ValueConverter.SplitDouble(this.mFreq, ref this.mConfig.liClockFrequency);
                this.mSubsystem.state = SubsystemBase.States.Initialized;
            }
        }

        /// <summary>
        /// Sets and gets the clock source for this subsystem.  Different subsystems support
        /// different input and output sources.  See the SupportsInternalClock and
        /// SupportsExternalClock properties for checking if a clock source is supported.
        /// </summary>
        public ClockSource Source
        {
            get
            {
                // Throws only when neither source is supported; if either one is supported, the
                // getter returns mSource.
                if (!SupportsExternalClock)
                {
                    if (!SupportsInternalClock)
                    {
                        this.mError.Code = ErrorCode.NotSupported;
                        this.mError.PrependDetail = ErrorInfo.Instance().Format(LOCI.ClockSourceNotSupported);
						throw new OlException(this.mError, this.mSubsystem);
					}
                }
                
                return this.mSource;
            }

            set
            {
                if (!this.mSubsystem.IsConfigurable())
                {
                    this.mError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(this.mError, this.mSubsystem);
                }
				// Refuses a source whose support flag is false; the message includes the requested
				// value.
				if ((value == ClockSource.External && !SupportsExternalClock) ||
					(value == ClockSource.Internal && !SupportsInternalClock))
				{
					this.mError.Code = ErrorCode.NotSupported;
					this.mError.PrependDetail = ErrorInfo.Instance().Format(LOCI.ClockSourceNotSupported) +
						value.ToString();
					throw new OlException(this.mError, this.mSubsystem);
				}
                this.mSource = value;
                // The enum value is cast straight to the ushort field in the configuration.
                this.mConfig.usClockSource = (ushort)this.mSource;
                this.mSubsystem.state = SubsystemBase.States.Initialized;
            }
        }

        /// <summary>
        /// Sets and gets the external clock divider that is used when the ClockSource is External.
        /// </summary>
        [CLSCompliant(false)]
        public uint ExtClockDivider 
        {
            get
            {
                return this.mClockDivider;
            }
            set
            {
                if (!this.mSubsystem.IsConfigurable())
                {
                    this.mError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(this.mError, this.mSubsystem);
                }
                if (!SupportsExternalClock)
                {
                    this.mError.Code = ErrorCode.NotSupported;
                    this.mError.PrependDetail = ErrorInfo.Instance().Format(LOCI.ClockSourceNotSupported) +
                        value.ToString();
					throw new OlException(this.mError, this.mSubsystem);
				}
                // The divider must be nonzero and inside the inclusive Min-Max range (uint is
                // compared as double). For example, with limits 1 and 65535, 0 throws
                // InvalidDivider and 10 is accepted. Unlike Frequency, an out-of-range value
                // throws instead of being clamped.
                if (value == 0 || value < MinExtClockDivider || value > MaxExtClockDivider)
                {
                    this.mError.Code = ErrorCode.InvalidDivider;
                    this.mError.PrependDetail = ErrorInfo.Instance().Format(LOCI.ClockSourceNotSupported) +
                        value.ToString();
					throw new OlException(this.mError, this.mSubsystem);
				}
                this.mClockDivider = value;

                this.mConfig.ulExternClockDivider = this.mClockDivider;
                this.mSubsystem.state = SubsystemBase.States.Initialized;
            }
        }
        
        internal void LoadSettings(DriverSession session)
        {
            // The Month1 key gives the minimum frequency, Month0 the maximum, Month5 and Month4
            // the divider minimum and maximum, and Month6 the base frequency.
            session.GetSampleValue(MonthOfYear.Month1, ref this.mMinFreq);
            session.GetSampleValue(MonthOfYear.Month0, ref this.mMaxFreq);
            session.GetSampleValue(MonthOfYear.Month5, ref this.mMinExtClockDivider);
            session.GetSampleValue(MonthOfYear.Month4, ref this.mMaxExtClockDivider);
            session.GetSampleValue(MonthOfYear.Month6, ref this.mBaseFreq);
            // The divider starts at its minimum; the cast truncates any fractional part.
            this.mClockDivider = (uint)MinExtClockDivider;

            // Register flags decide which clock sources and whether simultaneous clocking are
            // reported as supported.
            session.ReadIndexFlag(RegisterAddress.Register24, ref this.mSupportsInt);
            session.ReadIndexFlag(RegisterAddress.Register25, ref this.mSupportsExt);
            session.ReadIndexFlag(RegisterAddress.Register87, ref this.mSupportsSimultaneousClocking);

            // Use the stored frequency if present, then keep it within MinFreq-MaxFreq
            double dFreq = 0.0;
            // The stored value is keyed by board serial, subsystem type, element and Channel45; if
            // it is absent, mFreq keeps its earlier value, 1000 by default.
            if (session.TryReadDouble((uint)this.mSubsystem.Device.BoardSerial, this.mSubsystem.SubsystemType,
                this.mSubsystem.Element, ChannelIndex.Channel45, out dFreq)) 
            {
                this.mFreq = dFreq;
            }
            // Clamping runs before the zero check, so a stored 0 with limits 0 and 0 stays 0 and
            // then becomes 1000, outside those limits.
            if (this.mFreq < this.mMinFreq)
            {
                this.mFreq = this.mMinFreq;
            }
            if (this.mFreq > this.mMaxFreq)
            {
                this.mFreq = this.mMaxFreq;
            }
            if (this.mFreq == 0.0)
            {
                this.mFreq = 1000.0;
            }
        }
        /// <summary>
        /// Gets an indicator of if the subsystem supports the internal clock source
        /// </summary>
        public bool SupportsInternalClock
        {
            get
            {
                return this.mSupportsInt;
            }
        }

        /// <summary>
        /// Gets an indicator that determines if the subsystem supports the external clock source
        /// </summary>
        public bool SupportsExternalClock
        {
            get
            {
                return this.mSupportsExt;
            }
        }

        /// <summary>
        /// Minimum sampling frequency.
        /// </summary>
        public double MinFrequency
        {
            get
            {
                return this.mMinFreq;
            }
        }

        /// <summary>
        /// Maximum sampling frequency.
        /// </summary>
        public double MaxFrequency
        {
            get
            {
                return this.mMaxFreq;
            }
        }

        /// <summary>
        /// Minimum external clock divider.  Sampling frequency is divided by this number if ExternalClockSource is selected
        /// </summary>
        public double MinExtClockDivider
        {
            get
            {
                return this.mMinExtClockDivider;
            }
        }

        /// <summary>
        /// Maximum external clock divider.  Sampling frequency is divided by this number if ExternalClockSource is selected
        /// </summary>
        public double MaxExtClockDivider
        {
            get
            {
                return this.mMaxExtClockDivider;
            }
        }

        /// <summary>
        /// Base clock frequency in Hz
        /// </summary>
        public double BaseClockFrequency
        {
            get
            {
                return this.mBaseFreq;
            }
        }

        /// <summary>
        /// Gets an indicator if the subsystem supports simultaneous clocking
        /// </summary>
        public bool SupportsSimultaneousClocking
        {
            get
            {
                return this.mSupportsSimultaneousClocking;
            }
        }

        internal void InitializeLimits()
        {
            if (mSubsystem.Device.DriverName == "dtolnet")
            {
                if (this.mSubsystem.SubsystemType == SubsystemType.AnalogInput)
                {
                    // The module register is read with arguments 3 and 1; the override applies
                    // only when it returns 80.
                    uint modReg = this.mSubsystem.Device.DiagReadReg(3, 1);

                    if (modReg == 80)
                    {
                        // The table indices 1, 0, 5, 4 and 6 feed the same fields as the Month1,
                        // Month0, Month5, Month4 and Month6 keys in LoadSettings.
                        mMinFreq = CalibrationTable.CalibrationValues[1];
                        mMaxFreq = CalibrationTable.CalibrationValues[0];
                        mMinExtClockDivider = CalibrationTable.CalibrationValues[5];
                        mMaxExtClockDivider = CalibrationTable.CalibrationValues[4];
                        mBaseFreq = CalibrationTable.CalibrationValues[6];
                        mClockDivider = (uint)MinExtClockDivider;
                    }
                }
            }

            // A fresh FrequencyField replaces the configuration's field, then receives the current
            // mFreq, which the Frequency setter writes to later.
            this.mConfig.ulClockFrequency = new ValueConverter.FrequencyField();
            this.mConfig.ulClockFrequency.FloatValue = (float)this.mFreq;
            
            ValueConverter.SplitDouble(mFreq, ref this.mConfig.liClockFrequency);
        }
    }
}
