using System;
using OpenLayers;
using OpenLayers.Base;
using System.Collections;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Contains the complete set of SupportedChannelInfo objects for a device. These objects 
	/// are accessed by a zero-based index.
	/// </summary>
	/// <remarks>
	/// The supported channel info object must be set when the device is created.
	/// </remarks>
	public class SupportedChannels
	{
		private SupportedChannelInfo[] mSupportedChannels;	//Supported channel infos for a subsystem.
		internal SubsystemBase subsystem;				//Back pointer to the owning SubsystemBase object.
		private Device mMyDevice;							//Back pointer to the owning Device object.
		internal Hashtable nameToIndex = new Hashtable();	//Contains a dictionary of channel names and an index into the mSupportedChannels array.

		internal SupportedChannels (Device device, SubsystemBase mySubsystem)
		{
			mMyDevice=device;
			subsystem=mySubsystem;
		}
		private static Acquisition.Logger logger = new Acquisition.Logger("OpenLayers.SupportedChannels");
	
		///<summary>
		///Returns an SupportedChannelInfo based on Zero index
		///</summary>
		public SupportedChannelInfo this[int index]
		{
			get
			{
				// Only the upper bound is tested here. Any index at or past Count is reported as
				// InvalidChannel and logged before the throw.
				if (index >= mSupportedChannels.Length)
				{
					OlError err = new OlError(ErrorCode.NoError);
					err.Code = ErrorCode.InvalidChannel;
					logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, "Invalid Channel Number");
					throw new OlException(err, subsystem);
				}
				else
				{
					// Slots are filled by BuildChannels, which must run before any lookup through
					// this indexer.
					return mSupportedChannels[index];
				}
			}
		}

		/// <summary>
		/// Sets up this object's list of SupportedChannelInfo objects.
		/// </summary>
		/// <param name="subsystems">List of SubsystemBase objects.</param>
		internal void BuildChannels(ArrayList subsystems)
		{
			//Set the sum of the number of channels for all Subsystems.
			subsystem.mChannelSubsystemChannel = new SubsystemBase.ChannelSubsystemChannel[subsystem.NumberOfChannels];

			//Create the SupportedChannelInfo array.
			mSupportedChannels = new SupportedChannelInfo[subsystem.NumberOfChannels];
			
			// j is the running device-wide position. It carries over from the first pass into the
			// second, so the two passes fill one contiguous array.
			int i;
			int j = 0;

			//First pass: setup back mappings between the channel,subsystem 
			//channel and physical channel number and the SupportedChannelInfo objects.
			for (i = 0; i < mMyDevice.NumberOfDevices; i++)
			{
				int ii;

				//Determine whether the subsystem has single-ended or differential channels.
				if (((OpenLayers.Base.SubsystemBase)subsystems[i]).SupportsSingleEnded)
				{
					ii = ((OpenLayers.Base.SubsystemBase)subsystems[i]).MaxSingleEndedChannels;
				}
				else
				{
					ii = ((OpenLayers.Base.SubsystemBase)subsystems[i]).MaxDifferentialChannels;
				}

				// The first pass covers only the base channels of each subsystem: the single-ended
				// count if supported, otherwise the differential count. Logical and physical
				// numbers are both set to j here.
				for (int k = 0; k < ii; k++)
				{
					SubsystemBase.ChannelSubsystemChannel c = new SubsystemBase.ChannelSubsystemChannel();
					c.mSubsystem = i;
					c.mSubsystemChannel = k;
					// The mapping for slot j must be stored before the SupportedChannelInfo is
					// built. Its constructor reads mChannelSubsystemChannel[j] to form the channel
					// name.
					subsystem.mChannelSubsystemChannel[j] = c;

					// The constructor also adds the generated name to nameToIndex. A name that is
					// already present throws from Hashtable.Add and aborts the build.
					mSupportedChannels[j] = new SupportedChannelInfo(subsystem, j, j);

					j++;
				}
			}


			//Setup back mappings for counter-timer channel subsystem. This is needed
			//to handle the fact that there are some counter-timer subsystems that
			//support multiple channels per logical channel.
			int[] numSsCounterTimerChannels = new int[Enum.GetValues(typeof(SubsystemType)).Length];
			// One counter per SubsystemType value. Casting a type to int to index this array
			// assumes the enum values run from 0 to the member count minus one.
			for (i = 0; i < numSsCounterTimerChannels.Length; i++)
			{
				numSsCounterTimerChannels[i] = 0;
			}
			
			//Second pass: Setup the counter-timer channel subsystem channels.
			int iSupportedChannel = j;			//Index for calculation of number of subsystem channels for each subsystem type.
			for (i = 0; i < mMyDevice.NumberOfDevices; i++)
			{
				int minChannel;
				int count;
				int k;

				//Determine whether the subsystem has single-ended or differential channels.
				if (((OpenLayers.Base.SubsystemBase)subsystems[i]).SupportsSingleEnded)
				{
					minChannel = ((OpenLayers.Base.SubsystemBase)subsystems[i]).MaxSingleEndedChannels;
				}
				else
				{
					minChannel = ((OpenLayers.Base.SubsystemBase)subsystems[i]).MaxDifferentialChannels;
				}

				count = ((OpenLayers.Base.SubsystemBase)subsystems[i]).NumberOfChannels;
				OpenLayers.Base.SupportedChannels supportedChannels = ((OpenLayers.Base.SubsystemBase)subsystems[i]).SupportedChannels;

				// The second pass covers the channels beyond the base count, up to
				// NumberOfChannels. The array size allocated above must equal the total of both
				// passes, or the writes run past its end.
				for (k = minChannel; k < count; k++)
				{

					//Get a channel subsystem channel tuple...
					SubsystemBase.ChannelSubsystemChannel channelSubsystemChannel = new SubsystemBase.ChannelSubsystemChannel();
					channelSubsystemChannel.mSubsystem = i;		//The current index into the subsystem array.
					channelSubsystemChannel.mSubsystemChannel = k;	//The current channel within the subsystem.
					// As in the first pass, the mapping has to exist before the constructor below
					// reads it.
					subsystem.mChannelSubsystemChannel[iSupportedChannel] = channelSubsystemChannel;

					int channelNumber = numSsCounterTimerChannels[(int)(supportedChannels[k].SubsystemType)];
					// A channel with a nonzero channel word does not advance its type's counter.
					// For words 0, 1, 0 on one type, the logical numbers given are 0, 0, 1 and the
					// counter ends at 2.
					if (supportedChannels.Channels[k].LogicalChannelWord > 0)
						channelNumber--;

					// The logical number is channelNumber, so extra channel words share the
					// logical number of the channel they belong to.
					mSupportedChannels[iSupportedChannel] = new SupportedChannelInfo(subsystem, channelNumber, iSupportedChannel);
					iSupportedChannel++;
					numSsCounterTimerChannels[(int)(supportedChannels[k].SubsystemType)] = channelNumber + 1;
				}
			}
		}


		/// <summary>
		/// The number of SupportedChannelInfo objects.
		/// </summary>
		public int Count
		{
			get
			{
				return mSupportedChannels.Length;
			}
		}

		internal SupportedChannelInfo[] ChannelInfos
		{
			
			get
			{
				return mSupportedChannels;
			}
		}

		/// <summary>
		/// Gets the SupportedChannelInfo object for the specified channel.
		/// </summary>
		/// <param name="ssType">Subsystem type for the channel.</param>
		/// <param name="subsystemChannel">Subsystem-level channel number.</param>
		/// <returns>An OpenLayers.SupportedChannelInfo object.</returns>
		public SupportedChannelInfo GetChannelInfo(SubsystemType ssType, int subsystemChannel)
		{
			// Returns the first entry in array order whose type and logical number match. If
			// several share both, the later ones are never returned by this overload.
			for (int i = 0; i < mSupportedChannels.Length; i++)
			{
				if (mSupportedChannels[i].SubsystemType == ssType)
				{
					if (mSupportedChannels[i].LogicalChannelNumber == subsystemChannel)
					{
						return mSupportedChannels[i];
					}
				}
			}
			OlError err = new OlError(ErrorCode.NoError);
			err.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, "Invalid Channel Number");
			throw new OlException(err, subsystem);
		}

		/// <summary>
		/// Gets the SupportedChannelInfo object for the specified channel name.
		/// </summary>
		/// <param name="name">Channel name.</param>
		/// <returns>An OpenLayers.SupportedChannelInfo object.</returns>
		public SupportedChannelInfo GetChannelInfo(string name)
		{
			// This is a linear scan over current names rather than a lookup in nameToIndex. Names
			// changed through the Name setter are still found because the comparison reads each
			// entry's Name.
			for(int i=0;i<mSupportedChannels.Length;i++)
			{
				if (mSupportedChannels[i].Name == name)
				{
					return mSupportedChannels[i];
				}
			}
			OlError err = new OlError(ErrorCode.NoError);
			err.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, "Invalid Channel Number");
			throw new OlException(err, subsystem);
		}

		/// <summary>
		/// Gets the SupportedChannelInfo object for the specified sensor channel.
		/// </summary>
		/// <param name="ssType">Subsystem type for the channel.</param>
		/// <param name="subsystemChannel">Subsystem-level channel number.</param>
		/// <param name="channelWord">Channel word number (for multiple channel
		/// per logical channel devices).</param>
		/// <returns>An OpenLayers.SupportedChannelInfo object.</returns>
		public SupportedChannelInfo GetChannelInfo(SubsystemType ssType, int subsystemChannel, int channelWord)
		{
			for (int i = 0; i < mSupportedChannels.Length; i++)
			{
				if (mSupportedChannels[i].SubsystemType == ssType)
				{
					if (mSupportedChannels[i].LogicalChannelNumber == subsystemChannel
						&& mSupportedChannels[i].LogicalChannelWord == channelWord)
					{
						return mSupportedChannels[i];
					}
				}
			}
			OlError err = new OlError(ErrorCode.NoError);
			err.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, "Invalid Channel Number");
			throw new OlException(err, subsystem);
		}

		/// <summary>
		/// Gets the SupportedChannelInfo object for the specified physical channel.
		/// </summary>
		/// <param name="physicalChannel">Physical channel number.</param>
		/// <returns>An OpenLayers.SupportedChannelInfo object.</returns>
		public SupportedChannelInfo GetChannelInfo(int physicalChannel)
		{
			for(int i=0; i< mSupportedChannels.Length; i++)
			{
				// Physical numbers equal array positions as built, so this finds the entry at that
				// position or throws InvalidChannel.
				if (mSupportedChannels[i].PhysicalChannelNumber == physicalChannel)
				{
					return mSupportedChannels[i];
				}
			}
			
			OlError err = new OlError(ErrorCode.NoError);
			err.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, "Invalid Channel Number");
			throw new OlException(err, subsystem);
		}
	}
}
