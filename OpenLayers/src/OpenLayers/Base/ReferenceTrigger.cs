using System;
using Acquisition;
namespace OpenLayers.Base
{
	/// <summary>
	/// Represents the reference trigger for a subsystem.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class is part of the base class library and should not
	/// be instantiated directly. You access this class through the
	/// <b>ReferenceTrigger</b> property. For example:
	/// <code>
	/// aiSubsystem.ReferenceTrigger.TriggerType = ReferenceTriggerType.DigitalEvent;
	/// </code>
	/// </para>
	/// </remarks>
	public sealed class ReferenceTrigger
	{
		/// <summary>
		/// An on/off state used internally.
		/// </summary>
		internal enum SwitchState
		{
			/// <summary>
			/// Off.
			/// </summary>
			Off		= 0,
			/// <summary>
			/// On.
			/// </summary>
			On		= 1,
		}

		#region Instance variables
		/// <summary>
		/// Owning subsystem. Every setter writes into its deviceConfigEx, so it must be set
		/// before any property is used. The constructor sets it through Initialize_.
		/// </summary>
		private SubsystemBase	owningSSPtr = null;
		/// <summary>
		/// Starts as None. Only the TriggerType setter changes it, after the capability check.
		/// </summary>
		private ReferenceTriggerType	triggerType = ReferenceTriggerType.None;
		private double	level = 0.0;
		/// <summary>
		/// Filled by LoadCapabilities. When null or empty, Level, ThresholdTriggerChannel and
		/// SupportedThresholdTriggerChannels all throw NotSupported, even if a threshold capability
		/// flag is true.
		/// </summary>
		private int[]	supportedThresholdTriggerChannels = null;
		/// <summary>
		/// Defaults to channel 0, matching the threshold source that ApplyDefaults writes to the
		/// driver parameters.
		/// </summary>
		private int	thresholdTriggerChannel = 0;
		private int	postTriggerScanCount = 0;

		// Capabilities flags
		private bool	supportsPostTriggerScanCount = false;
		/// <summary>
		/// Capability flags stay false until LoadCapabilities overwrites them. The TriggerType
		/// setter rejects any type whose flag is false.
		/// </summary>
		private bool	supportsPosExternalTTLTrigger = false;
		private bool	supportsNegExternalTTLTrigger = false;
		private bool	supportsPosThresholdTrigger = false;
		private bool	supportsNegThresholdTrigger = false;
		private bool	supportsDigitalEventTrigger = false;
		private bool	supportsSyncBusTrigger = false;

		/// <summary>
		/// System range. ApplyDefaults sets it to -10..10 for one driver, and LoadCapabilities
		/// takes it from the first analog output range. Otherwise it stays 0..0.
		/// </summary>
		private double	userDefinedMinimumSystemRange = 0.0;
		private double	userDefinedMaximumSystemRange = 0.0;

		// Exception support
		private OlError	ebInfo = new OlError(ErrorCode.NoError);
		#endregion

		#region Constructor
		/// <summary>
		/// Instances are created only by the owning subsystem, because the constructor is internal.
		/// </summary>
		internal ReferenceTrigger(SubsystemBase s)
		{
			Initialize_(s);
		}
		#endregion

		#region Initialize Method
		private void Initialize_(SubsystemBase s)
		{
			this.owningSSPtr = s;
			this.triggerType = ReferenceTriggerType.None;
		}
		#endregion

        /// <summary>
        /// Writes the stop-trigger defaults into the driver parameters and resets the threshold
        /// source to channel 0. The system range is changed only for the driver matched here; for
        /// other drivers it keeps its previous value.
        /// </summary>
        internal void ApplyDefaults()
        {
            owningSSPtr.deviceConfigEx.stopTriggerTriggerType = 300;
            owningSSPtr.deviceConfigEx.stopTrigThresholdTriggerSource = (ushort)0;
            if (owningSSPtr.Device.DriverName == StringTable.ReadString(5336))
            {
                userDefinedMaximumSystemRange = 10.0;
                userDefinedMinimumSystemRange = -10.0;
            }
        }

