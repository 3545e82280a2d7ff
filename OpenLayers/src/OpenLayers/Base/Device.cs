using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Acquisition;
using OpenLayers.ZenreLia;

namespace OpenLayers.Base
{

	/// <summary>
	/// The Device object is the object through which the user 
	/// will get access to all of the OpenLayers subsystem objects.	
	/// It   is   recommended   that   the   user   create   a   single   Device   object	 
	/// at   the   time   the   application   begins   and   keep   the   handle    of   the
	/// Device   obtained    stored   on a globally    accessible    variable    for the duration
	/// of    the    application.    All    of    the    subsystem     objects, DataBuffer	
	/// object,	 and	 SimulatenousStart	 object   are  created   from	 a	valid
	/// Device	 object.	 
	/// </summary>
	/// <seealso cref="SubsystemBase"/>
	/// <seealso cref="DataBuffer"/>
	/// <seealso cref="SimultaneousStart"/>
	/// <seealso cref="DeviceMgr"/>
	public class Device : IDisposable
	{
		private bool	_disposeCalled;
		private	SimultaneousStart _simultaneousStart;

		//info for the dll and driver
		private IntPtr _handle;
		internal string	   driverFilePath;
		private string   _driverName;
		private string	_deviceName;
		private long    _deviceNum;
		private string   _boardModelName;
		private string   _driverVersion;

		//device capabilities
		private int[] _numSubsystems = new int[6];
		private ArrayList	_numUndeterminedSubsystems;
		private bool  _supportsInternalAndExternalPower;
		private ArrayList _undisposedSubsystemsStack;

		/// <summary>
		/// Constructs a handle to a device on the PC.  If no device name is specified
		/// then the first device of the specified DriverType is returned.
		/// </summary>
		/// <param name="deviceName">
		/// The device name belonging to the device.
		/// </param>
		/// <exception cref="OlException">
		/// Thrown when the device parameter is not found or the specified device cannot be instatiated.
		/// </exception>
		public Device(string deviceName)
		{
			_handle = IntPtr.Zero;
			try
			{
				Initialize(deviceName);
			}
			catch (OlException)
			{
				throw;
			}
			// These are created only after Initialize succeeds. A Device whose constructor threw
			// can therefore reach the finalizer with a null subsystem list.
			_simultaneousStart = new SimultaneousStart();
			_undisposedSubsystemsStack = new ArrayList();
		}

		/// <summary>
		/// The finalizer runs Dispose, so the driver handle is closed even when the caller never
		/// disposed the Device.
		/// </summary>
		~Device()
		{
			Dispose();
		}

		private static Logger logger = new Logger("Device.cs");
		internal struct SubsystemCount
		{
			internal SubsystemType Subsystem;
			internal int ElementCount;
		}

