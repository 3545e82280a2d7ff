namespace Acquisition
{
    using System;
    using System.Runtime.InteropServices;

    internal class DeviceEnumerator : IDisposable
    {
        private const uint DigcfDefault = 0x00000001;

        private const uint DigcfPresent = 0x00000002;

        private const uint DigcfAllClasses = 0x00000004;

        private const uint DigcfProfile = 0x00000008;

        private const uint DigcfDeviceInterface = 0x00000010;
        private IntPtr deviceInfoSet;
        private Guid classId;
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Opens the device information set of the present devices that expose an interface of the given class.
        /// </summary>
        /// <param name="classGuid">Identifier of the device interface class.</param>
        /// <param name="result">Holds a Win32 error code.</param>
        public DeviceEnumerator(ref Guid classGuid, out int result)
        {
            // If construction throws, GetPointer returns this value; callers must compare against
            // it and InvalidHandleValue before using the set.
            deviceInfoSet = SetupApi.InvalidParameterValue;
            result = 0;
            try
            {
                // Set this here in case something has an error we don't trap.
                result = SetupApi.InvalidParameterValue.ToInt32();

                // A copy of the caller's Guid, returned by GetClassId.
                this.classId = classGuid;

                deviceInfoSet = SetupApi.SetupDiGetClassDevsA(ref classGuid, 0, IntPtr.Zero, DigcfPresent | DigcfDeviceInterface);

                if (deviceInfoSet == SetupApi.InvalidHandleValue)
                {
                    result = Marshal.GetLastWin32Error();
                }
                else
                {
                    result = 0;
                }
            }
            catch (Exception)
            {
                deviceInfoSet = SetupApi.InvalidParameterValue;
            }
        }

        /// <summary>
        /// Finalizes the instance.
        /// </summary>
        /// <remarks>Call Dispose</remarks>
        ~DeviceEnumerator()
        {
            // The finalizer calls Dispose directly; the disposed flag means the set is destroyed
            // at most once.
            Dispose();
        }

        public Guid GetClassId()
        {
            return classId;
        }

        public IntPtr GetPointer()
        {
            return deviceInfoSet;
        }

        /// <summary>
        /// Destroys the device information set.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // The result of the destroy call is ignored.
                bool rel = SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);
                disposed = true;
            }
        }
    }
}