        /// <summary>
        /// Indicates the type of reference trigger that is used for this subsystem.
        /// </summary>
        /// <value>
        /// <see cref="ReferenceTriggerType"/>
        /// </value>
        /// <remarks>
        ///  <para>
        ///  The default value is <see cref="ReferenceTriggerType.None"/>.
        /// </para>
        /// </remarks>
        public ReferenceTriggerType TriggerType
        {
            get
            {
                return (triggerType);
            }
            set
            {
                if (!owningSSPtr.IsConfigurable())
                {
                    ebInfo.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(ebInfo, owningSSPtr);
                }
                // Each type is checked against its own capability flag. None, and any type not
                // listed here, passes without a check.
                if ((value == ReferenceTriggerType.TTLPos && !SupportsPosExternalTTLTrigger)
                    || (value == ReferenceTriggerType.TTLNeg && !SupportsNegExternalTTLTrigger)
                    || (value == ReferenceTriggerType.DigitalEvent && !SupportsDigitalEventTrigger)
                    || (value == ReferenceTriggerType.ThresholdPos && !SupportsPosThresholdTrigger)
                    || (value == ReferenceTriggerType.ThresholdNeg && !SupportsNegThresholdTrigger)
                    || (value == ReferenceTriggerType.SyncBus && !SupportsSyncBusTrigger))
                {
                    ebInfo.Code = ErrorCode.NotSupported;
                    // The rejected type name is put in front of the error detail so the message
                    // says which type failed.
                    ebInfo.PrependDetail = value.ToString();
                    throw new OlException(ebInfo, owningSSPtr);
                }

                triggerType  = value;

                // The driver parameter holds the numeric enum value, cast to ushort.
                owningSSPtr.deviceConfigEx.stopTriggerTriggerType = (ushort)triggerType;
                // Changing the trigger type sets the subsystem's state back to Initialized, so it
                // has to be configured again before a start.
                owningSSPtr.state = SubsystemBase.States.Initialized;
            }
        }

        /// <summary>
        /// Gets or sets a voltage level associated with a level-based configuration
        /// of a threshold reference trigger or a TTL reference trigger.
        /// </summary>
        /// <exception cref="OlException">
        /// <list type="table">
        /// <listheader>
        /// <term><see cref="ErrorCode"/></term>
        /// <description>Meaning</description>
        /// </listheader>
        /// <item>
        /// <term><see cref="ErrorCode.NotSupported"/></term>
        /// <description>Both <see cref="ReferenceTriggerType.ThresholdNeg"/>
        /// and <see cref="ReferenceTriggerType.ThresholdPos"/> are not supported
        /// by this measurement device</description>
        /// </item>
        /// <item>
        /// <term><see cref="ErrorCode.AlreadyRunning"/></term>
        /// <description>The subsystem is already running when this property is being
        /// set</description>
        /// </item>
        /// </list>
        /// For an explanation of the exception object see <see cref="OlException"/> and
        /// <see cref="OlError"/>.
        /// </exception>
        /// <remarks>
        /// If the level is set and one of the following reference trigger types
        /// is used, this value is ignored:
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// <see cref="ReferenceTriggerType.None"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="ReferenceTriggerType.TTLNeg"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="ReferenceTriggerType.TTLPos"/>
        /// </description>
        /// </item>
        /// </list>
        /// </remarks>
        public double Level
        {
            get
            {
                // Throws only when both threshold directions are unsupported; supporting one
                // direction is enough to reach the level.
                if (!SupportsPosThresholdTrigger)
                {
                    if (!SupportsNegThresholdTrigger)
                    {
                        ebInfo.Code = ErrorCode.NotSupported;
                        ebInfo.PrependDetail = ReferenceTriggerType.ThresholdNeg.ToString()
                            + StringTable.ReadString(5351) + ReferenceTriggerType.ThresholdPos.ToString();
                        throw new OlException(ebInfo, owningSSPtr);
                    }
                }

                // Second gate: a threshold flag alone is not enough. Without any threshold
                // channels the level is reported as NotSupported.
                if (supportedThresholdTriggerChannels == null || supportedThresholdTriggerChannels.Length == 0)
                {
                    OlError	ebInfo = new OlError(ErrorCode.NotSupported);
                    ebInfo.PrependDetail = ReferenceTriggerType.ThresholdNeg.ToString()
                        + StringTable.ReadString(5351) + ReferenceTriggerType.ThresholdPos.ToString();
                    throw new OlException(ebInfo, owningSSPtr);
                }
                return(level);
            }
            set
            {
                if (!owningSSPtr.IsConfigurable())
                {
                    ebInfo.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(ebInfo, owningSSPtr);
                }

                // Same two-step gate as the getter, so reading and writing fail under the same
                // conditions.
                if (!SupportsPosThresholdTrigger)
                {
                    if (!SupportsNegThresholdTrigger)
                    {
                        ebInfo.Code = ErrorCode.NotSupported;
                        ebInfo.PrependDetail = ReferenceTriggerType.ThresholdNeg.ToString()
                            + StringTable.ReadString(5351) + ReferenceTriggerType.ThresholdPos.ToString();
                        throw new OlException(ebInfo, owningSSPtr);
                    }
                }

                if (supportedThresholdTriggerChannels == null || supportedThresholdTriggerChannels.Length == 0)
                {
                    OlError	ebInfo = new OlError(ErrorCode.NotSupported);
                    ebInfo.PrependDetail = ReferenceTriggerType.ThresholdNeg.ToString()
                        + StringTable.ReadString(5351) + ReferenceTriggerType.ThresholdPos.ToString();
                    throw new OlException(ebInfo, owningSSPtr);
                }

                // The value is stored without comparing it to the system range fields.
                level = value;
                // The driver receives the level straight away. It only has an effect when a
                // threshold trigger type is selected.
                owningSSPtr.deviceConfigEx.stoptTrigLevel = level;
            }
        }

