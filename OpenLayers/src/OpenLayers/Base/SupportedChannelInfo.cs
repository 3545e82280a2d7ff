/*
 * Holds the settings of one channel of a subsystem: its generated name and numbering, coupling,
 * excitation current, thermocouple and RTD choices, thermistor coefficients, and strain-gage or
 * bridge parameters. The constructor registers the channel's name in the parent subsystem's
 * channel table, reads per-channel capabilities from the driver and may fetch a clock frequency
 * through a separate driver session. InitializeFromDevice then loads coupling and excitation
 * settings from the device, applies sensor defaults and picks the channel's IOType, which later
 * gates many setters. Most setters first check that the parent is an analog input subsystem, or
 * that IOType and MultiSensorType allow the setting, and throw OlException with NotSupported or
 * InvalidValue otherwise. Changing the RTD or thermocouple type raises a change flag on the parent
 * subsystem.
 */
using Acquisition;
using System;

namespace OpenLayers.Base
{
	public class SupportedChannelInfo
	{
		private RTDType rtdType;

		private ThermocoupleType thermocoupleType;

		private double sensorGain;

		private double sensorOffset;

		private string name;

		private SubsystemBase subsystem;

		private SubsystemType subsystemType;

		private int logicalChannelNumber;

		/// <summary>
		/// A value of -1 means the generated name gets no word suffix; any other value is appended
		/// to the name.
		/// </summary>
		private int logicalChannelWord;

		private int physicalChannelNumber;

		private CouplingType coupling;

		private ExcitationCurrentSource excitationCurrentSource;

		private double excitationCurrentValue;

		/// <summary>
		/// Starts as the subsystem clock's base frequency and may be replaced by a driver-session
		/// read in the constructor.
		/// </summary>
		private double clockFrequency;

		private double offsetNullingValueInVolts;

		private double shuntCalibrationValue;

		private StrainGageBridgeConfiguration strainGageBridgeConfiguration;

		private BridgeConfiguration bridgeConfiguration;

		private double leadWireResistance;

		private bool shuntCalibrationResistorEnabled;

		private bool supportsInputTermination;

		private bool inputTerminationEnabled;

		private IOType ioType;

		/// <summary>
		/// Read only when ioType is MultiSensor; IsStrainGage and IsBridge use it to decide which
		/// strain-gage and bridge setters are allowed.
		/// </summary>
		private IOType multiSensorType;

		private StrainGageTeds strainGageTeds;

		private BridgeSensorTeds bridgeSensorTeds;

		/// <summary>
		/// Raw integers from the driver read in the constructor, cast to IOType where used;
		/// SupportedMultiSensorTypes reports a null or empty array as NotSupported.
		/// </summary>
		private int[] supportedMultiSensorTypes;

		/// <summary>
		/// Initial strain-gage and transducer values that stay in effect until a setter replaces
		/// them; each setter applies its own range rule.
		/// </summary>
		private double gageFactor = 2.0;

		private double nominalResistance = 120.0;

		private double poissonRatio = 0.32;

		private double transducerRatedOutputInMv = 2.0;

		private double transducerCapacity = 100.0;

		private double thermistorACoefficient;

		private double thermistorBCoefficient;

		private double thermistorCCoefficient;

		private double rtdR0;

		private double rtdACoefficient;

		private double rtdBCoefficient;

		private double rtdCCoefficient;

		private SensorWiringConfiguration sensorWiringConfiguration;

