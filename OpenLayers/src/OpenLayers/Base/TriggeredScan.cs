/*
 * Holds the triggered-scan settings of one analog input subsystem and writes each accepted value
 * straight into that subsystem's deviceConfig. Each setter checks the request against the
 * subsystem, its Trigger object or limits cached here. On failure it throws an OlException built
 * from one reused OlError. SyncState loads those limits and support flags from a DriverSession.
 * Until it runs they keep their defaults, so MultiScanCount rejects any positive count and
 * RetriggerFrequency throws NotSupported.
 */
namespace OpenLayers.Base
{
	#region Using directives

	using System;
	using Acquisition;


	#endregion

	public sealed class TriggeredScan
	{
		private AnalogInputSubsystem aiSubsystem;
		private bool enabled;
		private short multiScanCount;
		private TriggerType retriggerSource;
		private double retriggerFrequency;
		private ushort maxMultiScanCount;
		private double minRetriggerFreq;
		private double maxRetriggerFreq;
		private bool supportsRetriggerFreq;
		private bool supportsNegExtTTLTrigger;
		private bool supportsPosExtTTLTrigger;

		/// <summary>
		/// Shared by every setter: its Code, and sometimes its detail, is overwritten just before
		/// each throw, so every exception from this object carries this same instance.
		/// </summary>
		private OlError err = new OlError(ErrorCode.NoError);

		//internal constructor
		internal TriggeredScan(AnalogInputSubsystem aiSubsystem)
		{
			this.aiSubsystem = aiSubsystem;

			// The object starts disabled, but deviceConfig.bTrigScan is written only by the
			// Enabled setter, not here.
			this.enabled = false;
		}

		public bool Enabled
		{
			get 
			{  
				return this.enabled; 
			}
			set 
			{
				// Only enabling needs triggered-scan support; disabling skips this check but must
				// still pass the configurable check below.
				if (value == true)
				{
					if (!aiSubsystem.SupportsTriggeredScan)
					{
						err.Code = ErrorCode.NotSupported;
						err.PrependDetail = ResourceStrings.ERRMSG_NOTSUPPORTED + value;
						throw new OlException(err, aiSubsystem);
					}
				}

				// The setter throws AlreadyRunning when IsConfigurable returns false, and only
				// proceeds when it returns true.
				if (!aiSubsystem.IsConfigurable())
				{
					err.Code = ErrorCode.AlreadyRunning;
					throw new OlException(err, aiSubsystem);
				}

				this.enabled = value;
				aiSubsystem.deviceConfig.bTrigScan = this.enabled;
			}
		}

		public short MultiScanCount
		{
			get 
			{  
				return this.multiScanCount; 
			}
			set 
			{
				// Only the upper bound is checked: a negative value passes, and the ushort cast
				// below stores it modulo 65536, so -1 is written as 65535.
				if (value > MaxMultiScanCount)
				{
					err.Code = ErrorCode.BadMultiScanCount;
					err.PrependDetail = ResourceStrings.ERRMSG_BADMULTISCANCOUNT + value;

					throw new OlException(err, aiSubsystem);
				}

				this.multiScanCount = value;

				aiSubsystem.deviceConfig.usCount = (ushort)this.multiScanCount;
			}
		}

