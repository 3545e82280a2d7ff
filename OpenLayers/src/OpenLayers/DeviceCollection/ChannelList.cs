using System;
using System.Collections;
using Acquisition;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// The ChannelList is a list of channel list entries. Each channel list entry maps a physical channel 
	/// of the device to a channel of one of its subsystems. Each subsystem contains a ChannelList.
	/// </summary>
	public class ChannelList : CollectionBase
	{
		private SubsystemBase mDevSubsystem;
		private Device mDevice;
		/// <summary>
		/// Number of list entries that map to each device subsystem, indexed like mDevSubsystems.
		/// BufferQueue uses it to size child buffers, so every add, insert, remove and clear must
		/// keep it in step.
		/// </summary>
		private int[] mPhysChansPerSubsystem;
		/// <summary>
		/// Sum of the subsystem CGL depths. It changes only when RecalculateCglDepth is called.
		/// </summary>
		int cGLDepth;
		private OlError mOlError = new OlError(ErrorCode.NoError);

		internal ChannelList(Device pDevice, SubsystemBase pDevSubsystem)
		{
			mDevSubsystem = pDevSubsystem;
			mDevice = pDevice;
			this.mPhysChansPerSubsystem = new int[(long)pDevice.NumberOfDevices];

			RecalculateCglDepth();
		}

		private static Logger mLogger = new Logger(StringTable.ReadString(3463));
		internal int[] SubsystemChannelCounts
		{
			get
			{
				return mPhysChansPerSubsystem;
			}
		}

		/// <summary>
		/// The ChannelList Index operator. Gets/sets items based on the Device assigned index to this channel.
		/// </summary>
		public ChannelListEntry this[int index]
		{
			get
			{
				// Only the upper bound is checked here; a negative index is left to the underlying
				// list.
				if (index > (base.Count - 1))
				{
					OlError olError = new OlError(ErrorCode.InvalidChannelListIndex);
					throw new OlException(olError, mDevSubsystem);
				}
				return (ChannelListEntry)(this.List[index]);
			}
			set
			{
				if (value == null)
				{
                    throw new System.ArgumentNullException(StringTable.ReadString(3165));
				}

				// get subsystem type and index of physical channel
				int NEWsubsystemType = mDevSubsystem.mChannelSubsystemChannel[value.PhysicalChannelNumber].mSubsystem;
				int NEWphysicalChannelIndex = mDevSubsystem.mChannelSubsystemChannel[value.PhysicalChannelNumber].mSubsystemChannel;

				OpenLayers.Base.SubsystemBase subsystem = (OpenLayers.Base.SubsystemBase)mDevSubsystem.mDevSubsystems[NEWsubsystemType];

				try
				{

					OpenLayers.Base.SupportedChannelInfo supportedChannelInfo = subsystem.SupportedChannels[NEWphysicalChannelIndex];
					OpenLayers.Base.ChannelListEntry subsystemChannelListEntry = new OpenLayers.Base.ChannelListEntry(supportedChannelInfo);

					// ListPosition -1 marks an entry not yet in its subsystem list, so it is
					// appended there, after the entry it replaces has left its subsystem list and
					// count. Otherwise the subsystem entry at that position is replaced.
					if (value.ListPosition == -1)
					{
						OnRemove(index, this[index]);
						value.ListPosition = subsystem.ChannelList.Add(subsystemChannelListEntry);
					}
					else
					{
						subsystem.ChannelList[value.ListPosition] = subsystemChannelListEntry;
					}
				}
				catch (OpenLayers.Base.OlException olEx)
				{
					throw new OlException(new OlError((ErrorCode)olEx.ErrorCode), mDevSubsystem);
				}

				// The count is raised even when the assignment replaces an existing entry. A new
				// entry's replaced entry was counted down by OnRemove above.
				mPhysChansPerSubsystem[NEWsubsystemType]++;

				this.List[index] = value;
			}
		}
        
        /// <summary>
        /// Enables you to add physical channel numbers to the end of the channel list.
        /// <para>Currently supported for device subsystems only.</para>
        /// </summary>
        /// <param name="physicalChannelNumber">Physical channel number to add to the channel list.</param>
        /// <returns>Channel List Entry that was added.</returns>
        public ChannelListEntry Add(int physicalChannelNumber)
        {
			mLogger.BeginScope(StringTable.ReadString(3176));

            OlError olError;
            // Only the upper bound is checked; a negative number is left to SupportedChannels.
            if (physicalChannelNumber >= mDevSubsystem.NumberOfChannels)
            {
                olError = new OlError(ErrorCode.InvalidChannel);
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
                throw new OlException(olError, mDevSubsystem);
            }

            ChannelListEntry listEntry = new ChannelListEntry(mDevSubsystem.SupportedChannels[physicalChannelNumber]);
            // Goes through Add(ChannelListEntry), which also adds the matching entry to the
            // subsystem list and updates the per-subsystem count.
            this.Add(listEntry);

			// Begin and end scope use different string ids.
			mLogger.EndScope(StringTable.ReadString(3213));
            return listEntry;
        }
        /// <summary>
        /// Enables you to insert physical channel numbers to the end of the channel list.
        /// <para>Currently supported for device subsystems only.</para>
        /// </summary>
        /// <param name="index">From-zero index of where you want to insert the channel. Usually, you should add the channel to the end of the list by setting index to the current number of channels.</param>
        /// <param name="physicalChannelNumber">Physical channel number to insert to the channel list.</param>
        /// <returns>Channel List Entry that was added.</returns>
        public ChannelListEntry Insert(int index, int physicalChannelNumber)
        {
			mLogger.BeginScope(StringTable.ReadString(3252));

            OlError olError;
            if (physicalChannelNumber >= mDevSubsystem.NumberOfChannels)
            {
                olError = new OlError(ErrorCode.InvalidChannel);
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
                throw new OlException(olError, mDevSubsystem);
            }

            ChannelListEntry listEntry = new ChannelListEntry(mDevSubsystem.SupportedChannels[physicalChannelNumber]);
            // Goes through Insert(int, ChannelListEntry), which also places the matching entry in
            // the subsystem list.
            this.Insert(index, listEntry);

			mLogger.EndScope(StringTable.ReadString(3295));
            return listEntry;
        }
		/// <summary>
		/// Adds channel list entry to end of channel list.
		/// </summary>
		/// <param name="value">Channel list entry to add.</param>
		/// <returns>Index of where the value was found.</returns>
		public int Add(ChannelListEntry value)
		{
			if (value == null)
			{
                throw new System.ArgumentNullException(StringTable.ReadString(3165));
			}


			// get subsystem type and index of physical channel
			int NEWsubsystemType = mDevSubsystem.mChannelSubsystemChannel[value.PhysicalChannelNumber].mSubsystem;
			int NEWphysicalChannelIndex = mDevSubsystem.mChannelSubsystemChannel[value.PhysicalChannelNumber].mSubsystemChannel;

			OpenLayers.Base.SubsystemBase subsystem = (OpenLayers.Base.SubsystemBase)mDevSubsystem.mDevSubsystems[NEWsubsystemType];

			try
			{

				OpenLayers.Base.SupportedChannelInfo supportedChannelInfo = subsystem.SupportedChannels[NEWphysicalChannelIndex];
				OpenLayers.Base.ChannelListEntry subsystemChannelListEntry = new OpenLayers.Base.ChannelListEntry(supportedChannelInfo);

				// Stores where the entry landed in the subsystem list. OnRemove and SetEntryState
				// find the subsystem entry through this position.
				value.ListPosition = subsystem.ChannelList.Add(subsystemChannelListEntry);
			}
			catch (OpenLayers.Base.OlException olEx)
			{
				throw new OlException(new OlError((ErrorCode)olEx.ErrorCode), mDevSubsystem);
			}

			mPhysChansPerSubsystem[NEWsubsystemType]++;

			return List.Add(value);
		}
		/// <summary>
		/// Inserts channel list entry value into channel list at index.
		/// </summary>
		/// <param name="index">Index to place channel list entry value.</param>
		/// <param name="value">Channel list entry to add.</param>
		public void Insert(int index, ChannelListEntry value)
		{
			if (value == null)
			{
                throw new System.ArgumentNullException(StringTable.ReadString(3165));
			}

			// get subsystem type and index of physical channel
			int NEWsubsystemType = mDevSubsystem.mChannelSubsystemChannel[value.PhysicalChannelNumber].mSubsystem;
			int NEWphysicalChannelIndex = mDevSubsystem.mChannelSubsystemChannel[value.PhysicalChannelNumber].mSubsystemChannel;

			OpenLayers.Base.SubsystemBase subsystem = (OpenLayers.Base.SubsystemBase)mDevSubsystem.mDevSubsystems[NEWsubsystemType];

			try
			{

				OpenLayers.Base.SupportedChannelInfo supportedChannelInfo = subsystem.SupportedChannels[NEWphysicalChannelIndex];
				OpenLayers.Base.ChannelListEntry subsystemChannelListEntry = new OpenLayers.Base.ChannelListEntry(supportedChannelInfo);

				// determine index to place channel list entry
				// iterates through channel list entry list, and inserts it based on its index

				int subSystemChannelListIndex = 0;
				// Walks the subsystem list and stops at the first entry with a higher physical
				// channel number. This keeps the subsystem list ordered by channel number no
				// matter where the entry goes in the device list.
				for (int i=0; i < value.SubsystemChannelList.Count; i++) 
				{
					if (value.SubsystemChannelList[i].PhysicalChannelNumber > NEWphysicalChannelIndex)
					{
						break;
					}
					subSystemChannelListIndex = i + 1;
				}

				subsystem.ChannelList.Insert(subSystemChannelListIndex, subsystemChannelListEntry);
				value.ListPosition = subSystemChannelListIndex;

				// Entries of the same subsystem at or after the insertion point move up one. This
				// runs before the new value is added to List, so the new value itself is not
				// shifted.
				for (int i=0; i < Count; i++)
				{
					// Entries of the same subsystem share one SubsystemChannelList object, so
					// Equals tells whether two entries belong to the same subsystem.
					if (this[i].SubsystemChannelList.Equals(value.SubsystemChannelList))
					{
						if (this[i].ListPosition >= value.ListPosition)
						{
							this[i].ListPosition = this[i].ListPosition + 1;
						}
					}
				}
			}
			catch (OpenLayers.Base.OlException olEx)
			{
				throw new OlException(new OlError((ErrorCode)olEx.ErrorCode), mDevSubsystem);
			}

			mPhysChansPerSubsystem[NEWsubsystemType]++;

			List.Insert(index, value);
		}
        /// <summary>
        /// Enables you to add the name of physical channel to the end of a channel list
        /// <para>Currently supported for device subsystems only.</para>
        /// </summary>
        /// <param name="physicalChannelName">Physical channel name to add to the channel list.</param>
        /// <returns>Channel List Entry that was added.</returns>
        public ChannelListEntry Add(string physicalChannelName)
        {
			mLogger.BeginScope(StringTable.ReadString(3340));

            bool bFound = false;
            int index = 0;
            for (index = 0; index < mDevSubsystem.SupportedChannels.Count; index++)
            {
                // Name match is exact and case-sensitive; the first matching channel wins.
                if (physicalChannelName == mDevSubsystem.SupportedChannels[index].Name)
                {
                    bFound = true;
                    break;
                }
            }
            OlError olError;
            if (!bFound)
            {
                olError = new OlError(ErrorCode.InvalidChannel);
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
                throw new OlException(olError, mDevSubsystem);
            }

            ChannelListEntry listEntry = new ChannelListEntry(mDevSubsystem.SupportedChannels[index]);
            int nIndex =  Add(listEntry);

			mLogger.EndScope(StringTable.ReadString(3340));
            return listEntry;
        }
        /// <summary>
        /// Enables you to insert the name of physical channel to the channel list
        /// <para>Currently supported for device subsystems only.</para>
        /// </summary>
        /// <param name="index">From-zero value of where you want to insert channel.</param>
        /// <param name="physicalChannelName">Physical channel name to insert to the channel list.</param>
        /// <returns>Channel List Entry that was inserted.</returns>
        public ChannelListEntry Insert(int index, string physicalChannelName)
        {
			mLogger.BeginScope(StringTable.ReadString(3387));

            bool bFound = false;
            int chanIndex = 0;
            for (chanIndex = 0; chanIndex < mDevSubsystem.SupportedChannels.Count; chanIndex++)
            {
                if (physicalChannelName == mDevSubsystem.SupportedChannels[chanIndex].Name)
                {
                    bFound = true;
                    break;
                }
            }
            OlError olError;
            if (!bFound)
            {
                olError = new OlError(ErrorCode.InvalidChannel);
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
                throw new OlException(olError, mDevSubsystem);
            }

            ChannelListEntry listEntry = new ChannelListEntry(mDevSubsystem.SupportedChannels[chanIndex]);
            Insert(index, listEntry);

			mLogger.EndScope(StringTable.ReadString(3387));
            return listEntry;
        }
		/// <summary>
		/// Determines the index of a specific channel list entry value in the channel list.
		/// </summary>
		/// <param name="value">Channel List Entry value.</param>
		/// <returns>Index of where the value was found.</returns>
		public int IndexOf(ChannelListEntry value)
		{
			return List.IndexOf(value);
		}
        /// <summary>
        /// Determines the index of a physical channel value in the channel list.
        /// </summary>
        /// <param name="physicalChannelNumber">Physical channel number of the device.</param>
        /// <returns>Index of the first entry with this physical channel number, or -1 if none is found.</returns>
        public int IndexOf(int physicalChannelNumber)
        {
            int index = -1;
            // Linear search; the first match wins when a physical channel is listed more than
            // once.
            for (int i = 0; i < this.ListCount; i++)
            {
                if (this[i].PhysicalChannelNumber == physicalChannelNumber)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
		/// <summary>
		/// Removes specific item from channel list.
		/// </summary>
		/// <param name="value">Item to be removed from the channel list.</param>
		public void Remove(ChannelListEntry value)
		{
			OlError olError = new OlError(ErrorCode.NoError);

			int index = IndexOf(value);

			if (index == -1)
			{
				olError.Code = ErrorCode.ChannelNotInChannelList;
				throw new OlException(olError, mDevSubsystem);
			}

			// CollectionBase calls OnRemove before the item is taken out, so the subsystem entry
			// and positions are fixed up while the item is still at its index.
			this.List.Remove(value);
		}
		/// <summary>
		/// Clears all entries from channel list, across all subsystems.
		/// </summary>
		protected override void OnClear()
		{
			// Clears every subsystem list and count in turn. The counts are indexed like
			// mDevSubsystems, so both must have the same length.
			for (int index = 0; index < mDevSubsystem.mDevSubsystems.Count; index++)
			{
				((OpenLayers.Base.SubsystemBase)mDevSubsystem.mDevSubsystems[index]).ChannelList.Clear();
				mPhysChansPerSubsystem[index] = 0;
			}
		}
		/// <summary>
		/// Removes the subsystem channel list entry that the channel list entry points to, and 
		/// re-indexes the other channel list entries that point to the same subsystem channel list.
		/// </summary>
		/// <param name="index">Index of channel list entry to remove.</param>
		/// <param name="value">Channel list entry value to remove.</param>
		protected override void OnRemove(int index, object value)
		{
			OlError olError = new OlError(ErrorCode.NoError);

			if (index < 0 || index >= this.Count)
			{
				olError.Code = ErrorCode.InvalidChannelListIndex;
				throw new OlException(olError, mDevSubsystem);
			}

			int NEWsubsystemType = mDevSubsystem.mChannelSubsystemChannel[this[index].PhysicalChannelNumber].mSubsystem;

			// Remove the corresponding subsystem ChannelListEntry
			int subsystemChannelIndex = this[index].ListPosition;
			// Taken before removal; this[index] is still in the list here because CollectionBase
			// removes it after OnRemove returns.
			OpenLayers.Base.ChannelListEntry subsChannelListEntry = this[index].SubsystemChannelList[subsystemChannelIndex];

			try
			{
				this[index].SubsystemChannelList.Remove(subsChannelListEntry);
			}
			catch (OpenLayers.Base.OlException olEx)
			{
				throw new OlException(new OlError((ErrorCode)olEx.ErrorCode), mDevSubsystem);
			}

			mPhysChansPerSubsystem[NEWsubsystemType]--;

			// Re-Index Channel List Entries in 

			for (int i=0; i < Count; i++) 
			{
				// If we aren't removing this item and the list entries are the same object, update the 
				// index to reflect the change

				// All list entries of one subsystem share the same subsystem channel list object,
				// so its easy to check if they are the same object.
				if (this[i].SubsystemChannelList.Equals(this[index].SubsystemChannelList)) 
				{
					// Re-Index the global channel list entries subsystem channel list entry
					if (this[i].ListPosition > this[index].ListPosition)
					{
						this[i].ListPosition = this[i].ListPosition - 1;
					}
				}
			}
		}
		/// <summary>
		/// Checks to see if the given Channel List Entry value is present in this list.
		/// </summary>
		/// <param name="value">Channel List Entry to check.</param>
		/// <returns>True, if Channel List Entry is present in list, false otherwise.</returns>
		public bool Contains(ChannelListEntry value)
		{
			return List.Contains(value);
		}

		
		internal void SetEntryState(ChannelListEntry pChannelListEntry, bool mbPartOfCGL)
		{
			// Passes the call to the subsystem list through the stored ListPosition, which must
			// still match the entry's place in that list.
			pChannelListEntry.SubsystemChannelList.SetEntryState(pChannelListEntry.SubsystemChannelList[pChannelListEntry.ListPosition], mbPartOfCGL);
		}

		internal int ListCount
		{
			get
			{
				return List.Count;
			}
		}

		internal void RecalculateCglDepth()
		{
			cGLDepth = 0;

			OpenLayers.Base.SubsystemBase currSubsystem;
			foreach(Object obj in mDevSubsystem.mDevSubsystems)
			{
				currSubsystem = (OpenLayers.Base.SubsystemBase)obj;
				// The constructor calls this, so CGLDepth shows the subsystem depths as they were
				// at construction until it is called again.
				cGLDepth = cGLDepth + currSubsystem.ChannelList.CGLDepth;
			}

		}

		/// <summary>
		/// Read-only. Gets the channel gain list depth, summed over all subsystems of the device.
		/// </summary>
		public int CGLDepth
		{
			get
			{
				return cGLDepth; 
			}
		}
	}
}
