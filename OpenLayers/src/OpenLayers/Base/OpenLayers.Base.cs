/*
 * Declares the public vocabulary for configuring data acquisition subsystems and reporting their
 * results. Most enums pin every member to a fixed number, and several enums deliberately share
 * numbers, so a cast between them keeps the value. The delegates give the event handler
 * signatures, each taking a sender plus an event-args object. Small structs pair a channel number
 * with a reading or hold hardware identifiers. There are no methods and no shared state; the only
 * rule the code keeps is that these numbers stay fixed.
 */
using System;
using System.Text;

namespace OpenLayers.Base
{
    /// <summary>
    /// Members have no explicit values, so they are numbered 0 to 6 in declaration order.
    /// Reordering them changes every stored number.
    /// </summary>
    public enum SubsystemType
    {
        AnalogInput,
        AnalogOutput,
        DigitalInput,
        DigitalOutput,
        QuadratureDecoder,
        CounterTimer,
        Tachometer
    }

    /// <summary>
    /// ReferenceTriggerType reuses these numbers. Its None shares 0x12C with Software, and it adds
    /// SyncBus at 0x4B2, so a cast turns Software into None.
    /// </summary>
    public enum TriggerType
    {
        Software = 0x12C,
        TTLPos = 0x12D,
        DigitalEvent = 0x130,
        TTLNeg = 0x132,
        ThresholdPos = 0x4B0,
        ThresholdNeg = 0x4B1
    }

    public enum ReferenceTriggerType
    {
        None = 0x12C,
        TTLPos = 0x12D,
        DigitalEvent = 0x130,
        TTLNeg = 0x132,
        ThresholdPos = 0x4B0,
        ThresholdNeg = 0x4B1,
        SyncBus = 0x4B2,
    }

    /// <summary>
    /// Uses the same numbers as PulseType. Under a cast, Falling (0x258) becomes HighToLow and
    /// Rising (0x259) becomes LowToHigh.
    /// </summary>
    public enum EdgeType
    {
        Falling = 0x258,
        Rising = 0x259
    }

    /// <summary>
    /// Runs consecutively from 750 to 776. Each input lists Falling then Rising at successive
    /// numbers, for example DigitalInput0Falling is 757 and DigitalInput0Rising is 758.
    /// </summary>
    public enum EdgeSelect
    {
        GateRising = 750,
        GateFalling = 751,
        ClockRising = 752,
        ClockFalling = 753,
        ADCConversionComplete = 754,
        TachometerInputFalling = 755,
        TachometerInputRising = 756,
        DigitalInput0Falling = 757,
        DigitalInput0Rising = 758,
        DigitalInput1Falling = 759,
        DigitalInput1Rising = 760,
        DigitalInput2Falling = 761,
        DigitalInput2Rising = 762,
        DigitalInput3Falling = 763,
        DigitalInput3Rising = 764,
        DigitalInput4Falling = 765,
        DigitalInput4Rising = 766,
        DigitalInput5Falling = 767,
        DigitalInput5Rising = 768,
        DigitalInput6Falling = 769,
        DigitalInput6Rising = 770,
        DigitalInput7Falling = 771,
        DigitalInput7Rising = 772,
        CT0ClockInputFalling = 773,
        CT0ClockInputRising = 774,
        CT0GateInputFalling = 775,
        CT0GateInputRising = 776
    }

    /// <summary>
    /// Has no access modifier, so it is internal to this assembly, unlike the public enums around
    /// it.
    /// </summary>
    enum WrapMode
    {
        None = 0x3E8,
        Single = 0x3EA,
    }

    public enum GateType
    {
        None = 0x1F4,
        HighLevel = 0x1F5,
        LowLevel = 0x1F6,
        HighEdge = 0x1F7,
        LowEdge = 0x1F8,
        Level = 0x1F9
    }

    public enum ClockSource
    {
        Internal = 0x190,
        External = 0x191
    }

    public enum PulseType
    {
        HighToLow = 0x258,
        LowToHigh = 0x259,
    }

    /// <summary>
    /// The numbers 802 and 803 have no name, so casting either of them yields an unnamed value.
    /// </summary>
    public enum DataFlow
    {
        Continuous = 800,
        SingleValue = 801,
        ContinuousPreTrigger = 804,
        ContinuousPrePostTrigger = 805,
    }

    public enum CascadeMode
    {
        Cascade = 0x384,
        Single = 0x385
    }

    public enum QuadratureIndexMode
    {
        Disabled = 0x578,
        Low = 0x579,
        High = 0x57A
    }

