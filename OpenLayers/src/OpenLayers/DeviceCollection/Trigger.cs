using System;
using System.Collections;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Controls the start trigger for the subsystem.
	/// </summary>
	public sealed class Trigger
	{
		private SubsystemBase m_owner;
		private OpenLayers.Base.Trigger m_trigger;
		private int[] m_triggerChans;
		OlError m_error = new OlError(ErrorCode.NoError);

		internal Trigger(SubsystemBase owner)
		{
			m_owner = owner;

			// All settings in this class go through the master board's trigger. The other boards
			// are slaves and start with the master over the sync bus.
			m_trigger = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[
				m_owner.Device.MasterIndex]).Trigger;

			// The channel list is cached once; SupportedThresholdTriggerChannels reports the state
			// at construction time.
			this.CacheSupportedChannels();
		}

		#region Properties

		/// <summary>
		/// Gets or sets the source of the trigger event that starts the acquisition.
		/// </summary>
		/// <remarks>
		/// Only the master device is set; the other devices follow it over the sync bus.
		/// </remarks>
		public TriggerType TriggerType
		{
			get
			{
				return (TriggerType) m_trigger.TriggerType;
			}
			set
			{
				try
				{
					m_trigger.TriggerType = (OpenLayers.Base.TriggerType) value;
				}
				catch (OpenLayers.Base.OlException oe)
				{
					throw new OlException(new OlError((ErrorCode) oe.ErrorCode), m_owner);
				}
			}
		}

		/// <summary>
		/// Gets or sets the level for Threshold Triggers.
		/// </summary>
		public double Level
		{
			get
			{
				try
				{
					return m_trigger.Level;
				}
				catch (OpenLayers.Base.OlException daqe)
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode), m_owner);
				}
			}
			set
			{
				try
				{
					m_trigger.Level = value;
				}
				catch (OpenLayers.Base.OlException daqe)
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode), m_owner);
				}
			}
		}

		/// <summary>
		/// Gets an array of virtual channel offsets (Relative to device collection index) with threshold trigger support.
		/// </summary>
		public int[] SupportedThresholdTriggerChannels
		{
			get
			{
				// An empty cache is reported as NotSupported.
				if (m_triggerChans == null || m_triggerChans.Length == 0)
				{
					throw new OlException(new OlError(ErrorCode.NotSupported), m_owner);
				}

				// A copy is returned so callers cannot change the cache.
				int[] triggerChans = new int[m_triggerChans.Length];
				m_triggerChans.CopyTo(triggerChans, 0);

				return triggerChans;
			}
		}

		/// <summary>
		/// Gets or sets the channel to use for threshold triggers (by offset).
		/// </summary>
		public int ThresholdTriggerChannel
		{
			get
			{
				try
				{
					int thresholdChannel = m_trigger.ThresholdTriggerChannel;
					// Maps the master's device channel back to a collection channel offset; gives
					// -1 if no offset matches.
					return Array.FindIndex(m_owner.mChannelSubsystemChannel, vcp => vcp.mSubsystem == m_owner.Device.MasterIndex
						&& vcp.mSubsystemChannel == thresholdChannel);
				}
				catch (OpenLayers.Base.OlException daqe)
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode), m_owner);
				}
			}
			set
			{
				if ((value < 0) || (value >= m_owner.NumberOfChannels))
				{
					m_error.Code = ErrorCode.InvalidChannel;
					throw new OlException(m_error, m_owner);
				}
				// Only channels on the master board can be threshold trigger sources.
				if (m_owner.mChannelSubsystemChannel[value].mSubsystem != m_owner.Device.MasterIndex)
				{
					m_error.Code = ErrorCode.ChannelNotOnMaster;
					throw new OlException(m_error, m_owner);
				}
				try
				{
					m_trigger.ThresholdTriggerChannel = m_owner.mChannelSubsystemChannel[value].mSubsystemChannel;
				}
				catch (OpenLayers.Base.OlException daqe)
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode), m_owner);
				}
			}
		}
		#endregion

		internal void CacheSupportedChannels()
		{
			ArrayList tempChannels = new ArrayList();

			try
			{
				int[] supportedThresholdTriggerChannels = m_trigger.SupportedThresholdTriggerChannels;
				for (int i = 0; i < supportedThresholdTriggerChannels.Length; i++)
				{
					// Converts each device channel to a collection offset; a channel missing from
					// mChannelSubsystemChannel adds -1.
					int channel =
						Array.FindIndex(m_owner.mChannelSubsystemChannel, vcp => vcp.mSubsystem == m_owner.Device.MasterIndex
							&& vcp.mSubsystemChannel == supportedThresholdTriggerChannels[i]);
					tempChannels.Add(channel);
				}
			}
			catch {}

			m_triggerChans = new int[tempChannels.Count];
			tempChannels.CopyTo(m_triggerChans);
		}

		/// <summary>
		/// Returns whether the device supports Positive External Edge Trigger.
		/// </summary>
		public bool SupportsPosExternalTTLTrigger
		{
			get {return m_trigger.SupportsPosExternalTTLTrigger;}
		}

		/// <summary>
		/// Returns whether the device supports Negative External Edge Trigger.
		/// </summary>
		public bool SupportsNegExternalTTLTrigger
		{
			get {return m_trigger.SupportsNegExternalTTLTrigger;}
		}

		/// <summary>
		/// Returns whether the device supports Positive Threshold Trigger.
		/// </summary>
		public bool SupportsPosThresholdTrigger
		{
			get {return m_trigger.SupportsPosThresholdTrigger;}
		}

		/// <summary>
		/// Returns whether the device supports Negative Threshold Trigger.
		/// </summary>
		public bool SupportsNegThresholdTrigger
		{
			get {return m_trigger.SupportsNegThresholdTrigger;}
		}

		/// <summary>
		/// Returns whether the device supports Digital Event Trigger.
		/// </summary>
		public bool SupportsDigitalEventTrigger
		{
			get {return m_trigger.SupportsDigitalEventTrigger;}
		}
	}
}
