/*
 * Declares the shared vocabulary of the device-collection API: numeric error codes, subsystem,
 * trigger, I/O and excitation kinds, small value structs for hardware identity and single-sample
 * readings, and the handler signatures for buffer, status, failure, queue and I/O-completion
 * events. No behaviour lives here. Every enum member has an explicit number, and that number is
 * what a cast to or from int yields.
 */
namespace OpenLayers.DeviceCollection
{
	#region Enums
	/// <summary>
	/// Values are sparse, so casting an integer that matches no member gives an unnamed ErrorCode
	/// rather than an exception; Enum.IsDefined can tell the two apart.
	/// </summary>
	public enum ErrorCode
	{
		NoError = 0,
		/// <summary>
		/// Success shares value 0 with NoError, so both names compare equal to a zero result.
		/// ToString on a zero value returns only one of the two names, and which one should not be
		/// relied on.
		/// </summary>
		Success = 0,
		InvalidElement = 2,
		InvalidListSize = 5,
		InvalidListEntry = 6,
		InvalidChannel = 7,
		InvalidChannelType = 8,
		InvalidTrigger = 10,
		InvalidResolution = 11,
		InvalidClockSource = 12,
		InvalidFrequency = 13,
		InvalidPulseType = 14,
		InvalidPulseWidth = 15,
		InvalidCounterMode = 16,
		InvalidDataFlow = 18,
		SubsystemInUse = 20,
		SubsystemNotInUse = 21,
		AlreadyRunning = 22,
		NotConfigured = 26,
		DataFlowMismatch = 27,
		NotRunning = 28,
		InvalidRange = 29,
		NotSupported = 36,
		InvalidDivider = 37,
		InvalidGate = 38,
		InvalidChannelList = 45,
		ADOverrun = 61,
		NoQueuedBuffers = 64,
		CannotOpenDriver = 67,
		CantCascade = 72,
		WrongCounterMode = 82,
		InvalidGain = 86,
		InvalidRetriggerFrequency = 90,
		CommandTimeout = 91,
		EventCountOverFlow = 93,
		NoSubsystemsOnSimultaneousStartList = 104,
		NoChannelInhibitList = 105,
		NotPrestarted = 107,
		InvalidInhibitState = 113,
		RequiredSubsystemInUse = 118,
		WrapModeMismatch = 119,
		BadRetriggerSource = 121,
		BadMultiScanCount = 122,
		InvalidRetrigger = 123,
		InvalidPreTrigger = 124,
		GeneralFailure = 125,
		BadEdge = 128,
		HalfCounterEntry = 129,
		InvalidX4IndexCombination = 131,
		InvalidCouplingType = 132,
		InvalidCurrentSource = 133,
		InvalidValue = 134,
		InvalidWhenADRunning = 135,
		InvalidSynchronizationMode = 140,
		InvalidWhenDARunning = 142,
		CannotAllocateBuffer = 201,
		BufferAlreadyQueued = 205,
		BufferInProcess = 206,
		InvalidBufferSize = 208,
		OddSizeBuffer = 220,
		BufferNotAllocated = 221,
		DataWidthMismatch = 400,
		NoValidSamples = 402,
		ChannelNotInChannelList = 403,
		SourceBufferTooSmall = 404,
		DuplicateChannelName = 405,
		BufferInUse = 406,
		SubsystemIncompatible = 407,
		EmptyChannelList = 408,
		InvalidChannelListIndex = 409,
		SubsystemStopping = 410,
		FifoOverflow = 532,
		FifoUnderflow = 533,
		DeviceOverClocked = 534,
		TriggerError = 535,
		DeviceError = 536,
		InvalidError = 537,
		NoThermocoupleSupport = 538,
		NoCjcChannel = 539,
		NoThermocoupleTypeSpecified = 540,
		ThermocoupleTypeSpecified = 541,
		SetSingleValuesNotSupported = 542,
		DuplicateChannelSpecified = 543,
		AutoCalibrateNotSupported = 544,
		NoRTDSupport = 545,
		NoRTDTypeSpecified = 546,
		RtdTypeSpecified = 547,
		ReturnsOhmsNotSupported = 548,
		AccessDenied = 549,
		TedsError = 550,
		NoThermistorSupport = 551,
		CollectionNameMismatch = 552,
		CollectionDeviceCountMismatch = 553,
		ChannelNotOnMaster = 554,
		BufferSizeNotMultiple = 555,
		CollectionNotFound = 556,
		/// <summary>
		/// LastError is one above the highest real code here (CollectionNotFound, 556).
		/// </summary>
		LastError = 557
	}

