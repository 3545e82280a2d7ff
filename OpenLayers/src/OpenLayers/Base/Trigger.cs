/*
 * Holds one subsystem's start-trigger and pre-trigger settings and checks each change against
 * capability flags that LoadCapabilities reads from a DriverSession. Every setter first requires
 * owner.IsConfigurable(), then checks the value against those flags, then writes the accepted
 * value into owner.deviceConfig or owner.deviceConfigEx. LoadCapabilities must therefore run
 * before any setter: until then every Supports flag is false and the threshold channel list is
 * null, so setters throw NotSupported. The threshold range fields are filled from an analog output
 * table in LoadCapabilities and can be overwritten for specific drivers by UpdateRange.
 */
using System;
using static OpenLayers.ZenreLia.DtIoctl;
using Acquisition;

namespace OpenLayers.Base {
    public sealed class Trigger {
        #region class Members
        private SubsystemBase owner;
        /// <summary>
        /// Backs TriggerType; it starts as Software and is written to deviceConfig.usTrigger on
        /// each accepted set.
        /// </summary>
        private TriggerType a_firstPointTriggerType;
        private TriggerType m_PreTriggerType;
        private double m_Level;
        /// <summary>
        /// Filled by LoadCapabilities; null or empty means threshold Level and
        /// ThresholdTriggerChannel both throw NotSupported.
        /// </summary>
        private int[] m_SupportedThresholdTrigerChannels;
        private int m_ThresholdTrigerChannel;
        private bool m_SupportsSoftwareTrigger;
        private bool m_SupportsPosExternalTTLTrigger;
        private bool m_SupportsNegExternalTTLTrigger;
        private bool m_SupportsSvPosExternalTTLTrigger;
        private bool m_SupportsSvNegExternalTTLTrigger;
        private bool m_SupportsPosThresholdTrigger;
        private bool m_SupportsNegThresholdTrigger;
        private bool m_SupportsDigitalEventTrigger;
        private double m_TriggerThresholdLow;
        private double m_TriggerThresholdHigh;
        /// <summary>
        /// A single error instance shared by most throw paths, so its Code and PrependDetail are
        /// overwritten before each throw rather than built fresh.
        /// </summary>
        private OlError error = new OlError(ErrorCode.NoError);
        #endregion class Members

        #region Constructor
        internal Trigger(SubsystemBase SSB) {
            this.owner = SSB;
            a_firstPointTriggerType = TriggerType.Software;
            m_PreTriggerType = TriggerType.Software;
        }

        /// <summary>
        /// Overrides the threshold range by driver name. "pcimc1688" gets 1 and 1, and falls
        /// through the following chain unchanged. "pci1616" gets -10 to 10, and "pcie1616" or
        /// "pcie1816" gets 0 to 10. Any other name keeps the values from LoadCapabilities.
        /// </summary>
        internal void UpdateRange()
        {

            if (owner.Device.DriverName == "pcimc1688")
            {
                m_TriggerThresholdHigh = 1;
                m_TriggerThresholdLow = 1;

            }
            if(owner.Device.DriverName == "pci1616" )
            {
                m_TriggerThresholdHigh = 10;
                m_TriggerThresholdLow = -10;


            }
            else if(owner.Device.DriverName == "pcie1616" || owner.Device.DriverName == "pcie1816")
            {
                m_TriggerThresholdHigh = 10;
                m_TriggerThresholdLow = 0;

            }
        } 
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the source of a trigger event that causes PACER_START/PACER_CLOCK to be
        /// enabled.
        /// </summary>
        public TriggerType TriggerType { 
            get { return a_firstPointTriggerType; }
            set {
                // A running subsystem cannot be reconfigured, so the AlreadyRunning check comes
                // before the capability check.
                if (!owner.IsConfigurable()) {
                    error.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(error, owner);
                }
                // For TTL edges, either the plain or the SV variant of the flag is enough. For
                // example, TTLPos is accepted when only SupportsSvPosExternalTTLTrigger is true.
                // Values outside these six cases are not checked here.
                if ((value == TriggerType.Software && !SupportsSoftwareTrigger) ||
                    (value == TriggerType.TTLPos && (!SupportsPosExternalTTLTrigger && !SupportsSvPosExternalTTLTrigger))||
                    (value == TriggerType.TTLNeg && (!SupportsNegExternalTTLTrigger && !SupportsSvNegExternalTTLTrigger)) ||
                    (value == TriggerType.DigitalEvent && !SupportsDigitalEventTrigger) ||
                    (value == TriggerType.ThresholdPos && !SupportsPosThresholdTrigger) ||
                    (value == TriggerType.ThresholdNeg && !SupportsNegThresholdTrigger))
                {
                    error.Code = ErrorCode.NotSupported;
                    error.PrependDetail = value.ToString();
                    throw new OlException(error, owner);
                }
                a_firstPointTriggerType = value;
                owner.deviceConfig.usTrigger = (ushort)a_firstPointTriggerType;
                // Returning the subsystem to Initialized marks that its configuration has changed
                // since the last configure.
                owner.state = SubsystemBase.States.Initialized;
            }
        }                          

