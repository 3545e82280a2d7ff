using System;
using System.Collections;
using System.Diagnostics;
using OpenLayers.ZenreLia;
using static OpenLayers.ZenreLia.DtIoctl;
using Acquisition;

namespace OpenLayers.Base
{
    /// <summary>
    /// Channel list
    /// </summary>
    public class ChannelList : CollectionBase    
	{

		/// <summary>
		/// Decoded gain per entry, index-aligned with vChannelList; SetGain and insertEntry update
		/// both sides from one encoded value so they stay in step.
		/// </summary>
		double[] gains;
        /// <summary>
        /// Driver-format entries sized to depth; only the first currentlistsize slots are
        /// meaningful, the rest are held at clearEntry defaults.
        /// </summary>
        CHANNEL_ENTRY_INFO[] vChannelList;
        int currentlistsize;
        int depth;
        private OlError olError = new OlError(ErrorCode.NoError);
	

		//The ChannelList contains the chanells resources and a reference to its parent
		//device and subsystem. If either of those tries to change any of the resources or
		//properties, it has to report this to the ChannelList object, which takes care of updating.
		private SubsystemBase parentSS;
		private Device parentDevice;

		internal ChannelList(Device parentDevice, SubsystemBase parentSS)
		{
			this.parentSS = parentSS;
			this.parentDevice = parentDevice;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="rhs"></param>
		internal ChannelList(ChannelList rhs)
		{
			this.parentSS = rhs.parentSS;
			this.parentDevice = rhs.parentDevice;
			depth = rhs.depth;
			currentlistsize = rhs.currentlistsize;
			vChannelList = new CHANNEL_ENTRY_INFO[depth];
			gains = new double[depth];

			// Only the used entries are copied; slots from currentlistsize up to depth are left as
			// new defaults.
			for(int j = 0; j < rhs.currentlistsize; j++)
			{
				vChannelList[j] = new CHANNEL_ENTRY_INFO();
				vChannelList[j].usChannelNumber = rhs.vChannelList[j].usChannelNumber;
				// A new gain value is made and its field copied, so the copy shares no gain object
				// with rhs.
				vChannelList[j].liGain = new ValueConverter.FrequencyValue();
				vChannelList[j].liGain.LongValue = rhs.vChannelList[j].liGain.LongValue;
				vChannelList[j].bInhibit = rhs.vChannelList[j].bInhibit;
				vChannelList[j].usSynchDioValue = rhs.vChannelList[j].usSynchDioValue;
				gains[j] = rhs.gains[j];
			}
			// The entries themselves are shared with rhs, so the indexer finds what Count reports.
			InnerList.AddRange(rhs.InnerList);
		}

		private static Logger logger = new Logger("ChannelList");

		internal double[] Gains
		{
			get{return gains;}
		}
        internal CHANNEL_ENTRY_INFO[] Entries
        {
            get { return vChannelList; }
        }
        public ChannelListEntry this[int index]
        {
            get
            {
                // Only the upper bound is checked here; a negative index is left to List, which
                // throws its own out-of-range exception.
                if (index > (currentlistsize-1))
                {
                    OlError err = new OlError(ErrorCode.InvalidChannelListIndex);
                    throw new OlException(err, this.parentSS);
                }

                return (ChannelListEntry)List[index];
            }
            set
            {
                //Change the entry at one
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                
                // Overwrite mode: the driver entry at index is replaced and Count changes only
                // when index is at or past the end; the entry in List is then replaced, which
                // throws if index is outside List.
                insertEntry(index,value.SubsystemType,value.LogicalChannelNumber,value.LogicalChannelWord,value.Gain,value.Inhibit,false);

                List[index] = value;

            }
        }

		/// <summary>
		/// Add a new channel to the end of the List. The new entry is initialized to unity gain and not inhibited.
		/// </summary>
		/// <param name="physicalChannelNumber">Physical Channel Number</param>
		/// <returns></returns>
		public ChannelListEntry Add(int physicalChannelNumber)
		{
			logger.BeginScope("Add");

			// Only the upper bound is checked; a negative number fails on the SupportedChannels
			// lookup instead.
			if(physicalChannelNumber >= parentSS.NumberOfChannels)
			{
				OlError err = new OlError(ErrorCode.InvalidChannel);
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");

				throw new OlException(err, parentSS);
			}
		
			ChannelListEntry c = new ChannelListEntry(parentSS.SupportedChannels[physicalChannelNumber]);
			this.Add(c);

			logger.EndScope("Add");
			return c;
			
		}

		/// <summary> 
		///Insert a new channel entry into the channel list. The new entry is initialized to unity gain and not inhibited</summary>
		/// <param name="index">Index into the channel list for the new entry</param>
		/// <param name="physicalChannelNumber">Physical Channel number</param>
		/// <returns></returns>
		public ChannelListEntry Insert(int index, int physicalChannelNumber)
		{
			logger.BeginScope("Insert");

			if(physicalChannelNumber >= parentSS.NumberOfChannels)
			{
				OlError err = new OlError(ErrorCode.InvalidChannel);
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");

				throw new OlException(err, parentSS);
			}
		
			ChannelListEntry c = new ChannelListEntry(parentSS.SupportedChannels[physicalChannelNumber]);
			Insert(index, c);

			logger.EndScope("Insert");
			return c;
		
		}

		/// <summary>
		/// Add a new channel entry to the end of the channel list. 
		///<br>the entry must have gain and inhibit state correctly initialized</br></summary>
		/// <param name="value">Value</param>
		/// <returns></returns>
		public int Add(ChannelListEntry value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
            // Driver entry goes in first, so a rejected channel, gain or inhibit throws before
            // List changes and the two lists do not drift apart.
            insertEntry(currentlistsize, value.SubsystemType, value.LogicalChannelNumber, value.LogicalChannelWord, value.Gain, value.Inhibit, true);
			return List.Add(value);
		}

		/// <summary>
		/// Insert a new entry into the channel list at the given index
		///<br>the entry must have gain and inhibit state correctly initialized</br></summary>
		/// <param name="index">Index</param>
		/// <param name="value">Value</param>

		public void Insert(int index, ChannelListEntry value) 
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			insertEntry(index, value.SubsystemType, value.LogicalChannelNumber, value.LogicalChannelWord, value.Gain, value.Inhibit, true);
			List.Insert(index, value);
		}

