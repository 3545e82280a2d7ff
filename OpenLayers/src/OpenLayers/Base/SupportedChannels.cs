using System;
using System.Collections;
using System.ComponentModel;
using Acquisition;
using OpenLayers.ZenreLia;
using OpenLayers.ZenreLia.DtAds;
using OpenLayers.ZenreLia.DtEnums;
using static OpenLayers.ZenreLia.DtIoctl;

namespace OpenLayers.Base
{
	/// <summary>
	/// Represents the list of supported channels for a subsystem.
	/// </summary>
	public class SupportedChannels
	{
		////////////////////////////////////////////////////////////////////////////////////////////
		// Private members
		////////////////////////////////////////////////////////////////////////////////////////////

		// True if we were able to query the detailed supported channel information from the driver.
		private bool m_detailedChannelInfoAvailable = false;

		//The list of supported channels details.
		private SupportedChannelInfo[] m_SupportedChannels;

        //parent subsystem
        internal SubsystemBase subsystem;

        internal Hashtable ChannelTable = new Hashtable();

        private Device m_device;

		////////////////////////////////////////////////////////////////////////////////////////////
		// Public interface
		////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Creates an instance of this class. 
		/// </summary>
        internal SupportedChannels(Device device, SubsystemBase parentSubsystem)
        {
            m_device = device;
            subsystem = parentSubsystem;
        }

		private static Logger logger = new Logger(StringTable.ReadString(3498));
		internal void ApplyTemperatureConfig()
		{
			// First initialize each of the SupportedChannelsInfo
			foreach(SupportedChannelInfo sc in m_SupportedChannels)
				sc.InitializeFromDevice();

            //initialize thermocouple type info for subsystems that use temperature sensors
            if (subsystem is AnalogInputSubsystem)
            {
                // This local shadows the field, so inside this block "subsystem" is the
                // AnalogInputSubsystem view of the same object.
                AnalogInputSubsystem subsystem = (AnalogInputSubsystem)this.subsystem;

                int maxChannels;
                // Unlike Initialize, this uses the currently configured ChannelType, so the loop
                // below may cover fewer or more channels than were created there.
                maxChannels = subsystem.ChannelType == ChannelType.Differential ? 
                    subsystem.MaxDifferentialChannels : subsystem.MaxSingleEndedChannels;

                //thermocouple
                if (subsystem.SupportsTemperatureDataInStream)
                {
                    if (subsystem.SupportsThermocouple || subsystem.SupportsRTD || subsystem.SupportsThermistor)
                    {
                        // The change flags are cleared before reading back from the driver, so the
                        // values copied below count as the unchanged baseline.
                        subsystem.thermocoupleConfigChanged = false;
                        subsystem.rtdConfigChanged = false;

                        //initialize thermocouple type info from the driver:
                        TemperatureSensorConfigInfo temperatureSensorConfigInfo =
                            subsystem.ConfigureTemperatureSensors(true);
                        EnumConverter thermocoupleTypeConverter = new EnumConverter(
                            typeof(ThermocoupleType));

                        // Any channel index past the end of m_SupportedChannels, ThermTypes or
                        // sensorConfigEntryList throws inside the try below and is skipped
                        // silently, so a short driver list leaves later channels at their
                        // defaults.
                        for (int thermocoupleChannel = 0;
                            thermocoupleChannel < maxChannels; 
                            thermocoupleChannel++)
                        {
                            try
                            {
                                // The driver value is converted by its text form, so it must match
                                // a ThermocoupleType member name; otherwise the throw skips the
                                // RTD and thermistor settings for this channel as well.
                                if (subsystem.SupportsThermocouple)
                                {
                                    m_SupportedChannels[thermocoupleChannel].ThermocoupleType = 
                                        (ThermocoupleType)thermocoupleTypeConverter.
                                        ConvertFromString(temperatureSensorConfigInfo.ThermTypes[
                                            thermocoupleChannel].ToString());
                                }

                                // The RTD and thermistor blocks depend on the channel's IOType, so
                                // only one of them applies to a given channel; the A, B and C
                                // fields in each entry mean RTD or thermistor coefficients
                                // depending on that type.
                                if (m_SupportedChannels[thermocoupleChannel].IOType ==
                                    IOType.Rtd)
                                {
                                    m_SupportedChannels[thermocoupleChannel].RTDType =
                                        temperatureSensorConfigInfo.sensorConfigEntryList[
                                        thermocoupleChannel].rtdType;

                                    m_SupportedChannels[thermocoupleChannel].RtdACoefficient =
                                        temperatureSensorConfigInfo.sensorConfigEntryList[
                                        thermocoupleChannel].CoefficientA;

                                    m_SupportedChannels[thermocoupleChannel].RtdBCoefficient =
                                        temperatureSensorConfigInfo.sensorConfigEntryList[
                                        thermocoupleChannel].CoefficientB;

                                    m_SupportedChannels[thermocoupleChannel].RtdCCoefficient =
                                        temperatureSensorConfigInfo.sensorConfigEntryList[
                                        thermocoupleChannel].CoefficientC;

                                    m_SupportedChannels[thermocoupleChannel].RtdR0 =
                                        temperatureSensorConfigInfo.sensorConfigEntryList[
                                        thermocoupleChannel].NominalResistance;
                                }

                                if (m_SupportedChannels[thermocoupleChannel].IOType ==
                                    IOType.Thermistor)
                                {
                                    m_SupportedChannels[thermocoupleChannel].
                                        ThermistorACoefficient = temperatureSensorConfigInfo.
                                        sensorConfigEntryList[thermocoupleChannel].CoefficientA;

                                    m_SupportedChannels[thermocoupleChannel].
                                        ThermistorBCoefficient = temperatureSensorConfigInfo.
                                        sensorConfigEntryList[thermocoupleChannel].CoefficientB;

                                    m_SupportedChannels[thermocoupleChannel].
                                        ThermistorCCoefficient = temperatureSensorConfigInfo.
                                        sensorConfigEntryList[thermocoupleChannel].CoefficientC;
                                }
                            }
                            catch(Exception)
                            {
                                //an exception indicates that this channel has temperature data in the
                                //data stream, but it is not setup as a thermocouple in the presently
                                //configured TedsList, so just leave it at the default value
                            }
                        }
                    }
                }
                
                //RTD
                if (subsystem.SupportsTemperatureDataInStream)
                {
                    // This asks the driver for the sensor settings a second time when RTD is
                    // supported, and the result is discarded.
                    if (subsystem.SupportsRTD)
                    {
                        //initialize RTD data from the driver:
                        subsystem.ConfigureTemperatureSensors(true);
                    }
                }            
            }
        }