        /// <summary>
        /// Gets a list of the thershold reference trigger channels supported by
        /// the measurement device.
        /// </summary>
        /// <exception cref="OlException">
        /// <list type="table">
        /// <listheader>
        /// <term><see cref="ErrorCode"/></term>
        /// <description>Meaning</description>
        /// </listheader>
        /// <item>
        /// <term><see cref="ErrorCode.NotSupported"/></term>
        /// <description>Both <see cref="ReferenceTriggerType.ThresholdNeg"/>
        /// and <see cref="ReferenceTriggerType.ThresholdPos"/> are not supported
        /// by this measurement device</description>
        /// </item>
        /// </list>
        /// For an explanation of the exception object see <see cref="OlException"/> and
        /// <see cref="OlError"/>.
        /// </exception>
        /// <value>
        /// An array of integers that represent the reference trigger channels that
        /// are supported. If no threshold trigger types (<see cref="ReferenceTriggerType.ThresholdNeg"/>
        /// or <see cref="ReferenceTriggerType.ThresholdPos"/>) are supported, an
        /// exception is thrown.  You have to check to see if the trigger type
        /// is supported before using this property. You can also check the 'Length' of the
        /// array before indexing.
        /// </value>
        public int[]	SupportedThresholdTriggerChannels
        {
            get
            {
                // Unlike Level, this getter checks only the channel list, not the capability
                // flags, and throws NotSupported with no detail text.
                if (supportedThresholdTriggerChannels == null || supportedThresholdTriggerChannels.Length == 0)
                {
                    throw new OlException(new OlError(ErrorCode.NotSupported), owningSSPtr);
                }
                // Returns a copy, so callers cannot change the internal list through the returned
                // array.
                int[]	channels = new int[supportedThresholdTriggerChannels.Length];
                supportedThresholdTriggerChannels.CopyTo(channels, 0);
                return(channels);
            }
        }

        /// <summary>
        /// Gets or sets the trigger channel to use for the threshold level comparison.
        /// </summary>
        /// <value>
        /// An integer value that represents a valid threshold trigger channel from
        /// the list of supported channels.
        /// </value>
        /// <exception cref="OlException">
        /// <list type="table">
        /// <listheader>
        /// <term><see cref="ErrorCode"/></term>
        /// <description>Meaning</description>
        /// </listheader>
        /// <item>
        /// <term><see cref="ErrorCode.NotSupported"/></term>
        /// <description>Both <see cref="ReferenceTriggerType.ThresholdNeg"/>
        /// and <see cref="ReferenceTriggerType.ThresholdPos"/> are not supported
        /// by this measurement device</description>
        /// </item>
        /// <item>
        /// <term><see cref="ErrorCode.AlreadyRunning"/></term>
        /// <description>The subsystem is already running</description>
        /// </item>
        /// <item>
        /// <term><see cref="ErrorCode.InvalidValue"/></term>
        /// <description>The value chosen is not available
        /// </description>
        /// </item>
        /// </list>
        /// For an explanation of the exception object see <see cref="OlException"/> and
        /// <see cref="OlError"/>.
        /// </exception>
        /// <remarks>
        /// <para>
        /// If this property is set and one of the following reference trigger types
        /// is used, this value is ignored:
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// <see cref="ReferenceTriggerType.None"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="ReferenceTriggerType.TTLNeg"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="ReferenceTriggerType.TTLPos"/>
        /// </description>
        /// </item>
        /// </list>
        /// </para>
        /// </remarks>
        public int	ThresholdTriggerChannel
        {
            get
            {
                if (supportedThresholdTriggerChannels == null || supportedThresholdTriggerChannels.Length == 0)
                {
                    OlError	ebInfo = new OlError(ErrorCode.NotSupported);
                    ebInfo.PrependDetail = ReferenceTriggerType.ThresholdNeg.ToString()
                        + StringTable.ReadString(5351) + ReferenceTriggerType.ThresholdPos.ToString();
                    throw new OlException(ebInfo, owningSSPtr);
                }
                return(thresholdTriggerChannel);
            }
            set
            {
                if (!owningSSPtr.IsConfigurable())
                {
                    ebInfo.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(ebInfo, owningSSPtr);
                }

                if (supportedThresholdTriggerChannels == null || supportedThresholdTriggerChannels.Length == 0)
                {
                    OlError	ebInfo = new OlError(ErrorCode.NotSupported);
                    ebInfo.PrependDetail = ReferenceTriggerType.ThresholdNeg.ToString()
                        + StringTable.ReadString(5351) + ReferenceTriggerType.ThresholdPos.ToString();
                    throw new OlException(ebInfo, owningSSPtr);
                }

                // Linear search of the supported list. Duplicates in the list do no harm, because
                // the first match ends the loop.
                bool	found = false;
                for (int i = 0; i < supportedThresholdTriggerChannels.Length; i++)
                {
                    if (value == supportedThresholdTriggerChannels[i])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // A channel that is not in the supported list throws InvalidValue and leaves
                    // the current channel unchanged.
                    OlError	ebInfo = new OlError(ErrorCode.InvalidValue);
                    throw new OlException(ebInfo, owningSSPtr);
                }

                thresholdTriggerChannel = value;
                // Only values found in the supported list reach this cast to ushort.
                owningSSPtr.deviceConfigEx.stopTrigThresholdTriggerSource = (ushort)thresholdTriggerChannel;
            }
        }