		/// <summary>
		/// Add a new channel entry by specifying its channel name</summary>
		/// <param name="physicalChannelName">Physical Channel Name</param>
		/// <returns></returns>
		public ChannelListEntry Add(string physicalChannelName)
		{
			logger.BeginScope("AddByName");
			bool found = false;
			int k;

			// Names match exactly and case-sensitively, and the first match wins; a null name
			// finds nothing unless some channel's name is null.
			for(k = 0; k < parentSS.SupportedChannels.Count; k++)
			{
				if(physicalChannelName == parentSS.SupportedChannels[k].Name)
				{
					found = true;
					break;
				}
			}

			if(!found)
			{
				OlError err = new OlError(ErrorCode.InvalidChannel);
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");

				throw new OlException(err, parentSS);
			}
			

			ChannelListEntry c = new ChannelListEntry(parentSS.SupportedChannels[k]);
			Add(c);

			logger.EndScope("AddByName");
			return c;
			
		}

		/// <summary> 
		///Insert a new channel entry into the channel list specifying its channel name</summary>
		/// <param name="index">Index</param>
		/// <param name="physicalChannelName">Physical Channel Name</param>
		/// <returns></returns>
		public ChannelListEntry Insert(int index, string physicalChannelName)
		{
			logger.BeginScope("InsertByName");

			bool found = false;
			int k;
			for(k = 0; k < parentSS.SupportedChannels.Count; k++)
			{
				if(physicalChannelName == parentSS.SupportedChannels[k].Name)
				{
					found = true;
					break;
				}
			}

			if(!found)
			{
				OlError err = new OlError(ErrorCode.InvalidChannel);
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");

				throw new OlException(err, parentSS);
			}
			
			ChannelListEntry c = new ChannelListEntry(parentSS.SupportedChannels[k]);
			Insert(index, c);

			logger.EndScope("InsertByName");
			return c;
		
		}
		  
		/// <summary> 
		/// Locate the position of an entry in the channel list</summary>
		/// <param name="value">Value</param>
		/// <returns>the index into the channel list for the given entry or -1 if the entry is not in the channel list</returns>

		public int IndexOf(ChannelListEntry value)
		{
			return List.IndexOf(value);
		}

		/// <summary>
		///Locate the position of an physical channel in the channel list
		///<br>if a given pysical channel exists in the channel list more than once, this method only returns the first.<br/></summary>
		///
		/// <param name="physicalChannelNumber">Index into the device's supportedChannel List</param>
		/// <returns>the index into the channel list for the given entry or -1 if the entry is not in the channel list</returns>
		public int IndexOf(int physicalChannelNumber) 
		{
			int index = -1;
			for (int i = 0; i < Count; i++) 
			{
				// Goes through the indexer, so it looks only within the first Count entries.
				if (this[i].PhysicalChannelNumber == physicalChannelNumber) 
				{
					index = i;
					break;
				}
			}
			return index;
		}