        /// <summary>
        /// Gets or sets the source for a pre-scan trigger.
        /// </summary>
        public TriggerType PreTriggerSource { 
            get { return m_PreTriggerType; }
            set {
                if (!owner.IsConfigurable()) {
                    error.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(error, owner);
                }
                // Unlike TriggerType, the TTL checks here look only at the plain external flags,
                // so SV-only support leaves TTLPos and TTLNeg rejected as a pre-trigger source.
                if ((value == TriggerType.Software && !SupportsSoftwareTrigger) ||
                    (value == TriggerType.TTLPos && !SupportsPosExternalTTLTrigger) ||
                    (value == TriggerType.TTLNeg && !SupportsNegExternalTTLTrigger) ||
                    (value == TriggerType.DigitalEvent && !SupportsDigitalEventTrigger) ||
                    (value == TriggerType.ThresholdPos && !SupportsPosThresholdTrigger) ||
                    (value == TriggerType.ThresholdNeg && !SupportsNegThresholdTrigger))
                {
                    error.Code = ErrorCode.NotSupported;
                    error.PrependDetail = value.ToString();
                    throw new OlException(error, owner);
                }
                m_PreTriggerType = value;
                owner.deviceConfig.usPreTrigger = (ushort)m_PreTriggerType;
                owner.state = SubsystemBase.States.Initialized;
            }
        }

        /// <summary>
        /// Gets or sets the trigger level value for a Threshold trigger.
        /// </summary>
        public double Level { 
            get {
                // Reading the level requires threshold support in two forms, at least one
                // threshold flag and a non-empty channel list, and the setter repeats both checks.
                if (SupportsPosThresholdTrigger == false && SupportsNegThresholdTrigger == false) {
                    error.Code = ErrorCode.NotSupported;
                    error.PrependDetail = TriggerType.ThresholdNeg.ToString() + " or "
                        + TriggerType.ThresholdPos.ToString();
                    throw new OlException(error, owner);
                }
                if (this.m_SupportedThresholdTrigerChannels == null
                    || m_SupportedThresholdTrigerChannels.Length == 0) {
                    // This branch builds a local OlError that shadows the shared field, so the
                    // shared instance is left untouched.
                    OlError error = new OlError(ErrorCode.NotSupported);
                    error.PrependDetail = TriggerType.ThresholdNeg.ToString() + " or "
                        + TriggerType.ThresholdPos.ToString();
                    throw new OlException(error, owner);
                }
                return m_Level; 
            }
            set {
                if (!owner.IsConfigurable()) {
                    error.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(error, owner);
                }
                if (SupportsPosThresholdTrigger == false && SupportsNegThresholdTrigger == false) {
                    error.Code = ErrorCode.NotSupported;
                    error.PrependDetail = TriggerType.ThresholdNeg.ToString() + " or " +
                        TriggerType.ThresholdPos.ToString();
                    throw new OlException(error, owner);
                }
                if (this.m_SupportedThresholdTrigerChannels == null
                    || m_SupportedThresholdTrigerChannels.Length == 0) {
                    OlError error = new OlError(ErrorCode.NotSupported);
                    error.PrependDetail = TriggerType.ThresholdNeg.ToString() + " or " +
                        TriggerType.ThresholdPos.ToString();
                    throw new OlException(error, owner);
                }
                // The level is stored as given; no comparison with the threshold range fields
                // happens here.
                m_Level = value;
                owner.deviceConfigEx.startTrigLevel = m_Level;
            }
        }