		/// <summary>
		/// Retrieves the information for a specific supported channels.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public SupportedChannelInfo this[int index] 
		{
			get
			{
				// Only the upper bound is checked; a negative index gets the array's own
				// IndexOutOfRangeException instead of the InvalidChannel OlException.
				if(index>=m_SupportedChannels.Length)
				{
					// The error starts as NoError and is then set to InvalidChannel; every lookup
					// below reports a failed match the same way.
					OlError error = new OlError(ErrorCode.NoError);
					error.Code = ErrorCode.InvalidChannel;
					logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(2612));
					throw new OlException(error,subsystem);
				}
				return m_SupportedChannels[index];
			}
		}

        ////////////////////////////////////////////////////////////////////////////////////////////
		// Internal routines
		////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Creates a SupportedChannelInfo object as a wrapper around the enumerated features for
		/// a subsystem.
		/// </summary>
        internal void Initialize(DriverSession enumerator)
		{
			try
			{
				// When this query throws or returns false, the channels keep the one-to-one
				// defaults set below and IsValidated reports false.
				m_detailedChannelInfoAvailable = enumerator.TryQueryChannel((uint)m_device.BoardSerial, m_device.DeviceName,  subsystem.SubsystemType, subsystem.Element);
			}
			catch(Exception) // Ads driver and older ads driver
			{
				// Query failed; just use the default values which will be set below
				m_detailedChannelInfoAvailable = false;
			}
            
			m_SupportedChannels = new SupportedChannelInfo[subsystem.NumberOfChannels];
			// Single-ended is preferred whenever it is supported, so a subsystem that supports
			// both sizes this loop by MaxSingleEndedChannels even if it is set to differential.
			int channelCount = subsystem.SupportsSingleEnded?subsystem.MaxSingleEndedChannels:subsystem.MaxDifferentialChannels;
            for (int channel=0; channel < channelCount; channel++)
            {
				// Only the first channelCount slots are filled here; when NumberOfChannels is
				// larger, the remaining slots stay null until the driver callback fills them, and
				// the lookups below would throw on a null slot.
				m_SupportedChannels[channel] = new SupportedChannelInfo(subsystem,subsystem.SubsystemType, channel, -1, channel);
            };

			if(m_detailedChannelInfoAvailable)
			{
				// The driver callback is given only channelCount, not the full array length, and
				// may replace or refine the default entries.
				enumerator.FillSupportedChannels(this, channelCount);
			}
		}

        //Retrieves the physical channel number for the specified logical channel.
        //Returns false if the channel could not be found (does not exist).
        internal bool TryGetPhysicalChannel(SubsystemType type, int logicalChannel, ref short physicalChannel)
        {
            bool found = false;
            // A null slot left over from Initialize throws NullReferenceException here before any
            // match is found.
            for (int i = 0; i < m_SupportedChannels.Length; ++i)
            {
                // The first match in array order wins; later entries with the same type and
                // logical number are never returned.
                if (m_SupportedChannels[i].SubsystemType == type && m_SupportedChannels[i].LogicalChannelNumber == logicalChannel)
                {
                    // The physical number is narrowed to short without a range check, so values
                    // outside the short range wrap.
                    physicalChannel = (short)m_SupportedChannels[i].PhysicalChannelNumber;
                    found = true;
                    break;
                }
            }
            return found;
        }