		public void Dispose()
		{
			// The flag makes the handle close only once, across repeated Dispose calls and a
			// finalizer run after an explicit Dispose.
			if (!this._disposeCalled)
			{
				DisposeSubsystems();
				// The handle is cleared after closing, so DriverHandle reads IntPtr.Zero
				// afterwards.
				bool f = NativeDriver.CloseFile(_handle);
				_handle = IntPtr.Zero;
			}
			_disposeCalled = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets a handle to a SimultaneousStart object.
		/// </summary>
		public SimultaneousStart SimultaneousStart
		{
			get
			{
				return _simultaneousStart;
			}
		}

		/// <summary>
		/// FindDriver has to run first, because it sets the driver name used to load the manager
		/// library and the device number passed to every session read. Any failure after the handle
		/// is opened is reported as CannotOpenDriver, and the underlying exception is dropped.
		/// </summary>
		private void Initialize(string DevName)
		{
			logger.BeginScope("Initialize");

			ErrorCode status = ErrorCode.NoError;

            if (!FindDriver(DevName))
            {
                status = ErrorCode.CannotOpenDriver;
                throw new OlException(new OlError(status));
            }

			//open handle to driver file
			try
			{
				_handle = NativeDriver.OpenFile(this.driverFilePath);
			}
			catch (Exception)
			{
				status = ErrorCode.CannotOpenDriver;
				_handle = IntPtr.Zero;
				throw new OlException(new OlError(status));
			}

			try
			{
				using (DriverSession session = new DriverSession(DriverName + @"Mgr.dll"))
				{
					//determine number of subsystem elements on device
					int numResults = session.ReadDeviceInfo((uint)_deviceNum, DeviceName, out _boardModelName, ref _numSubsystems);

					//set num counter/timer subsystems
					int numCounterTimerSubsystems = 0;
					int numQuadDecSubsystems = 0;
					bool isQuad = false;

					// The driver reports one combined count for counter/timer elements. Each
					// element is classified by the flag read after its table layout is loaded, and
					// a set flag means quadrature decoder. For example, a reported count of 4 with
					// the flag set on one element stores 3 counter/timers and 1 quadrature
					// decoder. That replaces whatever quadrature decoder count ReadDeviceInfo
					// gave.
					for (int i = 0; i < _numSubsystems[(int)SubsystemType.CounterTimer]; i++)
					{
						session.LoadTableLayout((uint)_deviceNum, DeviceName, SubsystemType.CounterTimer, i);
						// ReadIndexFlag takes no element index, so it has to follow the
						// LoadTableLayout call for the same element.
						session.ReadIndexFlag(RegisterAddress.Register89, ref isQuad);
						if (isQuad == true)
						{
							numQuadDecSubsystems++;
						}
						else
						{
							numCounterTimerSubsystems++;
						}
					}

					_numSubsystems[(int)SubsystemType.CounterTimer] = numCounterTimerSubsystems;
					_numSubsystems[(int)SubsystemType.QuadratureDecoder] = numQuadDecSubsystems;

					//set the number of "undetermined" subsystems
					_numUndeterminedSubsystems = new ArrayList();
					// Stays 0 when the driver lacks the entry point and MissingMethodException is
					// caught.
					int numElements = 0;

					try
					{
						bool c = session.TryReadInt(
							   (uint)_deviceNum,
							   SubsystemType.Tachometer,
							   -1,
							   ChannelIndex.Channel25,
							   out numElements);
					}
					catch (System.MissingMethodException)
					{
						logger.WriteLineIfEnabled(LoggerLevel.Error, "Need updated driver to support" +
							"OpenLayers_Utility_Get_SubsystemElements_BoardModel()");
					}

					// Only a non-zero tachometer count is added to the list, so
					// GetNumSubsystemElements reports 0 tachometers otherwise.
					if (numElements != 0)
					{
						SubsystemCount ss;
						ss = new SubsystemCount();
						ss.ElementCount = numElements;
						ss.Subsystem = SubsystemType.Tachometer;
						_numUndeterminedSubsystems.Add(ss);
					}


					session.TryReadBool(
						(uint)_deviceNum,
						SubsystemType.AnalogInput,
						-1,
						ChannelIndex.Channel27,
						out _supportsInternalAndExternalPower);
				}
			}
			catch (Exception)
			{
				status = ErrorCode.CannotOpenDriver;
				throw new OlException(new OlError(status));
			}

			logger.EndScope("Initialize");

			//done with board
		}

		/// <summary>
		/// Function returns the CBO parameters for a specified device board.
		/// </summary>
		public HardwareInfo GetHardwareInfo() 
		{
			HardwareInfo info = new HardwareInfo();
			DtIoctl.HARDWARE_INFO hi = new DtIoctl.HARDWARE_INFO();

			DtIoctl.HardwareInfoInterop hiInterOp = new DtIoctl.HardwareInfoInterop(ref hi);

			ErrorCode status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_GET_BOARD_INFO, hiInterOp);

			if (status != 0)
			{
				throw new OlException(new OlError(status)); 
			}
			hi = hiInterOp.HardwareInfo;

			info.VendorId = hi.VendorId;
			info.DeviceId = hi.DeviceId;
			info.ProductId = hi.ProductId;
			// SerialNumber is unsigned, so values above int.MaxValue come out negative; for
			// example, 3000000000 reads as -1294967296. SetHardwareInfo casts back to uint, so the
			// same bits are written when the value is passed back unchanged.
			info.BoardId = (int)hi.SerialNumber;

			return info;
		}