    public enum CounterMode
    {
        Count = 0x2BC,
        RateGenerator = 0x2BD,
        OneShot = 0x2BE,
        OneShotRepeat = 0x2BF,
        UpDown = 0x2C0,
        Measure = 0x2C1,
        ContinuousMeasure = 0x2C2
    }

    /// <summary>
    /// BufferDoneEventArgs is shared by three of these delegates and GeneralEventArgs by four. A
    /// single method with the matching signature can therefore be bound to any delegate in the same
    /// group.
    /// </summary>
    public delegate void PreTriggerBufferDoneHandler(object sender, BufferDoneEventArgs eventArgs);
    public delegate void InterruptOnChangeHandler(object sender, InterruptOnChangeEventArgs eventArgs);
    public delegate void BufferDoneHandler(object sender, BufferDoneEventArgs eventArgs);
    public delegate void MeasureDoneHandler(object sender, MeasureDoneEventArgs eventArgs);
    public delegate void EventDoneHandler(object sender, EventDoneEventArgs eventArgs);
    public delegate void GeneralFailureHandler(object sender, GeneralEventArgs eventArgs);
    public delegate void BufferReusedHandler(object sender, BufferDoneEventArgs eventArgs);
    public delegate void IOCompleteHandler(object sender, IOCompleteEventArgs eventArgs);
    public delegate void QueueDoneHandler(object sender, GeneralEventArgs eventArgs);
    public delegate void QueueStoppedHandler(object sender, GeneralEventArgs eventArgs);
    public delegate void DriverRunTimeErrorEventHandler(object sender, DriverRunTimeErrorEventArgs eventArgs);
    public delegate void DeviceRemovedHandler(object sender, GeneralEventArgs eventArgs);

    /// <summary>
    /// Inside OpenLayers.Base, this enum is found before the System.Text.Encoding brought in by the
    /// using directive. An unqualified Encoding here therefore means this enum.
    /// </summary>
    public enum Encoding
    {
        Binary = 0xC8,
        TwosComplement = 0xC9
    }

    /// <summary>
    /// ExcitationVoltageSource uses the same three numbers, so a cast between the two keeps the
    /// meaning of Internal, External and Disabled.
    /// </summary>
    public enum ExcitationCurrentSource
    {
        Internal = 0x0,
        External = 0x1,
        Disabled = 0x2
    }

    public enum ExcitationVoltageSource
    {
        Internal = 0x0,
        External = 0x1,
        Disabled = 0x2
    }

    /// <summary>
    /// Starts at 1, so default(PowerSource), which is 0, is not a named member.
    /// </summary>
    public enum PowerSource
    {
        Internal = 0x1,
        External = 0x2
    }

    public enum CouplingType
    {
        DC = 0x0,
        AC = 0x1
    }

    public enum SensorWiringConfiguration
    {
        TwoWire = 0x0,
        ThreeWire = 0x1,
        FourWire = 0x2
    }

    public enum SynchronizationModes
    {
        None = 0x0,
        Master = 0x1,
        Slave = 0x2
    }

    public enum StrainGageBridgeConfiguration
    {
        FullBridgeBending = 0x0,
        FullBridgeBendingPoisson = 0x1,
        FullBridgeAxialPoisson = 0x2,
        HalfBridgePoisson = 0x3,
        HalfBridgeBending = 0x4,
        QuarterBridge = 0x5,
        QuarterBridgeTempCompensation = 0x6
    }

    /// <summary>
    /// Its values 0, 3 and 5 equal FullBridgeBending, HalfBridgePoisson and QuarterBridge in
    /// StrainGageBridgeConfiguration, so a cast maps each to that member.
    /// </summary>
    public enum BridgeConfiguration
    {
        FullBridge = 0x0,
        HalfBridge = 0x3,
        QuarterBridge = 0x5
    }

    public enum GageType
    {
        SingleElement = 0x0,
        TwoPoissonElements = 0x1,
        TwoOppositeSignedElements = 0x2,
        TwoSameSignedElements = 0x3,
        TwoElementChevron = 0x4,
        FourSameSignElementsPoisson = 0x5,
        FourOppositeSignedElements = 0x6,
        FourUniaxialElements = 0x7,
        FourElementDualChevron = 0x8,
        TeeRosetteGrid1_0Degrees = 0x9,
        TeeRosetteGrid2_90Degrees = 0xA,
        DeltaRosetteGrid1_0Degrees = 0xB,
        DeltaRosetteGrid2_60Degrees = 0xC,
        DeltaRosetteGrid3_120Degrees = 0xD,
        RectangularRosetteGrid1_0Degrees = 0xE,
        RectangularRosetteGrid2_45Degrees = 0xF,
        RectangularRosetteGrid3_90Degrees = 0x10
    }

