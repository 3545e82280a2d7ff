using System;
using System.Collections;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Controls reference triggers for input waveforms.
	/// </summary>
	public sealed class ReferenceTrigger
	{
		internal enum ChannelFlag
		{
			Off = 0,

			On = 1
		}

		private SubsystemBase m_owner;
		private OpenLayers.Base.ReferenceTrigger m_trigger;		
		private int[] m_triggerChans;
		OlError m_error = new OlError(ErrorCode.NoError);

		internal ReferenceTrigger(SubsystemBase owner)
		{
			m_owner = owner;
            
			// All settings in this class go through the master board's trigger except
			// PostTriggerScanCount, which also writes every board.
			m_trigger = ((OpenLayers.Base.SubsystemBase) m_owner.mDevSubsystems[
				m_owner.Device.MasterIndex]).ReferenceTrigger;
		   
			// The channel list is cached once; SupportedThresholdTriggerChannels reports the state
			// at construction time.
			this.CacheSupportedChannels();
		}

		#region Properties

		/// <summary>
		/// Gets or sets the AI Reference Trigger Type for acquisitions.
		/// </summary>
		/// <remarks>
		/// The other devices are set to follow the sync bus.
		/// </remarks>
		public ReferenceTriggerType TriggerType
		{
			get
			{
				return (ReferenceTriggerType) m_trigger.TriggerType;
			}
			set
			{
				try 
				{
					// The master is set to the requested type before the loop below moves every
					// other board to SyncBus.
					m_trigger.TriggerType = (OpenLayers.Base.ReferenceTriggerType) value;
					
					// All other devices are triggered over the sync bus.
					foreach (OpenLayers.Base.SubsystemBase ss in m_owner.mDevSubsystems) 
					{
						// Compares the trigger objects to pick out the master; the master's
						// setting is left as just set.
						if (!ss.ReferenceTrigger.Equals(m_trigger))
						{
							ss.ReferenceTrigger.TriggerType = 
								OpenLayers.Base.ReferenceTriggerType.SyncBus;
						}		
						
					}
				}
				catch (OpenLayers.Base.OlException oe) 
				{
					throw new OlException(new OlError((ErrorCode) oe.ErrorCode),m_owner);
				}
			}
		}

        /// <summary>
        /// Gets or sets the level for AI Threshold Triggers.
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
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode),m_owner);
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
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode),m_owner);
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

                // An empty cache, including one emptied by a failure during caching, is reported
                // as NotSupported.
                if (m_triggerChans == null || m_triggerChans.Length == 0)
                {
				    throw new OlException(new OlError(ErrorCode.NotSupported), m_owner);
                }
				
                // Return a copy of the array
				int[] triggerChans = new int[m_triggerChans.Length];
				// A copy is returned so callers cannot change the cache.
				m_triggerChans.CopyTo(triggerChans, 0);

				return triggerChans;
			}
		}

        /// <summary>
        /// Gets or sets the channel to use for threshold based ReferenceTriggers (by offset).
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
                    return Array.FindIndex(m_owner.mChannelSubsystemChannel, delegate(SubsystemBase.ChannelSubsystemChannel vcp)
                    {
                        return vcp.mSubsystem == m_owner.Device.MasterIndex &&
                            vcp.mSubsystemChannel == thresholdChannel;
                        });
                }
				catch (OpenLayers.Base.OlException daqe) 
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode), m_owner);
                }
			}
			set 
			{
                // Offsets are checked against the collection's channel count before mChannelSubsystemChannel is
                // indexed.
                if ((value < 0) || (value >= m_owner.NumberOfChannels))
                {
					// The shared m_error instance is reused, so its Code is overwritten on each
					// failure.
					m_error.Code = ErrorCode.InvalidChannel;
					throw new OlException(m_error,m_owner);
				}
				int ss=  m_owner.mChannelSubsystemChannel[value].mSubsystem;
				// Only channels on the master board can be threshold trigger sources.
				if (ss != m_owner.Device.MasterIndex)
				{
					m_error.Code = ErrorCode.ChannelNotOnMaster;
					throw new OlException(m_error, m_owner);
				}
				
				int thresholdTrigger =  m_owner.mChannelSubsystemChannel[value].mSubsystemChannel;
				try 
				{
					m_trigger.ThresholdTriggerChannel = thresholdTrigger;
				} 
				catch (OpenLayers.Base.OlException daqe) 
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode),m_owner);
				}
			}
		}

		/// <summary>
		/// Gets or sets the amount of scans to acquire for applicable triggered acquisitions.
		/// </summary>
		/// <remarks>
		/// Sets the same for multiple devices as well.
		/// </remarks>
		public int PostTriggerScanCount 
		{
			get 
			{
				return m_trigger.PostTriggerScanCount;
			}
			set 
			{
				try 
				{
					// Every board, master included, gets the same count.
					foreach (OpenLayers.Base.SubsystemBase ss in m_owner.mDevSubsystems) 
					{
						ss.ReferenceTrigger.PostTriggerScanCount = value;
					}

				} 
				catch (OpenLayers.Base.OlException daqe) 
				{
					throw new OlException(new OlError((ErrorCode) daqe.ErrorCode),m_owner);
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
			                                                       && vcp.mSubsystemChannel ==
			                                                          supportedThresholdTriggerChannels[i]);
			        tempChannels.Add(channel);
			    }
   
			}
			catch {}

			m_triggerChans = new int[tempChannels.Count];
			tempChannels.CopyTo(m_triggerChans);
		}

		/// <summary>
		/// Returns whether the device supports Acquisition PostTrigger Sample Counts.
		/// </summary>
		public bool SupportsPostTriggerScanCount
		{
			get {return m_trigger.SupportsPostTriggerScanCount;}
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