		/// <summary>
		/// Sets the hardware info (CBO parameters) on the specified board.
		/// </summary>
		/// <param name="hardwareInfo">
		/// Contains the new CBO parameters.
		/// </param>
		/// <param name="key">
		/// Ensures the user did not inadvertently call this method.
		/// </param>
		public void SetHardwareInfo(HardwareInfo hardwareInfo, int key)
		{
			//verify that the user is not 
			//inadvertently calling the method.
			if (key != 195936478)
			{
				// Any other key value is refused before the driver is called.
				throw new OlException(new OlError(ErrorCode.AccessDenied));
			}

			DtIoctl.HARDWARE_INFO hi = new DtIoctl.HARDWARE_INFO();
			// The ID fields are narrowed to 16 bits, so values above 65535 lose their high bits;
			// for example, 65537 is written as 1.
			hi.VendorId = (ushort)hardwareInfo.VendorId;
			hi.DeviceId = (ushort)hardwareInfo.DeviceId;	
			hi.ProductId = (ushort)hardwareInfo.ProductId;
			hi.SerialNumber = (uint)hardwareInfo.BoardId;

			DtIoctl.HardwareInfoInterop oInterop = new DtIoctl.HardwareInfoInterop(ref hi);

			ErrorCode status = ErrorCode.NoError;

			status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_SET_BOARD_INFO, oInterop);
		
			if (status != 0)
			{
				throw new OlException(new OlError(status));
			}
		}

		// For internal device use
		internal DtIoctl.HARDWARE_INFO ReadHardwareInfo()
		{
			DtIoctl.HARDWARE_INFO hi = new DtIoctl.HARDWARE_INFO();
			DtIoctl.HardwareInfoInterop hiInterOp = new DtIoctl.HardwareInfoInterop(ref hi);
			ErrorCode status = ErrorCode.NoError;

			status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_GET_BOARD_INFO, hiInterOp);

			if (status !=0 )
			{
				throw new OlException(new OlError(status));
			}

			hi = hiInterOp.HardwareInfo;