        /// <summary>
        /// Gets or sets the post trigger scan count.
        /// </summary>
        /// <value>
        /// Indicates the number of scans acquired after the reference trigger is received.
        /// </value>
        /// <exception cref="OlException">
        /// <list type="table">
        /// <listheader>
        /// <term><see cref="ErrorCode"/></term>
        /// <description>Meaning</description>
        /// </listheader>
        /// <item>
        /// <term><see cref="ErrorCode.AlreadyRunning"/></term>
        /// <description>This property was set while the subsystem is already running</description>
        /// </item>
        /// </list>
        /// For an explanation of the exception object see <see cref="OlException"/> and
        /// <see cref="OlError"/>.
        /// </exception>
        /// <remarks>
        /// This property is ignored if <see cref="TriggerType"/> is
        /// <see cref="ReferenceTriggerType.None"/>. See <see cref="SupportsPostTriggerScanCount"/>
        /// to determine if the measurement device supports this property.
        /// </remarks>
        public int PostTriggerScanCount
        {
            get
            {
                return (postTriggerScanCount);
            }
            set
            {
                if (!owningSSPtr.IsConfigurable())
                {
                    ebInfo.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(ebInfo, owningSSPtr);
                }

                // Stored as given, with no range or capability check. The driver receives it even
                // when SupportsPostTriggerScanCount is false.
                postTriggerScanCount  = value;
                owningSSPtr.deviceConfigEx.stopTrigPostTriggerScanCount = postTriggerScanCount;
            }
        }