	public enum SubsystemType
	{
		AnalogInput = 0,
		AnalogOutput = 1,
		DigitalInput = 2,
		DigitalOutput = 3,
		QuadratureDecoder = 4,
		CounterTimer = 5,
		Tachometer = 6
	}

	/// <summary>
	/// Numbers match TriggerType member for member, except that 300 is None here and Software
	/// there. A cast between the two types keeps the number, so Software becomes None.
	/// </summary>
	public enum ReferenceTriggerType
	{
		None = 300,
		TTLPos = 301,
		DigitalEvent = 304,
		TTLNeg = 306,
		ThresholdPos = 1200,
		ThresholdNeg = 1201
	}
	
	public enum TriggerType
	{
		Software = 300,
		TTLPos = 301,
		DigitalEvent = 304,
		TTLNeg = 306,
		ThresholdPos = 1200,
		ThresholdNeg = 1201
	}

	/// <summary>
	/// Values 0 to 6 line up with SubsystemType: VoltageIn with AnalogInput, VoltageOut with
	/// AnalogOutput, and the rest by name. Values 7 to 15 are measurement kinds with no
	/// SubsystemType counterpart.
	/// </summary>
	public enum IOType
	{
		VoltageIn = 0,
		VoltageOut = 1,
		DigitalInput = 2,
		DigitalOutput = 3,
		QuadratureDecoder = 4,
		CounterTimer = 5,
		Tachometer = 6,
		Current = 7,
		Thermocouple = 8,
		Rtd = 9,
		StrainGage = 10,
		Accelerometer = 11,
		Bridge = 12,
		Thermistor = 13,
		Resistance = 14,
		MultiSensor = 15
	}

	public enum ExcitationCurrentSource
	{
		Internal = 0,
		External = 1,
		Disabled = 2
	}

	#endregion

	#region Structures

	/// <summary>
	/// Plain value type, so assignment copies all three ints, and a default instance has every
	/// field zero.
	/// </summary>
	public struct HardwareInfo
	{
		public int VendorId;
		public int CollectionId;
		public int NumberOfDevices;
	};
	#endregion

	#region Event Delegates
	public delegate void PreTriggerBufferDoneHandler(object sender, BufferDoneEventArgs eventArgs);

	public delegate void StatusChangeHandler(object sender, StatusChangeEventArgs eventArgs);

	/// <summary>
	/// GeneralFailure, QueueStopped and QueueDone handlers share one signature, so a single method
	/// can subscribe to all three.
	/// </summary>
	public delegate void GeneralFailureHandler(object sender, GeneralEventArgs eventArgs);

	public delegate void QueueStoppedHandler(object sender, GeneralEventArgs eventArgs);

	public delegate void IOCompleteHandler(object sender, IOCompleteEventArgs eventArgs);

	public delegate void QueueDoneHandler(object sender, GeneralEventArgs eventArgs);
	#endregion

	/// <summary>
	/// Pairs a physical channel number with an unconverted integer sample; SingleValuesInfoVolts
	/// carries the same channel with a float voltage instead.
	/// </summary>
	public struct SingleValuesInfoRaw
	{
		public int PhysicalChannel;
		public int RawValue;
	};

	public struct SingleValuesInfoVolts
	{
		public int PhysicalChannel;
		public float Voltage;
	};

}