			return hi;
		}

		// For internal device use
		internal void WriteHardwareInfo(DtIoctl.HARDWARE_INFO hardwareInfo)
		{
			DtIoctl.HardwareInfoInterop interOp = new DtIoctl.HardwareInfoInterop(ref hardwareInfo);

			ErrorCode status = ErrorCode.NoError;

			status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_SET_BOARD_INFO, interOp);

			if (status != 0)
			{
				throw new OlException(new OlError(status));
			}
		}

		// Used internally by the device class to get/set 
		// parameters for the Analog Output coupling information
		internal ErrorCode ReadCouplingParam(ref byte[] param)
		{
			// Unlike the public methods, the four coupling and current-source methods return the
			// driver status instead of throwing, so callers must check it. Reads pass the array
			// length as the read count, so the driver's value comes back in param.
			int returnedCount = 0;

			DtIoctl.HardwareParamInterop paramInterOp = new DtIoctl.HardwareParamInterop(
				DtIoctl.HW_PARAM_TYPE.HW_COUPLING, ref param, param.Length);

			//execture the control
			ErrorCode status = NativeDriver.DeviceIoControl(_handle, 
				(uint)DtIoctl.CBO_COMMAND_CODE.CBO_GET_HARDWARE_PARAM, paramInterOp, ref returnedCount);

			return status;
		}

		// Used internally by the device class to get/set 
		// parameters for the Analog Output current source information
		internal ErrorCode ReadCurrentSourceParam(ref byte[] param)
		{
			int returnedCount = 0;

			DtIoctl.HardwareParamInterop paramInterOp = new DtIoctl.HardwareParamInterop(
				DtIoctl.HW_PARAM_TYPE.HW_CURRENT_SOURCE, ref param, param.Length);

			//execture the control
			ErrorCode status = NativeDriver.DeviceIoControl(_handle, 
				(uint)DtIoctl.CBO_COMMAND_CODE.CBO_GET_HARDWARE_PARAM, paramInterOp, ref returnedCount);

			return status;
		}

		// Used internally by the device class to get/set 
		// parameters for the Analog Output coupling information
		internal ErrorCode WriteCouplingParam(ref byte[] param, ref int byteCount )
		{
			// Writes pass the whole array length as the input size, and the driver's byte count
			// comes back through byteCount.
			int inputBufferSize = param.Length;

			DtIoctl.HardwareParamInterop paramInterOp = new DtIoctl.HardwareParamInterop(
				DtIoctl.HW_PARAM_TYPE.HW_COUPLING, ref param, inputBufferSize);

			//execture the control
			ErrorCode status = NativeDriver.DeviceIoControl(_handle,
				(uint)DtIoctl.CBO_COMMAND_CODE.CBO_SET_HARDWARE_PARAM, paramInterOp, ref byteCount);

			return status;
		}

		// Used internally by the device class to get/set 
		// parameters for the Analog Output current source information
		internal ErrorCode WriteCurrentSourceParam(ref byte[] param, ref int byteCount)
		{
			int inputBufferSize = param.Length;

			DtIoctl.HardwareParamInterop paramInterOp = new DtIoctl.HardwareParamInterop(
				DtIoctl.HW_PARAM_TYPE.HW_CURRENT_SOURCE, ref param, inputBufferSize);

			//execture the control
			ErrorCode status = NativeDriver.DeviceIoControl(_handle,
				(uint)DtIoctl.CBO_COMMAND_CODE.CBO_SET_HARDWARE_PARAM, paramInterOp, ref byteCount);

			return status;
		}

		/// <summary>
		/// Gets the number of subsystem elements of a given type on the device.  
		/// </summary>
		/// <param name="ssType">
		/// Subsystem type for which to get the number of elements.
		/// </param>
		/// <returns>
		/// Number of subsystems of type ssType
		/// </returns>
		public int GetNumSubsystemElements(SubsystemType ssType)
		{
			// Tachometer counts live in the undetermined list. Every other type indexes
			// _numSubsystems by its enum value, so those values must stay within the six-slot
			// array.
			int numElements = 0;

			//determine if this subsystem has undetermined or static elements
			if (IsTachometer(ssType))
			{
				//undetermined -> search list
				for (int i = 0; i < _numUndeterminedSubsystems.Count; i++)
				{
					if (((SubsystemCount)_numUndeterminedSubsystems[i]).Subsystem == ssType)
					{
						numElements = ((SubsystemCount)_numUndeterminedSubsystems[i]).ElementCount;
						break;
					}
				}
			}
			else
			{
				//static -> use _numSubsystems
				numElements = _numSubsystems[(int)ssType];
			}

			return numElements;
		}

		/// <summary>
		/// Only the Tachometer type is treated as undetermined.
		/// </summary>
		internal bool IsTachometer(SubsystemType ssTypeParam)
		{
			bool returnval = false;

			bool isUndetermined = (ssTypeParam == SubsystemType.Tachometer) ? true : false;

			if (isUndetermined)
			{
				returnval = true;
			}
			return returnval;
		}

		/// <summary>
		/// Walks the device interfaces of the DeviceMgr class and stops at the first item whose
		/// "DriverName" value equals DevName exactly, with an ordinal, case-sensitive match. That
		/// value becomes DeviceName, and the item's "DeviceName" value becomes DriverName.
		/// </summary>
		internal bool FindDriver(string DevName)
		{
			bool returnval = false;
			int err;

			//list the devices for which has the specified subsystem type
			Guid deviceGuid = new Guid(DeviceMgr.deviceClassGuid.ToByteArray());
			DeviceEnumerator itor = new DeviceEnumerator(ref deviceGuid, out err);
			int index = 0;
			int res;
			while (true)
			{
				DeviceEnumeratorItem tmpItem = new DeviceEnumeratorItem(itor, index, out err);
				if (err == DeviceEnumeratorItem.NoMoreItemsError) //no item
				{
					break;
				}
			
				StringBuilder tmpString = new StringBuilder(100);

				res = tmpItem.ReadInterfaceValue("DriverName",ref tmpString);
				// A failed name read ends the whole search, so later items are not examined and
				// the method returns false.
				if (res != 0)
				{
					tmpItem.Dispose();
					break;
				}

				// Each value is copied out with ToString before the next read reuses the same
				// builder.
				string newDevName = tmpString.ToString();

				if (newDevName != DevName)
				{
					tmpItem.Dispose();
				}
				else
				{
					_deviceName = tmpString.ToString();
					returnval = true;
					//need to get the DriverHandle Info here
					driverFilePath = tmpItem.GetBoardName();	
					//get the driver name for this item
					res = tmpItem.ReadInterfaceValue("DeviceName",ref tmpString);
					
					logger.AssertIf(!(res == 0));
					
					_driverName = tmpString.ToString();
					
					//get the driver version
					_driverVersion = "Version not available";
					res = tmpItem.ReadDeviceValue("Version",ref tmpString);
					if (res == 0)
					{
						_driverVersion = tmpString.ToString();
					}

					//get the device number for this item
					res = tmpItem.ReadInterfaceValue("InstanceNumber",ref _deviceNum);
					logger.AssertIf(!(res == 0));
					
					tmpItem.Dispose();
					break;
				}
				index++;
			}

			itor.Dispose();
			return returnval;
		}
		
		/// <summary>
		/// Gets a pointer to AnalogInputSubsystem object with the specified id.
		/// </summary>
		/// <param name="element">
		/// The id of the AnalogInputSubsystem desired.
		/// </param>
		/// <returns>
		/// Handle to an AnalogInputSubsystem with the apropriate id.
		/// </returns>
		public AnalogInputSubsystem AnalogInputSubsystem(int element)
		{
		 
			AnalogInputSubsystem ss=null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				// Valid ids run from 0 to count - 1. With 2 elements, element 2 throws
				// InvalidElement, and with none, any id of 0 or above throws.
				if (element > GetNumSubsystemElements(SubsystemType.AnalogInput) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}

				ss = new AnalogInputSubsystem(this, element);
			}
			catch (Exception)
			{
				throw;
			}

			return ss;
		}

		
		/// <summary>
		/// Gets a handle to a DigitalInputSubsystem object.
		/// </summary>
		/// <param name="element">The id of the DigitalInputSubsystem desired.</param>
		/// <returns></returns>
		public DigitalInputSubsystem DigitalInputSubsystem(int element)
		{
		 
			DigitalInputSubsystem ss=null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				if (element > GetNumSubsystemElements(SubsystemType.DigitalInput) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}	

				ss = new DigitalInputSubsystem(this, element);
			}
			catch (Exception)
			{
				throw;
			}

			return ss;
		}

		/// <summary>
		/// Gets a handle to a QuadratureDecoderSubsystem object.
		/// </summary>
		/// <param name="element">The id of the QuadratureDecoderSubsystem desired.</param>
		/// <returns></returns>
		public QuadratureDecoderSubsystem QuadratureDecoderSubsystem(int element)
		{
		 
			QuadratureDecoderSubsystem ss=null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				if (element > GetNumSubsystemElements(SubsystemType.QuadratureDecoder) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}	

				ss = new QuadratureDecoderSubsystem(this, element);
			}
			catch (Exception)
			{
				throw;
			}

			return ss;
		}

		/// <summary>
		/// Gets a handle to a CounterTimerSubsystem object.
		/// </summary>
		/// <param name="element">the id of the CounterTimerSubsystem desired.</param>
		/// <returns></returns>
		public CounterTimerSubsystem CounterTimerSubsystem(int element)
		{

			CounterTimerSubsystem ss = null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				if (element > GetNumSubsystemElements(SubsystemType.CounterTimer) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}

				ss = new CounterTimerSubsystem(this, element);
			}
			catch (OlException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}

			return ss;
		}

		/// <summary>
		/// Gets a handle to a TachSubsystem object.
		/// </summary>
		/// <param name="element">The id of the CounterTimerSubsystem desired.</param>
		/// <returns></returns>
		public TachSubsystem TachSubsystem(int element)
		{
		 
			TachSubsystem ss=null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				// The tachometer bound comes from the undetermined list, so it is 0 when
				// Initialize recorded no tachometer.
				if (element > GetNumSubsystemElements(SubsystemType.Tachometer) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}	

				ss = new TachSubsystem(this, element);
			}
			catch (OlException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}

			return ss;
		}

		/// <summary>
		/// Gets a handle to an AnalogOutputSubsystem object.
		/// </summary>
		/// <param name="element">ID of the AnalogOutputSubsystem desired.</param>
		/// <returns></returns>
		public AnalogOutputSubsystem AnalogOutputSubsystem(int element)
		{
		 
			AnalogOutputSubsystem ss=null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				if (element > GetNumSubsystemElements(SubsystemType.AnalogOutput) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}	

				ss = new AnalogOutputSubsystem(this, element);
			}
			catch (Exception)
			{
				throw;
			}

			return ss;
		}

		/// <summary>
		/// Gets a handle to a DigitalOutputSubsystem object.
		/// </summary>
		/// <param name="element">ID of the DigitalOutputSubsystem desired.</param>
		/// <returns></returns>
		public DigitalOutputSubsystem DigitalOutputSubsystem(int element)
		{
		 
			DigitalOutputSubsystem ss=null;
			ErrorCode status = ErrorCode.NoError;

			try
			{
				if (element > GetNumSubsystemElements(SubsystemType.DigitalOutput) - 1)
				{
					status = ErrorCode.InvalidElement;
					throw new OlException(new OlError(status));
				}	

				ss = new DigitalOutputSubsystem(this, element); 
			}
			catch (Exception)
			{	
				throw;
			}

			return ss;
		}


        /// <summary>
        /// For diagnostic use only.
        /// Reads the specified register in the device.
        /// </summary>
        /// <param name="offset">
        /// Byte offset to the register within the device.
        /// </param>
        /// <param name="sizeInBytes">
        /// The size in bytes of the register.
        /// </param>
        /// <returns>
        /// The value of the register read.
        /// </returns>
        [CLSCompliant(false)]     
        public uint DiagReadReg(UInt32 offset, UInt32 sizeInBytes)
		{
			DtIoctl.REGISTER_INFO chi = new DtIoctl.REGISTER_INFO();
			
			chi.ulOffset = offset;
			chi.ulSize = sizeInBytes;

			DtIoctl.RegisterInterop cbo = new DtIoctl.RegisterInterop(ref chi);

			ErrorCode status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_READ_REGISTER, cbo);

			if (status != 0)
			{
				throw new OlException(new OlError(status)); 
			}

			return chi.ulData;
		}

        /// <summary>
        /// For diagnostic use only.
        /// Writes a value to the specified register on the device.
        /// </summary>
        /// <param name="offset">
        /// Byte offset to the register within the device.
        /// </param>
        /// <param name="data">
        /// The 32 bit value to write
        /// </param>
        /// <param name="sizeInBytes">
        /// The size of the register.
        /// </param>
        [CLSCompliant(false)] 
        public void DiagWriteReg(UInt32 offset, UInt32 data, UInt32 sizeInBytes)
		{
			DtIoctl.REGISTER_INFO chi = new DtIoctl.REGISTER_INFO();
			
			chi.ulOffset = offset;
			chi.ulData = data;
			chi.ulSize = sizeInBytes;

			DtIoctl.RegisterInterop cbo = new DtIoctl.RegisterInterop(ref chi);

			ErrorCode status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_WRITE_REGISTER, cbo);

			if (status != 0)
			{
				throw new OlException(new OlError(status)); 
			}
		}

		internal void RemoveSubsystem(SubsystemBase ss)
		{
			//Remove from SubsystemList
			_undisposedSubsystemsStack.Remove(ss);

		}

		private void DisposeSubsystems()
		{

			// The list is null when the constructor threw before creating it and the finalizer
			// then calls Dispose.
			if (_undisposedSubsystemsStack != null)
			{
				if (_undisposedSubsystemsStack.Count != 0)
				{
					ArrayList cloneStack;
					// Iterates over a copy so that removals through RemoveSubsystem during each
					// Dispose don't change the list being enumerated.
					cloneStack = new ArrayList(_undisposedSubsystemsStack);

					IEnumerator cloneStackEnum = cloneStack.GetEnumerator();
					while (cloneStackEnum.MoveNext())
					{
						SubsystemBase ss = (SubsystemBase)cloneStackEnum.Current;
						ss.Dispose();
					}
				}
			}
		}
		

        /// <summary>
        /// For diagnostic use only.
        /// Read a value from a gain/offset pot on the board.
        /// </summary>
        /// <param name="chipNum">
        /// The chip to access.
        /// </param>
        /// <param name="potNum">
        /// The pot on the chip.
        /// </param>
        /// <param name="regNum">
        /// The number of the register to read.
        /// </param>
        /// <returns></returns>
        [CLSCompliant(false)] 
        public uint DiagReadCalPot(UInt32 chipNum, UInt32 potNum, UInt32 regNum)
		{
			DtIoctl.CAL_POT_INFO cpi = new DtIoctl.CAL_POT_INFO();

			cpi.ulChipNum = chipNum;
			cpi.ulPotNum = potNum;
			cpi.ulRegNum = regNum;

			DtIoctl.CalPotInfoInterop cbo = new DtIoctl.CalPotInfoInterop(ref cpi);

			ErrorCode status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_READ_CAL_POT, cbo);

			if (status != 0)
			{
				throw new OlException(new OlError(status)); 
			}

			return cpi.ulData;
		}

        /// <summary>
        /// For diagnostic use only.
        /// Writes a value to a gain/offset pot on the board.
        /// </summary>
        /// <param name="chipNum">
        /// The number of the chip to access.
        /// </param>
        /// <param name="potNum">
        /// The pot on the chip
        /// </param>
        /// <param name="regNum">
        /// The register to write to.
        /// </param>
        /// <param name="dataVal">
        /// The value to write.
        /// </param>
        [CLSCompliant(false)] 
        public void DiagWriteCalPot(UInt32 chipNum, UInt32 potNum, UInt32 regNum, UInt32 dataVal)
		{
			DtIoctl.CAL_POT_INFO cpi = new DtIoctl.CAL_POT_INFO();

			cpi.ulChipNum = chipNum;
			cpi.ulPotNum = potNum;
			cpi.ulRegNum = regNum;
			cpi.ulData = dataVal;

			DtIoctl.CalPotInfoInterop cbo = new DtIoctl.CalPotInfoInterop(ref cpi);

			ErrorCode status = NativeDriver.DeviceIoControl(_handle, (uint)DtIoctl.CBO_COMMAND_CODE.CBO_WRITE_CAL_POT, cbo);

			if (status != 0)
			{
				throw new OlException(new OlError(status)); 
			}
		}


		// Used internally to query a parameter on a subsystem given a command code
		//I know it's ugly but I just could not find a better way to do this
		internal UInt32 ReadHardwareParam(SubsystemBase ss, DtIoctl.HW_PARAM_TYPE paramType)
		{
			uint val;
			int returnedCount = 0;

			// The 4-byte buffer is read back as a UInt32 in host byte order.
			byte[] readData = new byte[4];

			DtIoctl.HardwareParamInterop paramInterOp = new DtIoctl.HardwareParamInterop(paramType, 
				ref readData, readData.Length, ss.SubsystemType, ss.Element);

			ErrorCode status = NativeDriver.DeviceIoControl(_handle, 
				(uint)DtIoctl.CBO_COMMAND_CODE.CBO_GET_HARDWARE_PARAM, paramInterOp, ref returnedCount);

			if (status !=0 )
			{
				throw new OlException(new OlError(status)); 
			}

			val = System.BitConverter.ToUInt32(readData, 0);
			
			return val;
		}


        // For internal device use
		internal int[] ElementCounts 
		{
			get
			{
				// Returns the live array, not a copy, so writes through it change the counts this
				// Device reports.
				return this._numSubsystems;
			}
		}

		// For internal device use
		internal IntPtr DriverHandle 
		{
			get
			{
				return this._handle;
			}
		}

		// For internal device use
		internal string DriverFilePath
		{
			get
			{
				return this.driverFilePath;
			}
		}

		/// <summary>
		/// Name of the device driver.
		/// </summary>
		public string DriverName
		{
			get
			{
				return this._driverName;
			}
		}

		/// <summary>
		/// Name of the device.
		/// </summary>
		public string DeviceName
		{
			get
			{
				return this._deviceName;
			}
		}
		// For internal device use
		internal long BoardSerial
		{
			get
			{
				return this._deviceNum;
			}
		}

		/// <summary>
		/// String that identifies the board model.
		/// </summary>
		public string BoardModelName 
		{
			get
			{
				return this._boardModelName;
			}
		}

		/// <summary>
		/// The version of the device driver.  
		/// </summary>
		public string DriverVersion
		{
			get
			{
				string version;
				try
				{
					// Prefers the file version of OpenLayers.Device.dll in a folder named after
					// the driver under SystemDirectory. Any failure, such as a missing file, falls
					// back to the version read in FindDriver.
					string path = System.Environment.SystemDirectory;
					path = path + @"\" + this._driverName;
					path = path + @"\" + @"OpenLayers.Device.dll";
					System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
					version = fvi.FileVersion;

				}
				catch (Exception)
				{
					version = this._driverVersion;
				}


				return version;
			}
		}

		/// <summary>
		/// Indicates whether the device supports both internal and external power.
		/// </summary>
		public bool SupportsInternalAndExternalPower
		{
			get
			{
				return this._supportsInternalAndExternalPower;
			}
		}

		/// <summary>
		/// Getter only.  Gets the current power source.
		/// </summary>
		public PowerSource PowerSource
		{
			get
			{
				OlError olError = new OlError(ErrorCode.NoError);
				PowerSource returnVal = PowerSource.Internal;

				// Throws NotSupported both when the board lacks switchable power and when the
				// driver call fails. Otherwise the single returned byte is cast to PowerSource.
				if (this._supportsInternalAndExternalPower)
				{
					byte[] returnByte =  new byte[1];
					int retVal = 0;
					int inputBufferSize = returnByte.Length;

					DtIoctl.HardwareParamInterop paramInterOp = new DtIoctl.HardwareParamInterop(
						DtIoctl.HW_PARAM_TYPE.HW_POWER_SOURCE, ref returnByte, inputBufferSize);

					//execture the control
					ErrorCode status = NativeDriver.DeviceIoControl(_handle,
						(uint)DtIoctl.CBO_COMMAND_CODE.CBO_GET_HARDWARE_PARAM, paramInterOp, ref retVal);
					if (status == 0)
					{
						returnVal = (PowerSource)returnByte[0];
						return returnVal;
					}
					else
					{
						olError.Code = ErrorCode.NotSupported;
						throw new OlException(olError);
					}
				}
				else
				{
					olError.Code = ErrorCode.NotSupported;
					throw new OlException(olError);
				}
			}
            
		}

		// For internal device use only
		internal ArrayList Subsystems
		{
			get
			{
				// Returns the live list of undisposed subsystems, not a copy.
				return this._undisposedSubsystemsStack;
			}
		}
	}
}