        /// <summary>
        /// Loads the reference trigger capabilities of the device.
        /// </summary>
        /// <param name="rtd">The driver session used to query the device.</param>
        internal void LoadCapabilities(DriverSession rtd)
		{
			// Positive external TTL Trigger Support
			rtd.TryReadBool((uint)owningSSPtr.Device.BoardSerial,
                owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel29, out supportsPosExternalTTLTrigger);
				
			// Negative external TTL Trigger Support
			rtd.TryReadBool((uint)owningSSPtr.Device.BoardSerial,
                owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel30, out supportsNegExternalTTLTrigger);

			// Does the device support positive level based triggering?
			rtd.TryReadBool((uint)owningSSPtr.Device.BoardSerial,
                owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel31, out supportsPosThresholdTrigger);

			// Does the device support negative level based triggering?
			rtd.TryReadBool((uint)owningSSPtr.Device.BoardSerial,
				owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel32, out supportsNegThresholdTrigger);

			// Post trigger scan count support
			rtd.TryReadBool((uint)owningSSPtr.Device.BoardSerial,
                owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel34, out supportsPostTriggerScanCount);

			// Threshold channel list. The out parameter replaces any earlier array and may leave
			// it null or empty, which disables the threshold members.
			rtd.TryReadIntArray((uint)owningSSPtr.Device.BoardSerial,
                owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel33, out supportedThresholdTriggerChannels);

			// Does the device have a trigger bus connector?
			rtd.TryReadBool((uint)owningSSPtr.Device.BoardSerial,
                owningSSPtr.SubsystemType, owningSSPtr.Element, 
				ChannelIndex.Channel43, out supportsSyncBusTrigger);

            // Threshold triggers need the system range, taken from the analog output ranges
            if (supportsPosThresholdTrigger || supportsNegThresholdTrigger)
            {
                // The system range comes from the analog output subsystem. With no analog output
                // elements, the range keeps whatever ApplyDefaults set.
                int numOfSSElements = owningSSPtr.Device.GetNumSubsystemElements(SubsystemType.AnalogOutput);
                if (numOfSSElements > 0)
                {
                    // This separate session is disposed at the end of the using block, even if a
                    // range query throws.
                    using (DriverSession dmx = new DriverSession(owningSSPtr.Device.DriverName + StringTable.ReadString(549)))
                    {
                        // Queries the last analog output element, whose index is the element count
                        // minus one.
                        dmx.LoadTableLayout((uint)owningSSPtr.Device.BoardSerial, owningSSPtr.Device.DeviceName, SubsystemType.AnalogOutput, (numOfSSElements - 1));
                        int numOfDevRanges = 0;
                        dmx.ReadIndexValue(RegisterAddress.Register5, ref numOfDevRanges);
                        double[] maxRange = new double[numOfDevRanges];
                        double[] minRange = new double[numOfDevRanges];
                        // The arrays are sized from the reported count. Reading index 0 below
                        // requires at least one range; otherwise it throws
                        // IndexOutOfRangeException.
                        dmx.CopySeriesPair(ref minRange, ref maxRange, numOfDevRanges);
                        // Only the first reported range is kept as the system range.
                        userDefinedMinimumSystemRange = minRange[0];
                        userDefinedMaximumSystemRange = maxRange[0];
                    }
                }
            }
        }
        #region Capability properties

        public bool SupportsPostTriggerScanCount
        {
            get
            {
                return (supportsPostTriggerScanCount);
            }
        }

        public bool SupportsPosExternalTTLTrigger
        {
            get
            {
                return (supportsPosExternalTTLTrigger);
            }
        }

        public bool SupportsNegExternalTTLTrigger
        {
            get
            {
                return (supportsNegExternalTTLTrigger);
            }
        }

        /// <summary>
        /// Gets a value indicating whether positive threshold reference triggers are supported.
        /// </summary>
        /// <value>
        /// True if this subsystem supports the level-based reference trigger otherwise false.
        /// </value>
        /// <remarks>
        /// <para>
        /// This property allows you to determine if this subsystem supports a
        /// positive threshold reference trigger. If this property returns false, setting
        /// the trigger type to <see cref="ReferenceTriggerType.ThresholdPos"/> will
        /// result in an exception.
        /// </para>
        /// <para>
        /// The <see cref="Level"/> is used to configure positive threshold reference triggering.
        /// </para>
        /// </remarks>
        /// <seealso cref="Level"/>
        public bool SupportsPosThresholdTrigger
        {
            get
            {
                return (supportsPosThresholdTrigger);
            }
        }

        /// <summary>
        /// Gets a value indicating whether negative threshold reference triggers are supported.
        /// </summary>
        /// <value>
        /// True if this subsystem supports the level-based reference trigger otherwise false.
        /// </value>
        /// <remarks>
        /// <para>
        /// This property allows you to determine if this subsystem supports a
        /// negative threshold reference trigger. If this property returns false, setting
        /// the trigger type to <see cref="ReferenceTriggerType.ThresholdNeg"/> will
        /// result in an exception.
        /// </para>
        /// <para>
        /// The <see cref="Level"/> is used to configure negative threshold reference triggering.
        /// </para>
        /// </remarks>
        /// <seealso cref="Level"/>
        public bool SupportsNegThresholdTrigger
        {
            get
            {
                return (supportsNegThresholdTrigger);
            }
        }

        /// <summary>
        /// Gets a value indicating whether digital event reference triggers are supported.
        /// </summary>
        /// <value>
        /// True if this subsystem supports the digital event reference trigger otherwise false.
        /// </value>
        /// <remarks>
        /// This property allows you to determine if this subsystem supports a
        /// digital event reference trigger. If this property returns false, setting
        /// the trigger type to <see cref="ReferenceTriggerType.DigitalEvent"/> will
        /// result in an exception.
        /// </remarks>
        /// <seealso cref="Level"/>
        public bool SupportsDigitalEventTrigger
        {
            get
            {
                return (supportsDigitalEventTrigger);
            }
        }

        public bool SupportsSyncBusTrigger
        {
            get
            {
                return (supportsSyncBusTrigger);
            }
        }

        #endregion

    }
}
