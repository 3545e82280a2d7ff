using System;
using OpenLayers;
using OpenLayers.Base;
using OpenLayers.DeviceCollection;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// <para>Describes the properties of a supported device channel. Use this object to get information
	/// about device channels - for example to determine what counter timer channels are supported.</para>
	///	<para>A SupportedChannelInfo object is retrieved using SupportedChannels contained in
	///	a SubsystemBase object.</para>
	/// </summary>
	/// <example><c>Visual Basic.Net</c> 
	/// <code lang="VB.NET">
	///Dim counterTimer As CounterTimer
	///Dim supportedChannels As SupportedChannels
	///Dim supChanInfo As SupportedChannelInfo
	///Dim counterTimerChannel As CounterTimerChannel
	///Dim index As Integer
	///
	/////Assume device dev has been set up and is operating....
	///counterTimer = dev.CounterTimer
	///supportedChannels = dev.CounterTimer.SupportedChannels
	///For index = 0 To supportedChannels.Count - 1
	///   supChanInfo = supportedChannels(index)
	///   If (supChanInfo.SubsystemType = SubsystemType.CounterTimer) Then
	///      counterTimerChannel = dev.CounterTimer.Channels(index)
	///      counterTimerChannel.FrequencyValue = 1000			'set to 1 kHz
	///      counterTimerChannel.ControlValue = CounterTimerChannel.ControlWord.Pulse
	///   End If
	///Next
	///counterTimer.Start()					'pulses now issued.
	/// </code>
	/// </example>  
	///  <example><c>C#</c> 
	/// <code lang="CS">
	/// CounterTimer counterTimer;
	/// SupportedChannels supportedChannels;
	/// SupportedChannelInfo supChanInfo;
	/// CounterTimerChannel counterTimerChannel;
	/// int index;
	///
	/// // Assume device has been set up and is operating....
	/// counterTimer = dev.CounterTimer;
	/// supportedChannels = dev.CounterTimer.SupportedChannels;
	/// for (index = 0; index &lt; supportedChannels.Count; index++)
	/// {
	///    supChanInfo = supportedChannels[index];
	///    if (supChanInfo.SubsystemType == SubsystemType.CounterTimer)
	///    {
	///       counterTimerChannel = dev.CounterTimer.Channels[index];
	///       counterTimerChannel.FrequencyValue = 1000;		//set to 1 kHz
	///       counterTimerChannel.ControlValue = CounterTimerChannel.ControlWord.Pulse;
	///    }
	/// }
	/// counterTimer.Start();			// Pulses now issued and can be accessed from scope, counter
	/// </code>
	/// </example>

		
	public class SupportedChannelInfo
	{
		private SubsystemBase mMySubsystem;		// Back pointer to owning SubsystemBase class instance
		private int mPhysicalChannelNumber;		// Physical Channel Number 
		private int mLogicalChannelNumber;		// Logical channel number
		private string mName;					// Channel name.
		
		internal SupportedChannelInfo (SubsystemBase mySubsystem, int logicalChannel, int physicalChannel)
		{
			mMySubsystem = mySubsystem;
			mLogicalChannelNumber = logicalChannel;
			mPhysicalChannelNumber=physicalChannel;
			
			// physicalChannel indexes the device-wide mapping, so BuildChannels must have stored
			// that slot first.
			int ss = mMySubsystem.mChannelSubsystemChannel[physicalChannel].mSubsystem;
			int chan = mMySubsystem.mChannelSubsystemChannel[physicalChannel].mSubsystemChannel;
			
			// For subsystem index 2 and an underlying channel named x, the name is "ss_ch_2_x".
			// Including the subsystem index keeps equal base names apart across subsystems.
			mName = "ss_ch_" + ss + "_" + ((OpenLayers.Base.SubsystemBase)mMySubsystem.mDevSubsystems[ss]).SupportedChannels[chan].Name;
			
			//Make sure that it's unique in the collection.
			mMySubsystem.SupportedChannels.nameToIndex.Add(mName,physicalChannel);
		}
		

		/// <summary>
		/// The subsystem object that contains this channel.
		/// </summary>
		/// <remarks>To get more information about the parent subsystem,
		/// use the device Subsystems collection or a subsystem class
		/// directly, if the derived subsystem class contains more subsystem
		/// info.</remarks>
		/// <example><c>Visual Basic.Net</c> 
		/// <code lang="VB.NET">
		///Dim supChanInfo As SupportedChannelInfo
		///Dim subsystemBase As SubsystemBase
		///
		///supChanInfo = dev.AnalogIn.SupportedChannels(0)
		///subsystemBase = supChanInfo.Subsystem
		///
		///Console.WriteLine("Listing device channels for subsystems...")
		///Console.WriteLine("-------------------------------------------")
		///Console.Write("Ss Type");Console.Write(Space(14));Console.Write("Subsystem Channel");Console.Write(Space(5));Console.Write("Physical Channel")
		///Console.WriteLine(" Channel Name")
		///Console.Write("-------");Console.Write(Space(14));Console.Write("----------------");Console.Write(Space(5));Console.Write("----------------");
		///Console.WriteLine(Space(16))
		///For index = 0 To dev.SubsystemCount - 1
		///   subsystemBase = dev.Subsystems(index)
		///   For j = 0 To subsystemBase.SupportedChannels.Count - 1
		///      supChanInfo = subsystemBase.SupportedChannels(j)
		///      Console.WriteLine(supChanInfo.SubsystemType.ToString() & Space(10) & supChanInfo.LogicalChannelNumber & Space(20) & supChanInfo.PhysicalChannelNumber & Space(12) & supChanInfo.Name)
		///   Next
		///Next
		///Console.WriteLine(Space(16))
		/// </code>
		///</example>
		///<example><c>C#</c> 
		/// <code lang="CS">
		/// SupportedChannelInfo supChanInfo = dev.AnalogIn.SupportedChannels[0];
		/// SubsystemBase subsystemBase = (SubsystemBase)supChanInfo.Subsystem;
		///
		///Console.WriteLine("Listing device channels for subsystems...");
		///Console.WriteLine("-------------------------------------------");
		///Console.Write("Ss Type");Console.Write(Space(14));Console.Write("Subsystem Channel");Console.Write(Space(5));Console.Write("Physical Channel")
		///Console.WriteLine(" Channel Name");
		///Console.Write("-------");Console.Write(Space(14));Console.Write("----------------");Console.Write(Space(5));Console.Write("----------------");
		///Console.WriteLine(Space(16));
		///
		/// for (int index=0; index< dev.SubsystemCount; index++)
		///{
		///   subsystemBase = dev.Subsystems[index];
		///      for (int j=0; j< subsystemBase.SupportedChannels.Count; j++)
		///	   {
		///      supChanInfo = subsystemBase.SupportedChannels[j];
		///      Console.WriteLine(supChanInfo.SubsystemType.ToString()
		///            + Space(10) 
		///            + supChanInfo.LogicalChannelNumber
		///            + Space(20) 
		///         + supChanInfo.PhysicalChannelNumber 
		///            + Space(12) 
		///            + supChanInfo.Name);
		///		}
		///}
		/// Console.WriteLine("-------------------------------------------");
		/// </code></example>
		public SubsystemBase Subsystem
		{	
			get
			{
				return mMySubsystem;
			}
		}
		
		/// <summary>
		/// The physical channel number.
		/// </summary>
		public int PhysicalChannelNumber 
		{
			get
			{
				return mPhysicalChannelNumber;
			}
		}

		/// <summary>
		/// The logical channel number.
		/// </summary>
		public int LogicalChannelNumber
		{
			get
			{
				return mLogicalChannelNumber;
			}
		}

		/// <summary>
		/// The channel name.
		/// </summary>
		/// <remarks>The name must be unique.</remarks>
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				// Assigning the name the channel already has also throws DuplicateChannelName,
				// because that name is still a key.
				if (mMySubsystem.SupportedChannels.nameToIndex.ContainsKey(value))
				{
					OlError err = new OlError(ErrorCode.DuplicateChannelName);
					throw new OlException(err, mMySubsystem);
				}
				else
				{
					// The stored physical index is read before Remove deletes the key. Swapping
					// these two lines would lose it.
					int hashValue = (int)mMySubsystem.SupportedChannels.nameToIndex[mName];
					mMySubsystem.SupportedChannels.nameToIndex.Remove(mName);
					mName = value;
				
					mMySubsystem.SupportedChannels.nameToIndex.Add(mName, hashValue);
				}
			}
		}
		
		/// <summary>
		/// Subsystem type for the channel.
		/// </summary>
		public SubsystemType SubsystemType
		{
			get
			{
				// SubsystemType, LogicalChannelWord and the settings below all come from the
				// underlying channel resolved through SubsystemChannel on every access; nothing is
				// cached here.
				return (SubsystemType)SubsystemChannel.SubsystemType;
			}
		}

		/// <summary>
		/// Channel word number (identifies a channel that is a member of a group of
		/// channels).
		/// </summary>
		public int LogicalChannelWord
		{
			get
			{
				return SubsystemChannel.LogicalChannelWord;
			}
		}

		// Used for AnalogInput subsystems, hides the implementation
		// detail of lower-level subsystem structure from the user.
		/// <summary>
		/// The sensor gain, used for analog input subsystem channels. Sensor gain/offset are
		/// needed to convert raw acqui values to uncalibrated voltage levels. Note that there
		/// may be sensor gain/offset calibration data corrections stored in the EEPROM that are
		/// not being reported here.
		/// </summary>
		public double SensorGain
		{	
			get
			{
				return SubsystemChannel.SensorGain;
			}
			set
			{
				try
				{
					// Errors from the underlying channel are rethrown as this namespace's
					// OlException with the same code and this subsystem as the source. The same
					// wrapping applies to the other setters.
					SubsystemChannel.SensorGain = value;
				}
				catch (OpenLayers.Base.OlException ex)
				{
					throw new OlException(new OlError((ErrorCode)ex.ErrorCode), mMySubsystem);
				}
			}
		}

		// Used by AnalogInput, hides implementation detail of two-level subsystem
		// structure and AnalogIn Subsystem.
		/// <summary>
		/// Sets the sensor offset, used for analog input subsystem channels. Sensor gain/offset are
		/// needed to convert raw acqui values to uncalibrated voltage levels. Note that there
		/// may be sensor gain/offset calibration data corrections stored in the EEPROM that are
		/// not being reported here.
		/// </summary>
		public double SensorOffset
		{
			get
			{
				return SubsystemChannel.SensorOffset;
			}
			set
			{
				try
				{
					SubsystemChannel.SensorOffset = value;
				}
				catch (OpenLayers.Base.OlException ex)
				{
					throw new OlException(new OlError((ErrorCode)ex.ErrorCode), mMySubsystem);
				}
			}
		}

		/// <summary>
		/// Coupling identifies whether direct or AC coupling is in use for a channel supporting direct and AC coupling.
		/// </summary>
		public CouplingType Coupling
		{
			get
			{
				return (CouplingType)SubsystemChannel.Coupling;
			}
			set
			{
				try
				{
					SubsystemChannel.Coupling = (OpenLayers.Base.CouplingType)value;
				}
				catch (OpenLayers.Base.OlException ex)
				{
					throw new OlException(new OlError((ErrorCode)ex.ErrorCode), mMySubsystem);
				}
			}
		}

		/// <summary>
		/// The load excitation (for IExtVoltDevice implementations).
		/// </summary>
		public ExcitationCurrentSource ExcitationCurrentSource
		{
			get
			{
				return (ExcitationCurrentSource)SubsystemChannel.ExcitationCurrentSource;
			}
			set
			{
				try
				{
					SubsystemChannel.ExcitationCurrentSource = (OpenLayers.Base.ExcitationCurrentSource)value;
				}
				catch (OpenLayers.Base.OlException ex)
				{
					throw new OlException(new OlError((ErrorCode)ex.ErrorCode), mMySubsystem);
				}
			}
		}

		/// <summary>
		/// The load excitation value (for IExtVoltDevice implementations).
		/// </summary>
		public double ExcitationCurrentValue
		{
			get
			{
				return SubsystemChannel.ExcitationCurrentValue;
			}
			set
			{
				try
				{
					SubsystemChannel.ExcitationCurrentValue = value;
				}
				catch (OpenLayers.Base.OlException ex)
				{
					throw new OlException(new OlError((ErrorCode)ex.ErrorCode), mMySubsystem);
				}
			}
		}

		/// <summary>
		/// This property explains the relationship between voltage, current, and the raw values.
		/// </summary>
		public IOType IOType
		{
			get
			{
				return (IOType)SubsystemChannel.IOType;
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		internal int SubsystemIndex
		{
			get
			{
				// The owning subsystem's mapping from device-wide position to underlying subsystem
				// index.
				return mMySubsystem.mChannelSubsystemChannel[mPhysicalChannelNumber].mSubsystem;
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		internal int SubsystemChannelIndex
		{
			get
			{
				return mMySubsystem.mChannelSubsystemChannel[mPhysicalChannelNumber].mSubsystemChannel;
			}
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		internal OpenLayers.Base.SupportedChannelInfo SubsystemChannel
		{
			get
			{
				// The channel is resolved through mChannelSubsystemChannel at the position given
				// by the physical number. That table must stay in step with the order
				// BuildChannels used.
				return ((OpenLayers.Base.SubsystemBase)(mMySubsystem.mDevSubsystems[SubsystemIndex])).SupportedChannels.Channels[SubsystemChannelIndex];
			}
		}
		
		private string GetSubsystemName(SubsystemType ssType)
		{
			string subsystemName = "";
			switch(ssType)
			{
				case SubsystemType.AnalogInput:
							subsystemName = "ai";
							break;

				case SubsystemType.AnalogOutput:
							subsystemName = "ao";
							break;

				case SubsystemType.CounterTimer:
							subsystemName = "ct";
							break;

				case SubsystemType.DigitalInput:
							subsystemName = "di";
							break;

				case SubsystemType.DigitalOutput:
							subsystemName = "do";
							break;

				case SubsystemType.QuadratureDecoder:
							subsystemName = "qd";
							break;

				case SubsystemType.Tachometer:
							subsystemName = "tm";
							break;
			}
			return subsystemName;
		}
	}//SupportedChannelInfo
}