    /// <summary>
    /// NoError and Success are both 0 and compare equal, so ToString on 0 may print either name.
    /// Codes come in numbered blocks with gaps between them, and Enum.IsDefined returns false for
    /// any number in a gap.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        Success = 0x0,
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
        /// Sits one above the highest other code, CollectionNotFound (556).
        /// </summary>
        LastError = 557
    }

    /// <summary>
    /// Runs consecutively from 1608 (0x648) to 1614 (0x64E).
    /// </summary>
    public enum RTDType
    {
        Pt3750 = 0x648,
        Pt3850 = 0x649,
        Pt3911 = 0x64a,
        Pt3916 = 0x64b,
        Pt3920 = 0x64c,
        Pt3928 = 0x64d,
        Custom = 0x64e
    }

    public enum TemperatureUnit
    {
        Celsius = 0x0,
        Fahrenheit = 0x1,
        Kelvin = 0x2
    }

    public enum TemperatureFilterType
    {
        Raw = 0x6A4,
        MovingAverage = 0x6A5
    }
    /// <summary>
    /// None is 1500 and J through T follow at 1501–1508. The mixed-case hex digits do not change
    /// the values.
    /// </summary>
    public enum ThermocoupleType
    {
        None = 0x5DC,
        J = 0x5DD,
        K = 0x5De,
        B = 0x5df,
        E = 0x5E0,
        N = 0x5E1,
        R = 0x5E2,
        S = 0x5E3,
        T = 0x5E4
    }
    /// <summary>
    /// Every value is explicit, from 0 to 15, so reordering the members does not renumber them.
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
    /// <summary>
    /// Pairs a physical channel number with a reading in volts, while SingleValuesInfoRaw pairs it
    /// with an integer raw value.
    /// </summary>
    public struct SingleValuesInfoVolts
    {
        public int PhysicalChannel;
        public float Voltage;
    }
    public struct SingleValuesInfoRaw
    {
        public int PhysicalChannel;
        public int RawValue;
    }
    /// <summary>
    /// default(TedsTemplateId) is 0, which is unnamed; "not defined" is -1.
    /// </summary>
    public enum TedsTemplateId
    {
        NotDefined = -1,
        BridgeSensors = 33,
        StrainGage = 35
    }
    public enum TedsBridgeType
    {
        Quarter = 0,
        Half = 1,
        Full = 2
    }
    /// <summary>
    /// Only the first value is explicit, so the 46 members run from 0 up to Power_Watts at 45.
    /// Inserting a member shifts every value after it.
    /// </summary>
    public enum PhysicalMeasurandUnits
    {
        Temperature_Kelvin = 0,
        Temperature_Celsius,
        Strain,
        Microstrain,
        Newton,
        Pounds,
        kilogramForcePerKilopound,
        Acceleration_m_ss,
        Acceleration_g,
        Torque_Nm_Radian,
        Torque_Nm,
        Torque_oz_in,
        Pressure_Pascal,
        Pressure_PSI,
        Mass_Kg,
        Mass_g,
        Distance_m,
        Distance_mm,
        Distance_inches,
        Velocity_m_s,
        Velocity_mph,
        Velocity_fps,
        AngularPosition_radian,
        AngularPosition_degrees,
        RotationalVelocity_radian_s,
        RotationalVelocity_rpm,
        Frequency,
        Concentration_gram_liter,
        Concentration_kg_liter,
        MolarConcentration_mole_m3,
        MolarConcentration_mole_l,
        VolumetricConcentration_m3_m3,
        VolumetricConcentration_l_l,
        MassFlow,
        VolumetricFlow_m3_s,
        VolumetricFlow_m3_hr,
        VolumetricFlow_gpm,
        VolumetricFlow_cfm,
        VolumetricFlow_l_min,
        RelativeHumidity,
        Ratio_percent,
        Voltage,
        RmsVoltage,
        Current,
        RmsCurrent,
        Power_Watts
    }
    /// <summary>
    /// Members are numbered implicitly from 0 (Int16) to 4 (Double).
    /// </summary>
    public enum ChannelDataType
    {
        Int16,
        Uint16,
        Int32,
        Float,
        Double
    }
    public enum ChannelType
    {
        SingleEnded = 100,
        Differential = 101
    }
    /// <summary>
    /// Uses the same numbers as TemperatureFilterType, 0x6A4 for Raw and 0x6A5 for MovingAverage.
    /// </summary>
    public enum DataFilterType
    {
        Raw = 0x6A4,
        MovingAverage = 0x6A5
    }
    /// <summary>
    /// Holds four integer identifiers; a default instance has all four set to zero.
    /// </summary>
    public struct HardwareInfo
    {
        public int VendorId;
        public int DeviceId;
        public int ProductId;
        public int BoardId;
    }
}
