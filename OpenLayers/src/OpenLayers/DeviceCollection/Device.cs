using System;
using System.Collections;
using OpenLayers.Base;
using Acquisition;

namespace OpenLayers.DeviceCollection
{	
	/// <summary>
	/// This class encapsulates an OpenLayers DAQ or signal conditioner device collection
	/// and it provides methods to access and work with the corresponding subsystems.
	/// </summary>
	public class Device : IDisposable
	{
		#region Declerations

		const uint DiagRegCollectionName = 0xFF0040;
		const uint DiagRegDeviceCollectionId = 0xFF0050;
		const uint DiagRegNumDevices = 0xFF0054;
		const uint DiagRegDeviceCollectionElement = 0xFF0055;
		const uint DiagRegIsMasterDevice = 0xFF0056;
		const uint CollectionNameMax = 16;

		bool m_bDisposed = false;
		string m_sDeviceName;
		Base.Device [] m_aCollectionDevices;
		SimultaneousStart m_eSimultaneousStart;
		int m_nMasterIndex;
		uint m_uCollectionId;
		uint m_uNumberOfDevices;
        /// <summary>
        /// One slot per SubsystemType, indexed by the enum's integer value, so those values must
        /// run from zero without gaps to stay inside this array.
        /// </summary>
        int[] m_aSSTypeCounts = new int[Enum.GetValues(typeof(SubsystemType)).Length];
		Base.DeviceMgr m_eBaseDevMgr = Base.DeviceMgr.Get();

		ArrayList m_eSubsystems;

