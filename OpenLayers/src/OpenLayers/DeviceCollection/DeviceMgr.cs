using System;
using System.Collections;
using System.Runtime.InteropServices;
using Acquisition;

namespace OpenLayers.DeviceCollection
{
    /// <summary>
	/// This class provides methods for accessing your devices.
    /// </summary>
	public sealed class DeviceMgr 
	{
		private OpenLayers.Base.DeviceMgr m_deviceMgr = 
			OpenLayers.Base.DeviceMgr.Get();

		// We do not expose a public constructor.
		private DeviceMgr()
		{
		}

		/// <summary>
		/// Both the logger name and the Guid are loaded from the string table when the class is
		/// first used.
		/// </summary>
		private static Logger m_logger = new Logger(StringTable.ReadString(5116));

		internal static readonly Guid managerGuid = new Guid(StringTable.ReadString(5135));

		#region Static Methods

		/// <summary>
		/// Gets the instance of the <c>DeviceMgr</c> that can be used to reference any device.
		/// </summary>
		public static DeviceMgr Get()
		{
			// The nested holder defers creating the single instance until Get is first called,
			// using the runtime's thread-safe static initialization.
			return InstanceHolder.instance;
		}
		#endregion

		/// <summary>
		/// Gets the <c>Device</c> with the given name.
		/// </summary>
		public Device GetDevice(string deviceName)
		{
			// A new Device wrapper is returned on every call; nothing is cached by name.
			return new Device(deviceName);
		}

		/// <summary>
		/// Returns true if there is supported hardware installed in the computer.
		/// </summary>
		public bool HardwareAvailable()
		{
			bool foundHardware = false;

			string[] deviceNames = GetDeviceNames();

			if (deviceNames.Length > 0) 
			{
				foundHardware = true;
			}

			return foundHardware;
		}

		/// <summary>
		/// Returns the names of all boards recognized on the current system.
		/// </summary>
		public string[] GetDeviceNames()
		{
			const uint productCodeOffset     = (uint) 0xFF0050;
			const uint productCodeSize       = (uint)       4;
			const uint boardIdSize           = (uint)       1;
			const uint ssjBoardIdOffset      = (uint) 0xFF0054;
			const uint nameStringSize        = (uint) 1;
			const uint nameStringOffset      = (uint) 0xFF0040;
			const uint constDeviceNameLength = (uint) 16;

			// Starts from the base library's name list and keeps only the entries that pass the
			// register checks below.
			string[] deviceNames = m_deviceMgr.GetDeviceNames();

			Hashtable expectedDevices = new Hashtable();
			string[] foundDevices;
			ArrayList nameList = new ArrayList();

			try {

				for (int i=0; i<deviceNames.Length; i++) {
					OpenLayers.Base.Device device = m_deviceMgr.GetDevice(deviceNames[i]);
		
					try {

						// Read the product code of the board.
						uint productCode = device.DiagReadReg(productCodeOffset, productCodeSize);
						// Zero and all-ones product codes are treated as no usable board and
						// skipped.
						if (productCode > 0) {
							if (productCode < uint.MaxValue) {
								// Get the Device Name for this device:
								char[] nameString = new char[constDeviceNameLength];
								// Reads the name one byte register at a time, taking a fixed 16
								// characters.
								for (uint j=0; j<constDeviceNameLength; j++) {
									uint readBuffer = device.DiagReadReg(nameStringOffset + j, nameStringSize);
									nameString[j] = (char) readBuffer;
								}

								// Determine the number of devices per board
								if (!expectedDevices.ContainsKey(productCode)) {
									// The count is read only the first time a product code appears
									// and is stored as a countdown; later devices with the same
									// code only decrement it until it reaches zero.
									uint numDevices = device.DiagReadReg(ssjBoardIdOffset, boardIdSize);
									expectedDevices.Add(productCode, numDevices);
								}
			
								// Decrement the number of expected devices by one.
								expectedDevices[productCode] = (uint) expectedDevices[productCode] - 1;

								// If all devices have been found, add to the list of device names
								if ((uint) expectedDevices[productCode] == 0) {
									int nullTerminatorIndex = Array.IndexOf(nameString, '\0');
									// If no null terminator was found, set it to the end of the array
									if (nullTerminatorIndex == -1) {
										nullTerminatorIndex = nameString.Length;
									}
									// Add the name to the list
									nameList.Add(new string(nameString,0, nullTerminatorIndex));
									// Start a new countdown for the next board with this code.
									expectedDevices.Remove(productCode);
								}
							}
						}
					} catch  {

						// Boards whose registers cannot be read are skipped.

					}

					// Runs even when the register reads failed, because the empty catch above
					// swallows the error.
					device.Dispose();
				}

				foundDevices = new string[nameList.Count];
				nameList.CopyTo(foundDevices);
			} catch (OpenLayers.Base.OlException oe) {
				throw new OlException(new OlError((ErrorCode) oe.ErrorCode));
			}

			return foundDevices;
		}

		private class InstanceHolder
		{
			internal static readonly DeviceMgr instance;

			static InstanceHolder()
			{
				instance = new DeviceMgr();
			}
		}
	}
}