		/// <summary> 
		/// Remove an entry from the channel list</summary>
		/// <param name="value">Value</param>
		public void Remove(ChannelListEntry value)
		{
			OlError error = new OlError(ErrorCode.NoError);
			int index = IndexOf(value);
			if(index == -1) 
			{
				error.Code = ErrorCode.ChannelNotInChannelList;
				throw new OlException(error, parentSS);
			}
			List.Remove(value);
		}

		/// <summary>
		/// Clearing empties every slot up to depth, not only the used ones, and then sets Count to
		/// 0, which itself throws when the subsystem is running.
		/// </summary>
		protected override void OnClear()
		{
			for(uint j = 0; j < depth; j++)
			{
				clearEntry(j);
			}
			Count = 0;
		}

		protected override void OnInsert(int index, Object value)
		{
		}

		/// <summary>
		/// Runs before CollectionBase removes the item, so a failure in deleteEntry leaves List
		/// unchanged.
		/// </summary>
		protected override void OnRemove(int index, Object value)
		{
			deleteEntry(index);
		}

        public bool Contains(ChannelListEntry value)
        {
            return List.Contains(value);
        }

		internal void SetGain(ChannelListEntry ce, double gain)
		{
			int i = IndexOf(ce);
			if(i != -1)
			{
				// A ce not in the list is ignored without an error, and so is one passed to
				// SetInhibit.
				ValueConverter.SplitDouble(gain, ref vChannelList[i].liGain);
				ValueConverter.CombineDouble(vChannelList[i].liGain, ref gains[i]);
			}
		}

		internal void SetInhibit(ChannelListEntry ce, bool newState)
		{
			int i = IndexOf(ce);
			if(i != -1)
			{
				vChannelList[i].bInhibit = newState;
			}
		}

		internal void SetEntryState(ChannelListEntry ce, bool newState)
		{
			ce.Inhibit = newState;
		}

		//deletes the list entry at index k and shrinks the list appropriately
		private void deleteEntry(int k)
		{
			OlError error = new OlError(ErrorCode.NoError);

			if(depth == 0)
			{
				error.Code = ErrorCode.NotSupported;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}
			if(k >= depth)
			{
				error.Code = ErrorCode.InvalidListEntry;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}

			clearEntry((uint)k);

			// Entries above k move down by one, and the old last slot is cleared so no stale copy
			// remains beyond the new size. The gains move with their entries.
			if(k < (currentlistsize-1))
			{
				for(int j = k; j < (currentlistsize-1); j++)
				{
					vChannelList[j] = vChannelList[j+1];
					gains[j] = gains[j+1];
				}
				clearEntry((uint)(currentlistsize-1));
			}
			// Any change to the list drops the subsystem back to Initialized so the new list is
			// sent to the driver before the next run.
			Count--;

			//Restore the subsystem to the Initialized state.
			parentSS.state = SubsystemBase.States.Initialized;
		}

		// inserts a new entry at index, or overwrites the entry at index if insert is false.
		// Grows the list appropriately.

		private void insertEntry(int index, SubsystemType subsystemType,
								 int logicalChannelNumber, int logicalChannelWord, double gain,
								 bool inhibit, bool insert)
		{
			logger.BeginScope("insertEntry");
			OlError error = new OlError(ErrorCode.NoError);
			short s = 0;

			// Find Physical Channel corresponding to the type, paralle/single ended, and channel number.
			if(!parentSS.SupportedChannels.TryGetPhysicalChannelByWord(subsystemType, logicalChannelNumber, logicalChannelWord, ref s))
			{
				error.Code = ErrorCode.InvalidChannel;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}
			
			// Offload the error checking to the single reciever function
			insertEntry(index, s, gain, inhibit, insert);

			logger.EndScope("insertEntry");

		}