        /// <summary>
        /// Gets the analog channels that can be specified to be a trigger channel for the Threshold trigger.
        /// </summary>
        public int[] SupportedThresholdTriggerChannels { 
            get {
                if (m_SupportedThresholdTrigerChannels == null || m_SupportedThresholdTrigerChannels.Length == 0) {
                    throw new OlException(new OlError(ErrorCode.NotSupported), owner);
                } 
                // Returns a copy, so callers cannot change the internal list that
                // ThresholdTriggerChannel validates against.
                int[] rv = new int[m_SupportedThresholdTrigerChannels.Length];
                m_SupportedThresholdTrigerChannels.CopyTo(rv,0);
                return rv;
            }
        }

        /// <summary>
        /// Gets or sets the Analog channel of the threshold trigger.
        /// </summary>
        public int ThresholdTriggerChannel { 
            get {
                if (this.m_SupportedThresholdTrigerChannels == null
                    || m_SupportedThresholdTrigerChannels.Length == 0) {
                    OlError error = new OlError(ErrorCode.NotSupported);
                    error.PrependDetail = TriggerType.ThresholdNeg.ToString() + " or "
                        + TriggerType.ThresholdPos.ToString();
                    throw new OlException(error, owner);
                }
                return m_ThresholdTrigerChannel;
            }
            set {
                if (!owner.IsConfigurable()) {
                    error.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(error, owner);
                }
                if (this.m_SupportedThresholdTrigerChannels == null
                    || m_SupportedThresholdTrigerChannels.Length == 0) {
                    OlError error = new OlError(ErrorCode.NotSupported);
                    error.PrependDetail = TriggerType.ThresholdNeg.ToString() + " or "
                        + TriggerType.ThresholdPos.ToString();
                    throw new OlException(error, owner);
                }
                // Linear search over the supported list. For example, with channels {0, 1},
                // setting 2 finds no match and throws InvalidValue.
                bool supported = false;
                for (int i = 0; i < m_SupportedThresholdTrigerChannels.Length; i++) {
                    if (value == m_SupportedThresholdTrigerChannels[i]) {
                        supported = true;
                        break;
                    }
                }
                if (supported == false) {
                    OlError error = new OlError(ErrorCode.InvalidValue);
                    throw new OlException(error, owner);
                }
                m_ThresholdTrigerChannel = value;
                // The channel is narrowed to ushort for the device configuration structure.
                owner.deviceConfigEx.startTrigThresholdTriggerSource = (ushort)m_ThresholdTrigerChannel;
            }
        }

        /// <summary>
        /// Gets whether a software trigger is supported.
        /// </summary>
        public bool SupportsSoftwareTrigger {
            get { return m_SupportsSoftwareTrigger; }
        }

        /// <summary>
        /// Gets whether a positive external TTL trigger is supported.
        /// </summary>
        public bool SupportsPosExternalTTLTrigger {
            get { return m_SupportsPosExternalTTLTrigger; }
        }

        /// <summary>
        /// Gets whether a negative external TTL trigger is supported.
        /// </summary>
        public bool SupportsNegExternalTTLTrigger {
            get { return m_SupportsNegExternalTTLTrigger; }
        }

        /// <summary>
        /// Gets whether a positive SV external TTL trigger is supported.
        /// </summary>
        public bool SupportsSvPosExternalTTLTrigger {
            get { return m_SupportsSvPosExternalTTLTrigger; }
        }

        /// <summary>
        /// Gets whether a negative SV external TTL trigger is supported.
        /// </summary>
        public bool SupportsSvNegExternalTTLTrigger {
            get { return m_SupportsSvNegExternalTTLTrigger; }
        }

