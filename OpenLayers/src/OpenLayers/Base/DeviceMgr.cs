using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using Acquisition;

namespace OpenLayers.Base
{
    /// <summary>
    /// Create and manage devices.
    /// </summary>
    public sealed class DeviceMgr
    {
       //declare a logging object to be used for logging within this class
        private static Logger logger = new Logger(StringTable.ReadString(5116));

        /// <summary>
        /// Only devices in this device interface class are enumerated by HardwareAvailable and
        /// GetDeviceNames.
        /// </summary>
        internal static readonly Guid deviceClassGuid = new Guid("A093614D-016D-436B-AB8F-86D253667A7D");

        private DeviceMgr() { }

        /// <summary>Get the one and only instance of this singleton</summary>
        public static DeviceMgr Get()
        {
            return InstanceHolder.Instance;
        }
        /// <summary>
        /// Create a new instance of the Device class.
        /// </summary>
        /// <param name="deviceName">The Open Layers device name.</param>
        /// <returns>A new instance of the Device class.</returns>
        public Device GetDevice(string deviceName)
        {
            return new Device(deviceName);
        }
        /// <summary>
        /// Test whether OpenLayers hardware drivers are installed and there 
        /// is OpenLayers hardware available.
        /// </summary>
        /// <returns>
        /// True if there is OpenLayers hardware available, otherwise false.
        /// </returns>
        public bool HardwareAvailable()
        {
            bool bHardwareFound = false;
            int err;
            Guid systemGUID = new Guid(deviceClassGuid.ToByteArray());
            DeviceEnumerator devInfoMgr = new DeviceEnumerator(ref systemGUID, out err);

            // The loop ends when the enumerator reports error 259 for the next index, or when a
            // device's name property cannot be read. No devices at all returns false.
            for (int i = 0; ; i++)
            {
                DeviceEnumeratorItem devInfo = new DeviceEnumeratorItem(devInfoMgr, i, out err);
                if (err == DeviceEnumeratorItem.NoMoreItemsError) break;

                // The name buffer starts at a capacity of 100 characters.
                StringBuilder tmpStr = new StringBuilder(100);
                int res = devInfo.ReadInterfaceValue(StringTable.ReadString(5073), ref tmpStr);
                if (res == 0)
                {
                    bHardwareFound = true;
                }
                devInfo.Dispose();
                if (res != 0) break;
            }
            devInfoMgr.Dispose();
            return bHardwareFound;
        }
        /// <summary>
        /// Return a list of all Open Layers device names.
        /// </summary>
        /// <returns>
        /// An array containing the names of all Open Layers devices available.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This method detects the presence of Open Layers hardware and returns the names of
        /// all Open Layers devices that are currently installed on your computer.
        /// </para>
        /// <para>
        /// If no Open Layers devices exist, this method returns an empty string array.
        /// </para>
        /// </remarks>
        public string[] GetDeviceNames()
        {
            int err;
            ArrayList devNames = new ArrayList();
            Guid systemGUID = new Guid(deviceClassGuid.ToByteArray());
            DeviceEnumerator devInfoMgr = new DeviceEnumerator(ref systemGUID, out err);

            for (int i = 0; ; i++)
            {
                DeviceEnumeratorItem devInfo = new DeviceEnumeratorItem(devInfoMgr, i, out err);
                if (err == DeviceEnumeratorItem.NoMoreItemsError) break;

                StringBuilder tmpStr = new StringBuilder(100);
                int res = devInfo.ReadInterfaceValue(StringTable.ReadString(5073), ref tmpStr);
                // A failed property read stops the enumeration, so devices after that one are left
                // out of the list.
                if (res != 0) break;
                devNames.Add(tmpStr.ToString());

                devInfo.Dispose();
            }
            devInfoMgr.Dispose();

            // When there are no devices, an empty array is returned rather than null.
            string[] names = new string[devNames.Count];
            devNames.CopyTo(names);

            return names;
        }
        /// <summary>
        ///  Nested class for singleton patter
        ///  instance is only created when DeviceMgr.Get() method is accessed.
        /// 
        /// </summary>
        private class InstanceHolder
        {
            /// <summary>
            /// A nested holder with an explicit static constructor delays creation until Get is
            /// first called, and the runtime's type initialization guarantees a single instance.
            /// </summary>
            internal static readonly DeviceMgr Instance = new DeviceMgr();

            static InstanceHolder() { }
        }
    }
}