        /// <summary>
        /// Instantiate a Device object
        /// </summary>
        /// <param name="deviceName"></param>
		public Device(string deviceName)
		{
			m_eSimultaneousStart = new SimultaneousStart(this);
			m_eSubsystems = new ArrayList();

			try
			{
                this.DeviceCollectionInitialize(deviceName);
			}
			catch (OlException ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Private default constructor to prevent accidentail use.
		/// </summary>
		private Device()
		{
			throw new NotImplementedException("Improper usage.");
		}

        static Logger logger = new Logger(StringTable.ReadString(6468));
		
		/// <summary>
		/// Destroys a Device object.
		/// </summary>
		~Device()
		{
			// The finalizer goes through the same Dispose path, so the boards are released even if
			// the caller never disposes.
			Dispose();
		}

		/// <summary>
		/// Disposes of the device object and it's resources.
		/// </summary>
		public void Dispose()
		{
			// Cleanup runs only once; later calls just mark the object disposed again and suppress
			// finalization.
			if( !m_bDisposed )
			{
				// Subsystems created from this collection are released before the boards of the
				// collection.
				DisposeSubsystems();

				for (int i = 0; i < m_uNumberOfDevices; i++)
				{
					if (m_aCollectionDevices[i] != null)
					{
						m_aCollectionDevices[i].Dispose();
					}
				}
                if (m_aCollectionDevices != null)
                {
                    m_aCollectionDevices.Initialize();
                }
			}
			m_bDisposed = true;
			// Dispose has already run here, so the finalizer must not run it a second time.
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Implementation

        /// <summary>
        /// Performs Device Collection initialization operations.
        /// </summary>
        private void DeviceCollectionInitialize(string deviceName)
        {
            logger.BeginScope("DeviceCollectionInitialize");

            int i = 0;
            bool bFoundCollection = false;
            ErrorCode eError = ErrorCode.NoError;
            // Every board known to the manager is opened and checked; the boards that do not
            // belong to the named collection are disposed below.
            string[] aDeviceNames = m_eBaseDevMgr.GetDeviceNames();

            for (int nDevIndex = 0; nDevIndex < aDeviceNames.Length; nDevIndex++)
            {
                OpenLayers.Base.Device eDev = m_eBaseDevMgr.GetDevice(aDeviceNames[nDevIndex]);
                uint uCollectionId = 0;
                
                try
                {
                    // A board whose collection register cannot be read is skipped and never
                    // becomes part of the collection.
                    uCollectionId = eDev.DiagReadReg(DiagRegDeviceCollectionId, 4);
                }
                catch(Exception)
                {
                    continue;
                }

                // Both 0 and uint.MaxValue mean the board is not in any collection.
                if (uCollectionId > 0 && uCollectionId < uint.MaxValue)
                {
                    // Get device's collection name
                    #region Get collection name
                    
                    char[] aCharName = new char[CollectionNameMax];
                    // The name is read one byte per register from 16 consecutive addresses
                    // starting at DiagRegCollectionName.
                    for (uint uCharPos = 0; uCharPos < CollectionNameMax; uCharPos++)
                    {
                        uint uCharVal = eDev.DiagReadReg(DiagRegCollectionName + uCharPos, 1);
                        aCharName[uCharPos] = (Char)uCharVal;
                    }

                    // The name ends at the first NUL; with no NUL all 16 characters are kept. For
                    // example "AB" followed by NULs gives a length of 2.
                    int nLogicalNameLength = Array.IndexOf(aCharName, '\0');
                    if (nLogicalNameLength == -1)
                    {
                        nLogicalNameLength = aCharName.Length;
                    }
                    // Convert char array to String, terminating at the index of NULL
                    string sCharString = new String(aCharName, 0, nLogicalNameLength);
                    #endregion

                    // Compare device's collection name
                    if (deviceName == sCharString)
                    {
                        // The first matching board sets the expected board count, the collection
                        // id and the starting counts; later boards can only lower those counts.
                        if (bFoundCollection == false)
                        {
                            bFoundCollection = true;

                            // The array is sized from the first board's count, and element numbers
                            // read later index it directly. An element number at or above this
                            // count throws.
                            this.m_uNumberOfDevices = eDev.DiagReadReg(DiagRegNumDevices, 1);
                            this.m_aCollectionDevices = new Base.Device[this.m_uNumberOfDevices];
                            this.m_uCollectionId = uCollectionId;
                            this.m_sDeviceName = sCharString;

                            // Calculate the number of logical subsystem elements known
                            // to all devices in the collection.
                            
                            Array aSsTypeValues = Enum.GetValues(typeof(SubsystemType));

                            foreach (SubsystemType eSsType in aSsTypeValues)
                            {
                                int nCount = eDev.GetNumSubsystemElements((Base.SubsystemType)eSsType);
                                this.m_aSSTypeCounts[(int)eSsType] = nCount;
                            }
                        }
                        else //found another device in collection
                        {
                            //Confirm this is the same collection
                            if( uCollectionId != this.m_uCollectionId)
                            {
                                // A second board with the same name but another id means two
                                // groups share the name, so the boards gathered so far are
                                // disposed before throwing.
                                for (i = 0; i < this.m_aCollectionDevices.Length; i++)
                                {
                                    if (this.m_aCollectionDevices[i] != null)
                                    {
                                        this.m_aCollectionDevices[i].Dispose();
                                    }
                                }
                                eDev.Dispose();
                                eError = ErrorCode.CollectionNameMismatch;
                                throw new OlException(new OlError(eError));
                            }

                            /* The minimum number of logical subsystems is equal
                             * to the lowest count known by an individual device.
                             */
                            Array aSsTypeValues = Enum.GetValues(typeof(SubsystemType));
                            foreach (SubsystemType eSsType in aSsTypeValues)
                            {
                                int nCount = 0;

                                if (eSsType == SubsystemType.AnalogInput || eSsType == SubsystemType.AnalogOutput)
                                {
                                    nCount = eDev.GetNumSubsystemElements((Base.SubsystemType)eSsType);

                                    // If the device supports analog output, test the last channel;
                                    // if the test fails, assume no outputs are available.

                                    if (eSsType == SubsystemType.AnalogOutput && nCount > 0)
                                    {
                                        using (DriverSession restart = new DriverSession(eDev.DriverName + StringTable.ReadString(549)))
                                        {
                                            restart.LoadTableLayout((uint)eDev.BoardSerial, eDev.DeviceName, Base.SubsystemType.AnalogOutput, (nCount - 1));

                                            bool bAvailable;
                                            // Only the last element (nCount - 1) is probed. A
                                            // false result sets this board's analog output count
                                            // to 0, and the minimum below then sets it to 0 for
                                            // the whole collection.
                                            restart.TryReadBool((uint)eDev.BoardSerial, Base.SubsystemType.AnalogOutput, (nCount - 1), ChannelIndex.Channel21, out bAvailable);
                                            if (!bAvailable)
                                            {
                                                nCount = 0;
                                            }
                                        }
                                    }
                                }
                                // The collection count is kept as the smallest count seen across
                                // the boards.
                                if (nCount < m_aSSTypeCounts[(Int32)eSsType])
                                {
                                    m_aSSTypeCounts[(Int32)eSsType] = nCount;
                                }
                            }
                        }

                        // Retrieve the device's element number
                        uint uDevCollectionElement = eDev.DiagReadReg(DiagRegDeviceCollectionElement, 1);
                        // Retrieve the device's master state
                        uint uDevMasterState = eDev.DiagReadReg(DiagRegIsMasterDevice, 1);
                        // Any nonzero register value marks the master. If several boards report
                        // it, the last one scanned wins; if none does, the master index stays 0.
                        bool bDevMasterState = System.Convert.ToBoolean(uDevMasterState);

                        if (bDevMasterState)
                        {
                            m_nMasterIndex = (Int32)uDevCollectionElement;
                        }

                        // The slot is the board's own element number, so array order follows the
                        // hardware numbering and not the order in which the names were listed.
                        m_aCollectionDevices[(Int32)uDevCollectionElement] = eDev; // add to the collection
                        // This count of added boards is checked against the expected count after
                        // the scan.
                        i++; // keep count of added devices
                    }
                    else //Device isn't part of this collection, dispose it.
                    {
                        // Only boards in the matching collection are kept; all others are released
                        // here.
                        eDev.Dispose();
                    }
                }
                else
                {
                    eDev.Dispose();
                }
            }

            // CollectionNotFound means no board had a matching name. CollectionDeviceCountMismatch
            // means the number of boards found differs from the count the first board reported,
            // and in that case all gathered boards are disposed first.
            if (!bFoundCollection)
            {
                eError = ErrorCode.CollectionNotFound;
                throw new OlException(new OlError(eError));
            }
            else if (i != m_uNumberOfDevices) //Verify that expected number of devices were found
            {
                for (Int32 j = 0; j < m_aCollectionDevices.Length; j++)
                {
                    if (m_aCollectionDevices[j] != null)
                    {
                        m_aCollectionDevices[j].Dispose();
                    }
                }
                eError = ErrorCode.CollectionDeviceCountMismatch;
                throw new OlException(new OlError(eError));
            }

            logger.EndScope("DeviceCollectionInitialize");
        }

		/// <summary>
		/// Method to retrieve hardware information for the device collection.
		/// </summary>
        /// <returns>HardwareInfo structure</returns>
		public HardwareInfo GetHardwareInfo()
		{
			HardwareInfo sHwInfo;
			sHwInfo.CollectionId = (int)CollectionId;
			sHwInfo.NumberOfDevices = (int)NumberOfDevices;
			OpenLayers.Base.HardwareInfo sDevHwInfo;
            try
            {
                // Hardware info comes from the master board only, and only its VendorId is copied.
                // The base error code is cast straight into this namespace's ErrorCode, so the
                // numeric codes must match.
                sDevHwInfo = m_aCollectionDevices[this.MasterIndex].GetHardwareInfo();
            }
			catch(Base.OlException ex)
			{
				throw new OlException(new OlError((ErrorCode) ex.ErrorCode));
			}
			
			sHwInfo.VendorId = sDevHwInfo.VendorId;
			return sHwInfo;
		}

        /// <summary>
        /// Method to find the number of logical subsystem elements
        /// which are known by all members of the device collection.
        /// </summary>
        /// <param name="ssType">OpenLayers.DeviceCollection.SubsystemType</param>
        /// <returns></returns>
		public int GetNumSubsystemElements(SubsystemType ssType)
		{
			// This is the minimum count across all boards. A type value outside the enum throws
			// IndexOutOfRangeException.
			return m_aSSTypeCounts[(int)ssType]; 
		}

		/// <summary>
		/// Method to return an instance of an AnalogInputSubsystem class.
		/// </summary>
		/// <param name="element">element number, zero indexed</param>
		/// <returns>instance of the AnalogInputSubsystem object</returns>
		/// <exception cref="OpenLayers.DeviceCollection.OlException"/>
		public AnalogInputSubsystem AnalogInputSubsystem(int element)
		{
			AnalogInputSubsystem aiss = null; // cache the instance
			ErrorCode eError = ErrorCode.NoError; // default error
			// Only the upper bound is checked. With a count of 4, elements above 3 are rejected;
			// with a count of 0, every element from 0 up is rejected.
			try
			{
				// Validate the subsystem number
				if(element > this.GetNumSubsystemElements(SubsystemType.AnalogInput) - 1)
				{
					eError = ErrorCode.InvalidElement;
					throw new OlException(new OlError(eError));
				}
				aiss = new AnalogInputSubsystem(this, element);
			}
			catch(Base.OlException ex)
			{
				throw new OlException(new OlError((ErrorCode) ex.ErrorCode));
			}
			catch(Exception ex)
			{
                throw ex;
			}
			return aiss;
		} // method AnalogInputSubsystem

		/// <summary>
		/// Method to return an instance of an AnalogOutputSubsystem class.
		/// </summary>
		/// <param name="element">element number, zero indexed</param>
		/// <returns>instance of the AnalogOutputSubsystem object</returns>
		/// <exception cref="OpenLayers.DeviceCollection.OlException"/>
		public AnalogOutputSubsystem AnalogOutputSubsystem(int element)
		{
			AnalogOutputSubsystem aoss = null; // cached instance
			ErrorCode eError = ErrorCode.NoError; // default error
			try
			{
				// Validate the element number
				if(element > this.GetNumSubsystemElements(SubsystemType.AnalogOutput) - 1)
				{
					eError = ErrorCode.InvalidElement;
					throw new OlException(new OlError(eError));
				}
				aoss = new AnalogOutputSubsystem(this, element);
			}
			catch(Base.OlException ex)
			{
				throw new OlException(new OlError((ErrorCode) ex.ErrorCode));
			}
			catch(Exception ex)
			{
			    if (aoss != null)
			    {
			        aoss.Dispose();
			    }
				throw ex;	
			}
			return aoss;
		} // method AnalogOutputSubsystem

		#endregion

		#region Internal

		/// <summary>
		/// Method to facilitate removing a derived subsystem's instance from
		/// the device's internal collection tracking object.
		/// </summary>
		/// <param name="subsystem"></param>
        internal void RemoveSubsystem(SubsystemBase subsystem)
        {
            // Removing an instance that is not tracked has no effect.
            m_eSubsystems.Remove(subsystem);
        }

		#endregion

		#region Private

		/// <summary>
		/// Method to cleanup subsystem resources.
		/// </summary>
		private void DisposeSubsystems()
		{
			if (m_eSubsystems != null)
			{
				if(m_eSubsystems.Count != 0)
				{
					// A copy is enumerated so that a subsystem removing itself through
					// RemoveSubsystem while disposing cannot invalidate the enumeration.
					ArrayList aSubsystems = new ArrayList(m_eSubsystems);
					System.Collections.IEnumerator myEnumerator = 
						aSubsystems.GetEnumerator();
					while ( myEnumerator.MoveNext() )
					{
						SubsystemBase eSs = (SubsystemBase)myEnumerator.Current;
                        eSs.Dispose();
					}
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Property returning the device collection's name.
		/// </summary>
		public string DeviceName
		{
			get{ return m_sDeviceName; }
		}

		/// <summary>
		/// Returns an array of the collection's base devices.
		/// </summary>
		public Base.Device[] CollectionDevices
		{
			// This returns the live array and not a copy. Its length is the expected board count,
			// and each entry sits at its board's element number.
			get{ return m_aCollectionDevices; }
		}

		/// <summary>
		/// Property to access the device collection's simultaneous start settings.
		/// </summary>
		public SimultaneousStart SimultaneousStart
		{
			get{ return m_eSimultaneousStart; }
		}

		/// <summary>
		/// Property to return the collection master device's collection element.
		/// </summary>
		public int MasterIndex
		{
			get{return m_nMasterIndex;}
		}

		/// <summary>
		/// Internal accessor for collection id.
		/// </summary>
		internal uint CollectionId
		{
			get{ return m_uCollectionId; }
		}

		/// <summary>
		/// Internal accessor for number of devices.
		/// </summary>
		internal uint NumberOfDevices
		{
			get{ return m_uNumberOfDevices; }
		}

		/// <summary>
		/// Number of subsystem elements of each subsystem type known to
		/// all devices in the collection.
		/// </summary>
		internal int[] SubsystemElementCounts 
		{
			get
			{
				// This returns the live counts array, so any write to it changes what
				// GetNumSubsystemElements reports.
				return m_aSSTypeCounts;
			}
		}

		/// <summary>
		/// Internal collection manager.
		/// </summary>
		internal ArrayList Subsystems
		{
			get{ return m_eSubsystems; }
		}
		#endregion
	}
}