		private void insertEntry(int index, short channel, double gain, bool inhibit, bool insert)
		{
			logger.BeginScope("insertEntry");
			OlError error = new OlError(ErrorCode.NoError);

			// Encode the user gain into the PD2 format
			ValueConverter.FrequencyValue gainValue = new ValueConverter.FrequencyValue();
			ValueConverter.SplitDouble(gain, ref gainValue);
			
			// Some basic error checking first
			if(depth == 0)
			{
				error.Code = ErrorCode.NotSupported;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}
			// index may point past currentlistsize but never past depth, the hardware limit on
			// list length.
			if(index >= depth)
			{
				error.Code = ErrorCode.InvalidListEntry;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}
			if(channel >= parentSS.NumberOfChannels) 
			{
				error.Code = ErrorCode.InvalidChannel;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}			
			// The list cannot change while the subsystem runs.
			if(!parentSS.IsConfigurable())
			{
				error.Code = ErrorCode.AlreadyRunning;
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
				throw new OlException(error, parentSS);
			}

			// double-check against the given gain and make sure that a non-programmable subsystem
			// does not have different gains on different channels... the driver does not support this.
			if(!parentSS.SupportsProgrammableGain)
			{
				// Without programmable gain the new gain must match the gain already stored at the
				// target slot, so every entry keeps one shared gain; after ApplyConfig that stored
				// value is what clearEntry left.
				if(!ValueConverter.BitsEqual(gainValue, vChannelList[index].liGain))
				{
					error.Code = ErrorCode.InvalidGain;
					logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
					throw new OlException(error, parentSS);
				}
			}
			if(inhibit)
			{
				if(!parentSS.SupportsChannelListInhibit)
				{
					error.Code = ErrorCode.NoChannelInhibitList;
					logger.WriteLineIfEnabled(LoggerLevel.Error, "Channel list operation failed");
					throw new OlException(error, parentSS);
				}
			}
			
			// shift to a higher index if inserting an entry versus appending one.
			for(int k = currentlistsize; k > index && insert!=false; k--) 
			{
				vChannelList[k] = vChannelList[k-1];
				gains[k] = gains[k-1];
			}

			vChannelList[index].usChannelNumber = channel;
			vChannelList[index].bInhibit = inhibit;
			// Gain is encoded and decoded again rather than copied, so gains[index] holds the
			// value the driver format can represent, not the raw request.
			ValueConverter.SplitDouble(gain, ref vChannelList[index].liGain);
			ValueConverter.CombineDouble(vChannelList[index].liGain, ref gains[index]);

			// Restore the subsystem to the Initialized state.
			parentSS.state = SubsystemBase.States.Initialized;

			// Update channel list size differently for clgl, appending entries, and inserting entries.
			if(index >= currentlistsize)
			{	
				Count = index + 1;
			}
			else if(insert)
			{
				Count = currentlistsize + 1;
			}
			logger.EndScope("insertEntry");
		}

		// resets a channel list entry to default: no gain, zero channel, no inhibit.
		private void clearEntry(uint k)
		{
			vChannelList[k].liGain.HighPart = 1;
			vChannelList[k].liGain.LowPart = 0;
			vChannelList[k].usChannelNumber = 0;
			vChannelList[k].bInhibit = false;
			vChannelList[k].usSynchDioValue = 0;
		}

		internal void ApplyConfig(ref DEVICE_CFG info)
		{	
			// Switch to single entry and then clear the list. Or use 0 for CGL units
			info.usChannelListSize = (ushort)((depth>0)?1:0);
			if(info.usChannelListSize > 0)
			{
				vChannelList = new CHANNEL_ENTRY_INFO[depth];
				gains = new double[depth];

				// clear the channel list.
				for(uint i = 0; i < depth; i++)
				{
					vChannelList[i] = new CHANNEL_ENTRY_INFO();
				}
				// Clear resets the entries and Count to 0, and the default unity gain is then put
				// into gains[0].
				Clear();

				//Set a default unity gain
				gains[0] = 1.0;
			}else{
				// A one-slot driver array is kept even with depth 0, so Entries never hands out an
				// empty array; gains is left as it was.
				vChannelList = new CHANNEL_ENTRY_INFO[1];
			}
		}


		internal new int Count
		{
			get{return currentlistsize;}
			set{
				// With depth 0, setting Count is allowed only when the value stays the same; any
				// change throws NotSupported.
				if(CGLDepth == 0)
				{
					if(Count != value)
					{
						olError.Code = ErrorCode.NotSupported;
						throw new OlException(olError);
					}
				}
				if(value > CGLDepth)
				{
					olError.Code = ErrorCode.InvalidListSize;
					throw new OlException(olError);
				}

				if(!parentSS.IsConfigurable())
				{
					olError.Code = ErrorCode.AlreadyRunning;
					throw new OlException(olError);
				}
				currentlistsize = value;
				// The new size is copied into the subsystem's device info so the driver config
				// matches the list.
				this.parentSS.deviceConfig.usChannelListSize = (ushort)currentlistsize;
			}
		}

		internal void WriteMaxChannels(DriverSession session)
		{
			// depth comes from the driver register; it must be read before ApplyConfig or any list
			// change, because with depth 0 every insert throws NotSupported.
			session.ReadIndexValue(RegisterAddress.Register2, ref depth);
		}

		/// <summary>
		/// Maximum Depth of the channel list.(This is valid for cgl devices only)
		/// </summary>
		public int CGLDepth
		{
			get
			{
				return depth;
			}
		}

	} //end of class ChannelList
}