		public TriggerType RetriggerSource
		{
			get 
			{  
				return this.retriggerSource; 
			}
			set 
			{  
				if (!aiSubsystem.IsConfigurable())
				{
					err.Code = ErrorCode.AlreadyRunning;
					throw new OlException(err, aiSubsystem);
				}

				// A source is rejected only when it is one of these six types and the subsystem's
				// Trigger reports no support for it; any other TriggerType value passes unchecked.
				if (((value.CompareTo(TriggerType.Software) == 0) && (!aiSubsystem.Trigger.SupportsSoftwareTrigger))
					|| ((value.CompareTo(TriggerType.TTLPos) == 0) && (!aiSubsystem.Trigger.SupportsPosExternalTTLTrigger))
					|| ((value.CompareTo(TriggerType.TTLNeg) == 0) && (!aiSubsystem.Trigger.SupportsNegExternalTTLTrigger))
					|| ((value.CompareTo(TriggerType.DigitalEvent) == 0) && (!aiSubsystem.Trigger.SupportsDigitalEventTrigger))
					|| ((value.CompareTo(TriggerType.ThresholdPos) == 0) && (!aiSubsystem.Trigger.SupportsPosThresholdTrigger))
					|| (value.CompareTo(TriggerType.ThresholdNeg) == 0) && (!aiSubsystem.Trigger.SupportsNegThresholdTrigger))
				{
					err.Code = ErrorCode.BadRetriggerSource;
					err.PrependDetail = ResourceStrings.ERRMSG_BADTRIGGERSOURCE + value;
					throw new OlException(err, aiSubsystem);
				}

				this.retriggerSource = value;
				aiSubsystem.deviceConfig.usRetrigger = (ushort)this.retriggerSource;
			}
		}

		public double RetriggerFrequency
		{
			get 
			{  
				return this.retriggerFrequency; 
			}
			set 
			{  
				if (!aiSubsystem.IsConfigurable())
				{
					err.Code = ErrorCode.AlreadyRunning;
					throw new OlException(err, aiSubsystem);
				}

				if (!IsRetriggerSupported)
				{
					err.Code = ErrorCode.NotSupported;
					err.PrependDetail = ResourceStrings.ERRMSG_RETRIGGERFREQNOTSUPPORTED;
					throw new OlException(err, aiSubsystem);
				}

				// Out-of-range requests are clamped, not rejected: with limits 1 and 1000, a
				// request of 5000 stores 1000 and one of 0.2 stores 1.
				if (value < minRetriggerFreq)
				{
					this.retriggerFrequency = minRetriggerFreq;
				}
				else if (value > maxRetriggerFreq)
				{
					this.retriggerFrequency = maxRetriggerFreq;
				}
				else
				{
					this.retriggerFrequency = value;
				}
				
				// Both config fields are set from the same clamped value, one as a float and one
				// filled by reference through SplitDouble.
				aiSubsystem.deviceConfig.ulRetriggerFrequency.FloatValue = (float) this.retriggerFrequency;
				ValueConverter.SplitDouble(this.retriggerFrequency, ref aiSubsystem.deviceConfig.liRetriggerFrequency);
			}
		}

		//
		// Internal methods
		//

		internal void SyncState(DriverSession session)
		{
			// Fills the cached limits and support flags that the setters and the public limit
			// properties read; call it before relying on any of them.
			session.GetSampleValue(MonthOfYear.Month3, ref this.minRetriggerFreq);
			session.GetSampleValue(MonthOfYear.Month2, ref this.maxRetriggerFreq);
			session.ReadIndexUShort(RegisterAddress.Register76, ref this.maxMultiScanCount);
			session.ReadIndexFlag(RegisterAddress.Register74, ref this.supportsRetriggerFreq);
			session.ReadIndexFlag(RegisterAddress.Register75, ref this.supportsNegExtTTLTrigger);
			session.ReadIndexFlag(RegisterAddress.Register80, ref this.supportsPosExtTTLTrigger);
		}
		
		public short MaxMultiScanCount
		{
			get
			{
				// The stored ushort is cast to short, so a device limit above 32767 reads back
				// negative, e.g. 40000 becomes -25536, and MultiScanCount then rejects every
				// non-negative count.
				return (short)maxMultiScanCount;
			}
		}

		public double MinRetriggerFreq
		{
			get
			{
				return minRetriggerFreq;
			}
		}

		public double MaxRetriggerFreq
		{
			get
			{
				return maxRetriggerFreq;
			}
		}

		internal bool IsRetriggerSupported
		{
			get
			{
				return supportsRetriggerFreq;
			}
		}
		private bool SupportsNegExtTTLTrigger
		{
			get
			{
				return supportsNegExtTTLTrigger;
			}
		}
		private bool SupportsPosExtTTLTrigger
		{
			get
			{
				return supportsPosExtTTLTrigger;
			}
		}
	}
}