        //Retrieves the physical channel number for the specified logical channel.
        //Returns false if the channel could not be found (does not exist).
        internal bool TryGetPhysicalChannelByWord(SubsystemType type, int logicalChannel, int logicalWord, ref short physicalChannel)
        {
            // This works like TryGetPhysicalChannel but also requires the logical word, for
            // channels that span several words.
            bool found = false;
            for (int i = 0; i < m_SupportedChannels.Length; ++i)
            {
                if (m_SupportedChannels[i].SubsystemType == type)
                    if (m_SupportedChannels[i].LogicalChannelNumber == logicalChannel)
                        if (m_SupportedChannels[i].LogicalChannelWord == logicalWord)
                        {
                            physicalChannel = (short)m_SupportedChannels[i].PhysicalChannelNumber;
                            found = true;
                            break;
                        }
            }
            return found;
        }

		// True if this object was able to initialize using the more detailed supported channels information
		internal bool IsValidated
		{
			get { return m_detailedChannelInfoAvailable; }
		}
		////////////////////////////////////////////////////////////////////////////////////////////
		// Internal Members
		////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Gets the number of supported channels. 
		/// </summary>
		public int Count 
		{
			get 
			{
				// This is the allocated length from NumberOfChannels, which can include slots that
				// Initialize never filled.
				return m_SupportedChannels.Length;
			}
		}

		/// <summary>
		/// Return an array of SupportedChannels - used primarily in tasks
		/// </summary>
		internal SupportedChannelInfo[] Channels
		{
			// The internal array itself is returned, so callers can change the entries this object
			// uses.
			get { return m_SupportedChannels; }
		}

		/// <summary>
		/// Returns a SupportedChannelInfo object corresponding to the indicated characteristics.
		/// </summary>
		public SupportedChannelInfo GetChannelInfo(SubsystemType ssType, int subsystemChannel)
		{
			for(int i=0;i<m_SupportedChannels.Length;i++)
			{
				if ((m_SupportedChannels[i].SubsystemType == ssType) && 
					(m_SupportedChannels[i].LogicalChannelNumber == subsystemChannel))
				{
					return m_SupportedChannels[i];
				}
			}
			OlError error = new OlError(ErrorCode.NoError); 
			error.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(2612));
			throw new OlException(error, subsystem);
		}

		/// <summary>
		/// Returns a SupportedChannelInfo object corresponding to the indicated characteristics.
		/// </summary>
		public SupportedChannelInfo GetChannelInfo(string name)
		{
			for(int i=0;i<m_SupportedChannels.Length;i++)
			{
				// Names are compared with ordinal string equality, so case matters; a null name
				// matches only an entry whose Name is null.
				if ((m_SupportedChannels[i].Name == name))
				{
					return m_SupportedChannels[i];
				}
			}
			OlError error = new OlError(ErrorCode.NoError); 
			error.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(2612));
			throw new OlException(error, subsystem);
		}
		
		/// <summary>
		/// Return a SupportedChannelInfo object corresponding to the indicated characteristics.
		/// </summary>
		/// <param name="ssType"></param>
		/// <param name="subsystemChannel"></param>
		/// <param name="channelWord"></param>
		/// <returns></returns>
		public SupportedChannelInfo GetChannelInfo(SubsystemType ssType, int subsystemChannel, int channelWord)
		{
			for(int i=0;i<m_SupportedChannels.Length;i++)
			{
				if (m_SupportedChannels[i].SubsystemType == ssType)
					if (m_SupportedChannels[i].LogicalChannelNumber == subsystemChannel)
						if (m_SupportedChannels[i].LogicalChannelWord == channelWord)
						{
							return m_SupportedChannels[i];
						}
			}
			OlError error = new OlError(ErrorCode.NoError); 
			error.Code = ErrorCode.InvalidChannel;
			logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(2612));
			throw new OlException(error, subsystem);
		}

        /// <summary>
		/// Returns a SupportedChannelInfo object corresponding to the indicated channel.
		/// </summary>
        public SupportedChannelInfo GetChannelInfo(int physicalChannel)
        {
            for (int i = 0; i < m_SupportedChannels.Length; i++)
            {
                // This searches across all subsystem types by physical number, so the first entry
                // with that number is returned whatever its type.
                if (m_SupportedChannels[i].PhysicalChannelNumber == physicalChannel)
                {
                    return m_SupportedChannels[i];
                }
            }
            OlError error = new OlError(ErrorCode.NoError);
            error.Code = ErrorCode.InvalidChannel;
            logger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(2612));
            throw new OlException(error, subsystem);
        }
	}
}