		public RTDType RTDType
		{
			get
			{
				return this.rtdType;
			}
			set
			{
				AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
				if (analogInputSubsystem == null)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// A non-Custom type overwrites all four RTD values from RtdTable, discarding
				// anything set earlier through the coefficient setters. Custom keeps the current
				// values, and the A, B and C setters only accept values while the type is Custom,
				// so choose Custom first and set coefficients after.
				this.rtdType = value;
				if (this.rtdType != OpenLayers.Base.RTDType.Custom)
				{
					RtdCoefficients coefficients = RtdTable.FindCoefficients(this.rtdType);
					this.rtdR0 = coefficients.NominalResistance;
					this.rtdACoefficient = coefficients.LinearCoefficient;
					this.rtdBCoefficient = coefficients.QuadraticCoefficient;
					this.rtdCCoefficient = coefficients.CubicCoefficient;
				}
				// Raised on every successful set, even when the new type equals the old one.
				analogInputSubsystem.rtdConfigChanged = true;
			}
		}

		public ThermocoupleType ThermocoupleType
		{
			get
			{
				return this.thermocoupleType;
			}
			set
			{
				AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
				if (analogInputSubsystem == null)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Setting the type requires both an analog input parent and thermocouple support;
				// the getter has no such checks.
				if (!analogInputSubsystem.SupportsThermocouple)
				{
					OlError olError2 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError2, this.subsystem);
				}
				this.thermocoupleType = value;
				// Raised on every successful set, like the RTD flag.
				analogInputSubsystem.thermocoupleConfigChanged = true;
			}
		}

