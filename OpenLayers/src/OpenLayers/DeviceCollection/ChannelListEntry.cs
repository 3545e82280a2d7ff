using System;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// <para>Defines a channel and the settings associated with that channel
	/// when its included in a ChannelList object.</para>
	/// <para>This class is used only for describing a channel in a channel
	/// list and can only be created by using the SupportedChannels
	/// Add method. Any restrictions applying to a channel list apply to this class.</para>
	/// </summary>
	/// <remarks>To specify a channel or set of channels that are to be included in a channel list,
	/// use SupportedChannels Add methods in conjunction with the ChannelList.Entries object. 
	/// ChannelList objects are contained in the AnalogIn, AnalogOut, and CounterTimer subsystems. Once the
	/// entries have been added to the subsystem ChannelList object, the Channels collection of the subsystem
	/// is automatically loaded with either an Analog or a CounterTimer channel for operation.</remarks>
	/// <example><c>Visual Basic.Net</c> 
	/// <code lang="VB.NET">
	/// Dim ai As AnalogIn
	/// Dim supChanInfo As SupportedChannelInfo
	/// Dim channelListEntry As ChannelListEntry
	/// Dim r As New Random(System.DateTime.Now.Millisecond)
	/// 
	/// ' Set up the subsystem and the channel list and use a trigger....
	/// ai.ScanMode = AnalogIn.ScanModeType.ChannelList				 ' required to access channel list.
	/// ai.Trigger.Mode = Trigger.TriggerMode.Software, and so forth
	/// 
	/// supChanInfo = ai.SupportedChannels(0)
	/// channelListEntry = supChanInfo.CreateListEntry
	/// ai.ChannelList.Entries.Add(channelListEntry)
	/// 
	/// supChanInfo = ai.SupportedChannels(1)
	/// channelListEntry = supChanInfo.CreateListEntry
	/// ai.ChannelList.Entries.Add(channelListEntry)
	/// 
	/// ai.Buffer1Count = 10
	/// ai.Start()	' Trigger run causes two channel buffers to be filled
	/// 
	/// ' Retrieving data for fixed number of channels...
	/// For i = 0 To 9   ' For each trigger...
	///     For j = 0 To 1     ' Number of channels...
	///         value(j) = ai.Channels(j).Value
	///         Console.WriteLine("Channel:" &amp; i &amp; "," &amp; j &amp; "  " &amp; value(j).ToString("f6"))
	///     Next
	/// Next
	/// ' Now will be able to retrieve another ten values from each channel buffer....
	/// For i = 0 To 9   ' For each trigger...
	///     For j = 0 To 1     ' Number of channels...
	///         value(j) = ai.Channels(j).Value
	///         Console.WriteLine("Channel:" &amp; i &amp; "," &amp; j &amp; "  " &amp; value(j).ToString("f6"))
	///     Next
	/// Next
	/// 
	/// ' Process repeated until all buffers are empty...
	/// 
	/// ai.Trigger.Mode = Null
	/// ai.Stop
	/// </code></example> 
	/// <example><c>C#</c> 
	/// <code lang="CS">
	/// AnalogIn ai;
	/// SupportedChannelInfo supChanInfo;
	/// ChannelListEntry channelListEntry;
	/// Random r = new Random(System.DateTime.Now.Millisecond);
	/// double value;
	/// 
	/// // Set up the subsystem and the channel list and use a trigger....
	/// ai.ScanMode = AnalogIn.ScanMode.ChannelList
	/// ai.Trigger.Mode = Trigger.TriggerMode.Software, and so forth
	/// 
	/// supChanInfo = ai.SupportedChannels[0];
	/// channelListEntry = supChanInfo.CreateListEntry();
	/// ai.ChannelList.Entries.Add(channelListEntry);
	/// 
	/// supChanInfo = ai.SupportedChannels[1];
	/// channelListEntry = supChanInfo.CreateListEntry();
	/// ai.ChannelList.Entries.Add(channelListEntry);
	/// 
	/// ai.Buffer1Count = 10;
	/// ai.Start();	// Trigger run causes two channel buffers to be filled
	///
	/// // Retrieving data for fixed number of channels...
	/// for (int i = 0; i &lt; 10; i++)  // For each trigger...
	/// {
	///     for (int j = 0; j &lt; 2; j++)  //Number of channels...
	///     {		
	///         value = ai.channels[j].Value;
	///         Console.WriteLine("Channel:" + i + "," + j + "  " + value.ToString("f6"));
	///     }
	/// }
	///
	/// // Now will be able to retrieve another ten values from each channel buffer....
	/// for (int i = 0; i &lt; 10; i++)  // For each trigger...
	/// {
	///     for (int j = 0; j &lt; 2; j++)  // Number of channels...
	///     {		
	///         value = ai.channels[j].Value;
	///         Console.WriteLine("Channel:" + i + "," + j + "  " + value.ToString("f6"));
	///     }
	/// }
	///
	/// // Process repeated until all buffers are empty…
	/// 
	/// ai.Trigger.Mode = TriggerMode.Undefined;	
	///
	/// ai.Stop();
	/// </code>
	/// </example>  
	public class ChannelListEntry
	{
		private SupportedChannelInfo mChannel;
		private double mGain;
		private bool mInhibit;
		private int mEntryIndex;

		/// <summary>
		/// For internal use.
		/// </summary>
		public ChannelListEntry(SupportedChannelInfo channelInfo)
		{
			// A new entry starts with gain 1.0, not inhibited, and not in any list.
			mChannel = channelInfo;
			mGain = 1.0;
			mInhibit = false;
			// A value of -1 marks an entry that is not in a list. The Gain setter tests for
			// exactly -1.
			mEntryIndex = -1;			//Index into list < 0 means entry is not in a list.
		}

		/// <summary>
		/// Gets the subsystem type.
		/// </summary>
		public SubsystemType SubsystemType
		{
			get
			{
				return mChannel.SubsystemType;
			}
		}

		/// <summary>
		/// The sensor gain for the channel. For internal use.
		/// </summary>
		internal double SensorGain
		{
			get
			{
				return mChannel.SensorGain;
			}
		}

		/// <summary>
		/// The sensor offset for the channel. For internal use.
		/// </summary>
		internal double SensorOffset
		{
			get
			{
				return mChannel.SensorOffset;
			}
		}

		/// <summary>
		/// The logical channel number.
		/// </summary>
		internal int LogicalChannelNumber
		{
			get
			{
				return mChannel.LogicalChannelNumber;
			}
		}

		/// <summary>
		/// The logical channel word number.
		/// </summary>
		internal int LogicalChannelWord
		{
			get
			{
				return mChannel.LogicalChannelWord;
			}
		}

		/// <summary>
		/// Gets the physical channel number for this channel entry.
		/// </summary>
		public int PhysicalChannelNumber
		{
			get
			{
				return mChannel.PhysicalChannelNumber;
			}
		}

		/// <summary>
		/// Gets or sets the gain of the channel list entry. The gain is only set
		/// while the entry is in a channel list.
		/// </summary>
		public double Gain
		{
			get
			{
				return mGain;
			}
			set
			{
				// Outside a list the assignment is dropped without error and Gain keeps its
				// previous value.
				if (ListPosition != -1)
				{
					SubsystemChannelList[ListPosition].Gain = value;
					// The value is read back from the underlying list, so Gain reports what that
					// list holds after the set rather than the value passed in.
					mGain = SubsystemChannelList[ListPosition].Gain;
				}
			}
		}
		/// <summary>
		/// Set to True to inhibit a channel when it's added to the ChannelList.Entries
		/// collection. In other words, an uninhibited channel will have data acquired.
		/// </summary>
		public bool Inhibit
		{
			get
			{
				return mInhibit;
			}
			set
			{
				// The flag is stored first and then passed to the owning subsystem's channel list.
				// This happens whether or not the entry currently holds a list position.
				mInhibit = value;
				mChannel.Subsystem.ChannelList.SetEntryState(this, mInhibit);
			}
		}

		/// <summary>
		/// Gets the name of the channel list entry. This entry is also
		/// used as the channel name of the withdrawn channel once the scan has started (i.e.
		/// as a Channels Collection member).
		/// </summary>
		public string Name
		{
			get
			{
				return mChannel.Name;
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		internal int DeviceIndex
		{
			get
			{
				// Index of the board, in mDevSubsystems order, that owns the channel.
				return mChannel.SubsystemIndex;
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		internal int SubsystemChannel
		{
			get
			{
				// The channel number on that board.
				return mChannel.SubsystemChannelIndex;
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		internal OpenLayers.Base.ChannelList SubsystemChannelList
		{
			get
			{
				// This is the channel list of the underlying subsystem that actually owns the
				// channel, found through SubsystemIndex, not the list of the subsystem object held
				// by the channel info.
				return ((OpenLayers.Base.SubsystemBase)(mChannel.Subsystem.mDevSubsystems[mChannel.SubsystemIndex])).ChannelList;
			}
		}

		/// <summary>
		/// Gets or sets the index of this channel entry in the ChannelList.Entries collection.
		/// When an entry is added to the channel list, 
		/// Its index is assigned to the channel entry (and is accessible through this property).
		/// </summary>
		/// <remarks>This property is negative if the channel is not in a list.</remarks>
		internal int ListPosition
		{
			get
			{
				return mEntryIndex;
			}
			set
			{
				// This is set by the channel list code when the entry is added. Gain depends on it
				// to decide whether the assignment reaches a list.
				mEntryIndex=value;
			}
		}
	}
}