        /// <summary>
        /// Gets whether a positive threshold trigger is supported.
        /// </summary>
        public bool SupportsPosThresholdTrigger {
            get { return m_SupportsPosThresholdTrigger; }
        }

        /// <summary>
        /// Gets whether a negative threshold trigger is supported.
        /// </summary>
        public bool SupportsNegThresholdTrigger {
            get { return m_SupportsNegThresholdTrigger; }
        }

        /// <summary>
        /// Gets whether a digital event trigger is supported.
        /// </summary>
        public bool SupportsDigitalEventTrigger {
            get { return m_SupportsDigitalEventTrigger; }
        }
        #endregion Properties

        #region Internal Methods
        /// <summary>
        /// Reads each trigger capability from the session's current table, then fills the threshold
        /// voltage range when a threshold trigger is supported. The range is read from the analog
        /// output table.
        /// </summary>
        internal void LoadCapabilities(DriverSession dmi) {
            dmi.ReadIndexFlag(RegisterAddress.Register16, ref m_SupportsSoftwareTrigger);
            int supports = 0;
            // The negative TTL capability comes from an integer value rather than a flag; any
            // value above zero counts as supported.
            dmi.ReadIndexValue(RegisterAddress.Register9, ref supports);
            m_SupportsNegExternalTTLTrigger = supports > 0 ? true : false;
            dmi.ReadIndexFlag(RegisterAddress.Register17, ref m_SupportsPosExternalTTLTrigger);
            dmi.ReadIndexFlag(RegisterAddress.Register18, ref m_SupportsPosThresholdTrigger);
            dmi.ReadIndexFlag(RegisterAddress.Register19, ref m_SupportsNegThresholdTrigger);
            dmi.ReadIndexFlag(RegisterAddress.Register21, ref m_SupportsDigitalEventTrigger);
            // The SV TTL flags and the threshold channel list are keyed by board serial, subsystem
            // type and element. They are assigned through out parameters.
            dmi.TryReadBool((uint)owner.Device.BoardSerial, owner.SubsystemType, owner.Element,
                ChannelIndex.Channel16, out m_SupportsSvPosExternalTTLTrigger);
            dmi.TryReadBool((uint)owner.Device.BoardSerial, owner.SubsystemType, owner.Element,
                ChannelIndex.Channel17, out m_SupportsSvNegExternalTTLTrigger);
            dmi.TryReadIntArray((uint)owner.Device.BoardSerial, owner.SubsystemType, owner.Element,
                ChannelIndex.Channel35, out m_SupportedThresholdTrigerChannels);
            // The range is only needed for threshold triggers, and it requires at least one analog
            // output element on the device.
            if (m_SupportsPosThresholdTrigger || m_SupportsNegThresholdTrigger) {
                int analogOutputs = owner.Device.GetNumSubsystemElements(SubsystemType.AnalogOutput);
                if (analogOutputs > 0) {
                    // A second session is opened on a table derived from the driver name and
                    // disposed by the using block once the range is read.
                    using (DriverSession dmcx = new DriverSession(
                        owner.Device.DriverName + StringTable.ReadString(549))) {
                        // Uses the last analog output element. For example, with 2 elements it
                        // loads element 1.
                        dmcx.LoadTableLayout((uint)owner.Device.BoardSerial, owner.Device.DeviceName, SubsystemType.AnalogOutput, (analogOutputs - 1));
                        int count = 0;
                        dmcx.ReadIndexValue(RegisterAddress.Register5, ref count);
                        double[] max = new double[count];
                        double[] min = new double[count];
                        // Fills min and max pairwise for count entries, but only the first pair
                        // sets the range, so count must be at least one for min[0] and max[0] to
                        // exist.
                        dmcx.CopySeriesPair(ref min, ref max, count);
                        m_TriggerThresholdLow = min[0];
                        m_TriggerThresholdHigh = max[0];
                    }
                }
            }
        }
        #endregion Internal Methods
    }
}