		public int CjcChannel
		{
			get
			{
				AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
				if (analogInputSubsystem == null)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				if (!analogInputSubsystem.SupportsCjcSourceChannel)
				{
					OlError olError2 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError2, this.subsystem);
				}
				// Compares the type recorded for this channel at construction with the parent's
				// type; a mismatch is reported as NotSupported.
				if (this.SubsystemType != this.subsystem.SubsystemType)
				{
					OlError olError3 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError3, this.subsystem);
				}
				// The CJC table is indexed by physical channel number, not logical number.
				return analogInputSubsystem.CjcChannels[this.physicalChannelNumber];
			}
		}

		public double SensorGain
		{
			get
			{
				return this.sensorGain;
			}
			set
			{
				this.sensorGain = value;
			}
		}

		public double SensorOffset
		{
			get
			{
				return this.sensorOffset;
			}
			set
			{
				this.sensorOffset = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				// Any name already in the table is rejected, including this channel's own current
				// name, so renaming to the same name throws DuplicateChannelName.
				if (this.subsystem.SupportedChannels.ChannelTable.ContainsKey(value))
				{
					OlError olError = new OlError(ErrorCode.DuplicateChannelName);
					throw new OlException(olError, this.subsystem);
				}
				// The physical channel number stored under the old key is moved to the new key, so
				// lookups by name still resolve to the same channel after the rename.
				int value2 = (int)this.subsystem.SupportedChannels.ChannelTable[this.name];
				this.subsystem.SupportedChannels.ChannelTable.Remove(this.name);
				this.name = value;
				this.subsystem.SupportedChannels.ChannelTable.Add(this.name, value2);
			}
		}

		public SubsystemType SubsystemType
		{
			get
			{
				return this.subsystemType;
			}
		}

		public int LogicalChannelNumber
		{
			get
			{
				return this.logicalChannelNumber;
			}
		}

		public int LogicalChannelWord
		{
			get
			{
				return this.logicalChannelWord;
			}
		}

		public int PhysicalChannelNumber
		{
			get
			{
				return this.physicalChannelNumber;
			}
		}

		public SubsystemBase Subsystem
		{
			get
			{
				return this.subsystem;
			}
		}

		public CouplingType Coupling
		{
			get
			{
				return this.coupling;
			}
			set
			{
				AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
				if (analogInputSubsystem == null)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Checks run in order: the parent must be analog input, must support at least one
				// coupling, must support the requested coupling, and the channel itself must be of
				// type AnalogInput.
				if (!analogInputSubsystem.SupportsACCoupling && !analogInputSubsystem.SupportsDCCoupling)
				{
					OlError olError2 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError2, this.subsystem);
				}
				if (value == CouplingType.DC && !analogInputSubsystem.SupportsDCCoupling)
				{
					OlError olError3 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError3, this.subsystem);
				}
				if (value == CouplingType.AC && !analogInputSubsystem.SupportsACCoupling)
				{
					OlError olError4 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError4, this.subsystem);
				}
				if (this.subsystemType != SubsystemType.AnalogInput)
				{
					OlError olError5 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError5, this.subsystem);
				}
				this.coupling = value;
			}
		}

		public ExcitationCurrentSource ExcitationCurrentSource
		{
			get
			{
				return this.excitationCurrentSource;
			}
			set
			{
				AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
				if (analogInputSubsystem == null)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Same check order as Coupling: any source supported, the requested source
				// supported, then channel type AnalogInput.
				if (!analogInputSubsystem.SupportsInternalExcitationCurrentSrc && !analogInputSubsystem.SupportsExternalExcitationCurrentSrc)
				{
					OlError olError2 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError2, this.subsystem);
				}
				if (value == ExcitationCurrentSource.Internal && !analogInputSubsystem.SupportsInternalExcitationCurrentSrc)
				{
					OlError olError3 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError3, this.subsystem);
				}
				if (value == ExcitationCurrentSource.External && !analogInputSubsystem.SupportsExternalExcitationCurrentSrc)
				{
					OlError olError4 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError4, this.subsystem);
				}
				if (this.subsystemType != SubsystemType.AnalogInput)
				{
					OlError olError5 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError5, this.subsystem);
				}
				this.excitationCurrentSource = value;
			}
		}

		public double ExcitationCurrentValue
		{
			get
			{
				return this.excitationCurrentValue;
			}
			set
			{
				AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
				if (analogInputSubsystem == null)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Only the internal source makes a current value settable; a device with only
				// external excitation rejects every value.
				if (!analogInputSubsystem.SupportsInternalExcitationCurrentSrc)
				{
					OlError olError2 = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError2, this.subsystem);
				}
				// The value must equal one of the supported values exactly; with supported values
				// 0.0001 and 0.0002, setting 0.0002 passes while 0.00015 throws InvalidValue with
				// the value appended to the detail text.
				bool flag = false;
				for (int i = 0; i < analogInputSubsystem.SupportedExcitationCurrentValues.Length; i++)
				{
					if (analogInputSubsystem.SupportedExcitationCurrentValues[i] == value)
					{
						flag = true;
					}
				}
				if (!flag)
				{
					OlError olError3 = new OlError(ErrorCode.InvalidValue);
					olError3.PrependDetail = StringTable.ReadString(3601) + value.ToString();
					throw new OlException(olError3, this.subsystem);
				}
				this.excitationCurrentValue = value;
			}
		}

		internal double ClockFrequency
		{
			get
			{
				return this.clockFrequency;
			}
		}

		private bool IsStrainGage
		{
			get
			{
				// A multi-sensor channel counts as strain gage only after MultiSensorType has been
				// set to StrainGage.
				return this.IOType == IOType.StrainGage || (this.IOType == IOType.MultiSensor && this.MultiSensorType == IOType.StrainGage);
			}
		}

		private bool IsBridge
		{
			get
			{
				// A plain StrainGage channel also counts as a bridge here, so it passes both
				// IsStrainGage and IsBridge; a multi-sensor channel needs MultiSensorType set to
				// Bridge.
				return this.IOType == IOType.StrainGage || (this.IOType == IOType.MultiSensor && this.MultiSensorType == IOType.Bridge);
			}
		}

		private bool IsStrainGageOrBridge
		{
			get
			{
				return this.IsStrainGage || this.IsBridge;
			}
		}

		/// <summary>
		/// Only the setter is gated by sensor type; the getter returns the stored value for any
		/// channel.
		/// </summary>
		public double StrainGageOffsetNullingValueInVolts
		{
			get
			{
				return this.offsetNullingValueInVolts;
			}
			set
			{
				if (!this.IsStrainGageOrBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				this.offsetNullingValueInVolts = value;
			}
		}

		public double StrainGageShuntCalibrationValue
		{
			get
			{
				return this.shuntCalibrationValue;
			}
			set
			{
				if (!this.IsStrainGageOrBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				this.shuntCalibrationValue = value;
			}
		}

		public StrainGageBridgeConfiguration StrainGageBridgeConfiguration
		{
			get
			{
				return this.strainGageBridgeConfiguration;
			}
			set
			{
				if (!this.IsStrainGage)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				this.strainGageBridgeConfiguration = value;
			}
		}

		public BridgeConfiguration BridgeConfiguration
		{
			get
			{
				return this.bridgeConfiguration;
			}
			set
			{
				if (!this.IsBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				this.bridgeConfiguration = value;
			}
		}

		public double StrainGageLeadWireResistance
		{
			get
			{
				return this.leadWireResistance;
			}
			set
			{
				if (!this.IsStrainGageOrBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Zero is accepted; only negative resistance is rejected.
				if (value < 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(3632) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.leadWireResistance = value;
			}
		}

		public double StrainGageGageFactor
		{
			get
			{
				return this.gageFactor;
			}
			set
			{
				if (!this.IsStrainGage)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Zero and negative gage factors are both rejected.
				if (value <= 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(3675) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.gageFactor = value;
			}
		}

		public double StrainGageNominalResistance
		{
			get
			{
				return this.nominalResistance;
			}
			set
			{
				if (!this.IsStrainGageOrBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				if (value <= 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(3702) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.nominalResistance = value;
			}
		}

		public double StrainGagePoissonRatio
		{
			get
			{
				return this.poissonRatio;
			}
			set
			{
				if (!this.IsStrainGage)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Zero is accepted; only negative ratios are rejected.
				if (value < 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(3755) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.poissonRatio = value;
			}
		}

		public bool StrainGageShuntCalibrationResistorEnabled
		{
			get
			{
				return this.shuntCalibrationResistorEnabled;
			}
			set
			{
				if (!this.IsStrainGage)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				this.shuntCalibrationResistorEnabled = value;
			}
		}

		/// <summary>
		/// Filled by the driver read in the constructor, but also publicly settable, which changes
		/// whether InputTerminationEnabled can be set.
		/// </summary>
		public bool SupportsInputTermination
		{
			get
			{
				return this.supportsInputTermination;
			}
			set
			{
				this.supportsInputTermination = value;
			}
		}

		public bool InputTerminationEnabled
		{
			get
			{
				return this.inputTerminationEnabled;
			}
			set
			{
				if (!this.supportsInputTermination)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				this.inputTerminationEnabled = value;
			}
		}

		public double TransducerRatedOutputInMv
		{
			get
			{
				return this.transducerRatedOutputInMv;
			}
			set
			{
				if (!this.IsBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				// Rated output and capacity, below, must both be strictly positive and require
				// IsBridge.
				if (value <= 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(3806) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.transducerRatedOutputInMv = value;
			}
		}

		public double TransducerCapacity
		{
			get
			{
				return this.transducerCapacity;
			}
			set
			{
				if (!this.IsBridge)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				if (value <= 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(3855) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.transducerCapacity = value;
			}
		}

		public IOType IOType
		{
			get
			{
				return this.ioType;
			}
		}

		public IOType MultiSensorType
		{
			get
			{
				return this.multiSensorType;
			}
			set
			{
				// The value must come from supportedMultiSensorTypes, compared after casting each
				// stored integer to IOType.
				if (this.IOType != IOType.MultiSensor)
				{
					OlError olError = new OlError(ErrorCode.NotSupported);
					throw new OlException(olError, this.subsystem);
				}
				bool flag = false;
				int[] array = this.supportedMultiSensorTypes;
				for (int i = 0; i < array.Length; i++)
				{
					IOType iOType = (IOType)array[i];
					if (iOType == value)
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					OlError olError2 = new OlError(ErrorCode.NotSupported);
					// The detail lists supported type names joined with no separator, for example
					// StrainGage followed directly by Bridge.
					string text = "";
					int[] array2 = this.supportedMultiSensorTypes;
					for (int j = 0; j < array2.Length; j++)
					{
						IOType iOType2 = (IOType)array2[j];
						text += iOType2.ToString();
					}
					olError2.PrependDetail = StringTable.ReadString(3898) + text;
					throw new OlException(olError2, this.subsystem);
				}
				this.multiSensorType = value;
			}
		}

		public StrainGageTeds StrainGageTeds
		{
			get
			{
				return this.strainGageTeds;
			}
		}

		public BridgeSensorTeds BridgeSensorTeds
		{
			get
			{
				return this.bridgeSensorTeds;
			}
		}

		public IOType[] SupportedMultiSensorTypes
		{
			get
			{
				// A channel whose driver read gave no types reports NotSupported rather than
				// returning an empty array.
				if (this.supportedMultiSensorTypes == null || this.supportedMultiSensorTypes.Length == 0)
				{
					throw new OlException(new OlError(ErrorCode.NotSupported), this.subsystem);
				}
				// Builds a fresh array each call, so callers cannot change the stored list through
				// the result.
				IOType[] array = new IOType[this.supportedMultiSensorTypes.Length];
				for (int i = 0; i < this.supportedMultiSensorTypes.Length; i++)
				{
					array[i] = (IOType)this.supportedMultiSensorTypes[i];
				}
				return array;
			}
		}

		public double ThermistorACoefficient
		{
			get
			{
				return this.thermistorACoefficient;
			}
			set
			{
				// Thermistor coefficients have no range checks and no dependence on IOType or
				// RTDType.
				this.thermistorACoefficient = value;
			}
		}

		public double ThermistorBCoefficient
		{
			get
			{
				return this.thermistorBCoefficient;
			}
			set
			{
				this.thermistorBCoefficient = value;
			}
		}

		public double ThermistorCCoefficient
		{
			get
			{
				return this.thermistorCCoefficient;
			}
			set
			{
				this.thermistorCCoefficient = value;
			}
		}

		public double RtdR0
		{
			get
			{
				return this.rtdR0;
			}
			set
			{
				// Unlike the A, B and C coefficients, R0 can be set for any RTDType; a later
				// non-Custom RTDType set overwrites it from the table.
				if (value < 0.0)
				{
					OlError olError = new OlError(ErrorCode.InvalidValue);
					olError.PrependDetail = StringTable.ReadString(3951) + value.ToString();
					throw new OlException(olError, this.subsystem);
				}
				this.rtdR0 = value;
			}
		}

		public double RtdACoefficient
		{
			get
			{
				return this.rtdACoefficient;
			}
			set
			{
				// Editing A is refused unless RTDType is Custom; the detail names the current
				// type.
				if (this.RTDType != OpenLayers.Base.RTDType.Custom)
				{
					OlError olError = new OlError(ErrorCode.InvalidValue);
					olError.PrependDetail = StringTable.ReadString(3968) + this.RTDType.ToString();
					throw new OlException(olError, this.subsystem);
				}
				if (value < 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(4053) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.rtdACoefficient = value;
			}
		}

		public double RtdBCoefficient
		{
			get
			{
				return this.rtdBCoefficient;
			}
			set
			{
				if (this.RTDType != OpenLayers.Base.RTDType.Custom)
				{
					OlError olError = new OlError(ErrorCode.InvalidValue);
					olError.PrependDetail = StringTable.ReadString(3968) + this.RTDType.ToString();
					throw new OlException(olError, this.subsystem);
				}
				// B accepts any sign; only the Custom check applies.
				this.rtdBCoefficient = value;
			}
		}

		public double RtdCCoefficient
		{
			get
			{
				return this.rtdCCoefficient;
			}
			set
			{
				if (this.RTDType != OpenLayers.Base.RTDType.Custom)
				{
					OlError olError = new OlError(ErrorCode.InvalidValue);
					olError.PrependDetail = StringTable.ReadString(4090) + this.RTDType.ToString();
					throw new OlException(olError, this.subsystem);
				}
				// C must be zero or negative; any positive value throws InvalidValue.
				if (value > 0.0)
				{
					OlError olError2 = new OlError(ErrorCode.InvalidValue);
					olError2.PrependDetail = StringTable.ReadString(4175) + value.ToString();
					throw new OlException(olError2, this.subsystem);
				}
				this.rtdCCoefficient = value;
			}
		}

		public SensorWiringConfiguration SensorWiringConfiguration
		{
			get
			{
				return this.sensorWiringConfiguration;
			}
			set
			{
				this.sensorWiringConfiguration = value;
			}
		}

		/// <summary>
		/// Expects the parent's SupportedChannels and Clock to be usable and a driver handle in
		/// place, since they are used before the constructor returns.
		/// </summary>
		internal SupportedChannelInfo(SubsystemBase parent, SubsystemType subsystemType, int logical_chan_num, int logical_chan_word, int phys_chan_num)
		{
			this.subsystem = parent;
			this.subsystemType = subsystemType;
			this.logicalChannelNumber = logical_chan_num;
			this.logicalChannelWord = logical_chan_word;
			this.physicalChannelNumber = phys_chan_num;
			// The name is prefix, separator and logical number; for a digital channel with word 2
			// the word separator and 2 are added below. An unlisted subsystem type gives an empty
			// prefix.
			this.name = this.GetSubsystemPrefix(this.subsystemType) + StringTable.ReadString(4212) + logical_chan_num;
			this.sensorGain = 1.0;
			this.sensorOffset = 0.0;
			if (logical_chan_word != -1)
			{
				this.name = this.name + StringTable.ReadString(4215) + logical_chan_word;
			}
			// Registers the name before any driver reads, mapping it to the physical channel
			// number used by the Name setter and name lookups.
			this.subsystem.SupportedChannels.ChannelTable.Add(this.name, phys_chan_num);
			// Defaults that InitializeFromDevice may later replace with device values.
			this.excitationCurrentSource = OpenLayers.Base.ExcitationCurrentSource.Disabled;
			this.excitationCurrentValue = 0.0;
			this.coupling = CouplingType.DC;
			this.shuntCalibrationValue = 1.0;
			// The out parameters write straight into supportedMultiSensorTypes and
			// supportsInputTermination.
			bool flag = this.subsystem.driverHandle.TryReadIndexedIntArray((uint)this.subsystem.Device.BoardSerial, this.subsystem.SubsystemType, this.subsystem.Element, this.physicalChannelNumber, ChannelIndex.Channel51, out this.supportedMultiSensorTypes);
			bool flag2 = this.subsystem.driverHandle.TryReadIndexedBool((uint)this.subsystem.Device.BoardSerial, this.subsystem.SubsystemType, this.subsystem.Element, this.physicalChannelNumber, ChannelIndex.Channel53, out this.supportsInputTermination);
			int channelCounterTimerOffset = 0;
			this.clockFrequency = this.subsystem.Clock.BaseClockFrequency;
			// A second frequency read happens only when the device has elements of this type and
			// the logical and physical numbers differ.
			if (this.subsystem.Device.GetNumSubsystemElements(subsystemType) > 0 && logical_chan_num != phys_chan_num)
			{
				if (subsystemType == SubsystemType.QuadratureDecoder)
				{
					// Only the local parameter is remapped; the subsystemType field keeps
					// QuadratureDecoder, so the channel still reports that type. The offset skips
					// past the counter/timer elements.
					subsystemType = SubsystemType.CounterTimer;
					channelCounterTimerOffset = this.subsystem.Device.GetNumSubsystemElements(SubsystemType.CounterTimer);
				}
				using (DriverSession driverSession = new DriverSession(this.subsystem.Device.DriverName + StringTable.ReadString(549)))
				{
					int physicalChannel = driverSession.LoadTableLayout((uint)this.subsystem.Device.BoardSerial, this.subsystem.Device.DeviceName, subsystemType, channelCounterTimerOffset);
					// Writes into clockFrequency by reference; the using block disposes the
					// session even when a call throws.
					driverSession.GetSampleValue(MonthOfYear.Month6, ref this.clockFrequency);
				}
			}
			// Both TEDS objects receive this channel, so they are created last, after its fields
			// are set.
			this.strainGageTeds = new StrainGageTeds(this);
			this.bridgeSensorTeds = new BridgeSensorTeds(this);
		}

		internal void InitializeFromDevice()
		{
			AnalogInputSubsystem analogInputSubsystem = this.subsystem as AnalogInputSubsystem;
			if (analogInputSubsystem != null)
			{
				// The one-byte buffer carries the physical channel number in and the device value
				// out; channel numbers above 255 wrap when cast to byte.
				byte[] array = new byte[1];
				ErrorCode errorCode = ErrorCode.NoError;
				array[0] = (byte)this.physicalChannelNumber;
				errorCode = this.subsystem.Device.ReadCouplingParam(ref array);
				// Only GeneralFailure forces the default; any other error code falls through to
				// the range check on whatever the buffer holds.
				if (errorCode == ErrorCode.GeneralFailure)
				{
					this.coupling = CouplingType.DC;
				}
				else
				{
					// Only the raw values 0 and 1 are cast to CouplingType; anything else becomes
					// DC.
					if (array[0] == 1 || array[0] == 0)
					{
						this.coupling = (CouplingType)array[0];
					}
					else
					{
						this.coupling = CouplingType.DC;
					}
				}
				// The buffer is reset to the channel number because the previous read overwrote
				// it.
				array[0] = (byte)this.physicalChannelNumber;
				errorCode = this.subsystem.Device.ReadCurrentSourceParam(ref array);
				if (errorCode == ErrorCode.GeneralFailure)
				{
					this.excitationCurrentSource = ExcitationCurrentSource.Disabled;
				}
				else
				{
					// Only raw values 0, 1 and 2 are cast to ExcitationCurrentSource; anything
					// else becomes Disabled.
					if (array[0] == 0 || array[0] == 1 || array[0] == 2)
					{
						this.excitationCurrentSource = (ExcitationCurrentSource)array[0];
					}
					else
					{
						this.excitationCurrentSource = ExcitationCurrentSource.Disabled;
					}
				}
				// Any exception in this block is swallowed, so later defaults are skipped once an
				// earlier step throws. The thermocouple default is applied only on hardware with
				// thermocouple support, so the RTD and thermistor defaults are still set.
				try
				{
					if (analogInputSubsystem.SupportsInternalExcitationCurrentSrc)
					{
						if (analogInputSubsystem.SupportedExcitationCurrentValues.Length != 0)
						{
							// The first supported current becomes the default; an empty list keeps
							// the 0.0 set in the constructor.
							this.excitationCurrentValue = analogInputSubsystem.SupportedExcitationCurrentValues[0];
						}
					}
					if (analogInputSubsystem.SupportsThermocouple)
					{
						// Uses the public setter, so it also raises thermocoupleConfigChanged on
						// the parent.
						this.ThermocoupleType = ThermocoupleType.J;
					}
					// Writes the fields directly, not through the RTDType setter, so no RTD change
					// flag is raised on the parent.
					RtdCoefficients coefficients = RtdTable.FindCoefficients(OpenLayers.Base.RTDType.Pt3850);
					this.rtdType = coefficients.Type;
					this.rtdR0 = coefficients.NominalResistance;
					this.rtdACoefficient = coefficients.LinearCoefficient;
					this.rtdBCoefficient = coefficients.QuadraticCoefficient;
					this.rtdCCoefficient = coefficients.CubicCoefficient;
					this.thermistorACoefficient = 0.001032;
					this.thermistorBCoefficient = 0.0002387;
					this.thermistorCCoefficient = 1.58E-07;
				}
				catch (Exception)
				{
				}
			}
			// For analog input, the first supported sensor kind wins in this order: multi-sensor,
			// thermocouple, RTD, thermistor, strain gage, IEPE (Accelerometer), else VoltageIn.
			if (this.subsystemType == SubsystemType.AnalogInput)
			{
				if (analogInputSubsystem != null)
				{
					this.ioType = IOType.VoltageIn;
					if (analogInputSubsystem.SupportsMultiSensor)
					{
						this.ioType = IOType.MultiSensor;
						return;
					}
					if (analogInputSubsystem.SupportsThermocouple)
					{
						this.ioType = IOType.Thermocouple;
						return;
					}
					if (analogInputSubsystem.SupportsRTD)
					{
						this.ioType = IOType.Rtd;
						return;
					}
					if (analogInputSubsystem.SupportsThermistor)
					{
						this.ioType = IOType.Thermistor;
						return;
					}
					if (analogInputSubsystem.SupportsStrainGage)
					{
						this.ioType = IOType.StrainGage;
						return;
					}
					if (analogInputSubsystem.SupportsThermocouple)
					{
						this.ioType = IOType.Thermocouple;
						return;
					}
					if (analogInputSubsystem.SupportsRTD)
					{
						this.ioType = IOType.Rtd;
						return;
					}
					if (analogInputSubsystem.SupportsIepe)
					{
						this.ioType = IOType.Accelerometer;
						return;
					}
					this.ioType = IOType.VoltageIn;
				}
				// An analog input channel with a parent of another class keeps its current ioType.
				return;
			}
			if (this.subsystemType != SubsystemType.AnalogOutput)
			{
				// Reuses the numeric value of the SubsystemType as the IOType.
				this.ioType = (IOType)this.subsystemType;
				// Counter/timer physical channel 4 becomes Tachometer only when the driver name
				// contains the looked-up text.
				if (this.subsystemType == SubsystemType.CounterTimer && this.physicalChannelNumber == 4 && this.subsystem.Device.DriverName.IndexOf(StringTable.ReadString(3533)) > -1)
				{
					this.ioType = IOType.Tachometer;
					return;
				}
			}
			else
			{
				AnalogOutputSubsystem analogOutputSubsystem = this.subsystem as AnalogOutputSubsystem;
				// If the parent is not an AnalogOutputSubsystem, ioType is left unchanged.
				if (analogOutputSubsystem != null)
				{
					this.ioType = IOType.VoltageOut;
				}
			}
		}

		/// <summary>
		/// Maps each listed subsystem type to a name prefix from StringTable; any other type
		/// returns an empty string.
		/// </summary>
		private string GetSubsystemPrefix(SubsystemType type)
		{
			string result = "";
			SubsystemType subsystemType = type;
			switch (subsystemType)
			{
			case SubsystemType.AnalogInput:
				result = StringTable.ReadString(3546);
				break;
			case SubsystemType.AnalogOutput:
				result = StringTable.ReadString(3553);
				break;
			case SubsystemType.CounterTimer:
				result = StringTable.ReadString(3562);
				break;
			case SubsystemType.DigitalInput:
				result = StringTable.ReadString(3567);
				break;
			case SubsystemType.DigitalOutput:
				result = StringTable.ReadString(3574);
				break;
			case SubsystemType.QuadratureDecoder:
				result = StringTable.ReadString(3583);
				break;
			case SubsystemType.Tachometer:
				result = StringTable.ReadString(3592);
				break;
			}
			return result;
		}
	}
}
