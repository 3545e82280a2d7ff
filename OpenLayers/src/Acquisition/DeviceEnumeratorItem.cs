using System;
using System.Runtime.InteropServices;
using System.Text;
using OpenLayers.Base;

namespace Acquisition
{
    /// <summary>
    /// Wraps one enumerated device interface. It owns two unmanaged memory blocks and up to two
    /// registry key handles. Dispose releases them, and the finalizer does the same if Dispose is
    /// never called.
    /// </summary>
    internal class DeviceEnumeratorItem : IDisposable
    {
        #region Constants

        /// <summary>
        /// Reported through the constructor's status when the index is past the last interface or
        /// when construction throws.
        /// </summary>
        internal const uint NoMoreItemsError = 259u;

        /// <summary>
        /// Registry value names passed to ReadInterfaceValue and ReadDeviceValue.
        /// </summary>
        public const string DtOpenLayersBoardName = "DtOpenLayersBoardName";
        public const string BoardModelName = "BoardModelName";
        public const string DriverName = "DriverName";
        public const string BoardName = "BoardName";
        public const string SerialNumber = "SerialNumber";
        public const string DeviceInstanceNumber = "DeviceInstanceNumber";
        public const string BoardType = "BoardType";
        public const string DriverVersion = "DriverVersion";

        /// <summary>
        /// Win32 ERROR_MORE_DATA, returned by RegQueryValueEx when the supplied buffer is too
        /// small.
        /// </summary>
        private const int MoreDataError = 234;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// On return, status is 0 for a complete item. Otherwise it holds the Win32 error of the
        /// step that stopped construction, or NoMoreItemsError if anything threw.
        /// </summary>
        public DeviceEnumeratorItem(DeviceEnumerator coreClass, int deviceIndex, out int status)
        {
            _coreClass = coreClass;

            _hInterfaceRegKey = IntPtr.Zero;
            _hDevRegKey = IntPtr.Zero;

            try
            {
                _devInfo = new SetupApi.DeviceInfoData();
                _devInfo.Size = Marshal.SizeOf(typeof (SetupApi.DeviceInfoData));

                // Keeps an error code in status until enumeration succeeds.
                status = SetupApi.InvalidParameterValue.ToInt32();

                // A block of unmanaged memory is allocated and the DeviceInfoData structure is
                // marshaled to the block of memory which the handle points to.
                _pinnableDevInfo = Marshal.AllocHGlobal(_devInfo.Size);
                Marshal.StructureToPtr(_devInfo, _pinnableDevInfo, false);

                int requiredSize;
                // Copied into a local because the native call takes the Guid by ref.
                Guid ifGuid = new Guid(_coreClass.GetClassId().ToByteArray());

                // The function enumerates the device interface with the given index of the device information set.
                if (!SetupApi.SetupDiEnumDeviceInterfaces(_coreClass.GetPointer(), IntPtr.Zero,
                                                          ref ifGuid, deviceIndex, _pinnableDevInfo))
                {
                    status = Marshal.GetLastWin32Error();
                    return;
                }

                // Opened only after enumeration has filled the block at _pinnableDevInfo, which
                // this call reads.
                _hInterfaceRegKey = OpenInterfaceKey();

                _ifInfo = new SetupApi.DeviceInterfaceData();
                _ifInfo.Size = (uint) Marshal.SizeOf(_ifInfo);

                // The SetupDiGetDeviceInterfaceDetail function returns details about a device interface.
                bool result = SetupApi.SetupDiGetDeviceInterfaceDetail(_coreClass.GetPointer(), _pinnableDevInfo, IntPtr.Zero,
                                                                       0, out requiredSize, ref _ifInfo);

                // Store error status. On a successful result the status will be ERROR_NO_ERRROR.
                status = Marshal.GetLastWin32Error();

                // The first detail call passes no buffer, so ERROR_INSUFFICIENT_BUFFER is the
                // expected outcome and requiredSize now holds the buffer length. Any other code,
                // including success, ends construction with that code.
                if (SetupApi.InsufficientBufferValue.ToInt32() != status)
                {
                    return;
                }

                // A second block of unmanaged memory is allocated to hold a DeviceInterfaceDetail structure.
                _interfaceDetail = new SetupApi.DeviceInterfaceDetail();
                _pinnableInterfaceDetail = Marshal.AllocHGlobal(requiredSize);

                // Size must hold the fixed header length, not the buffer length. With Pack=1 that
                // is 4 + 2 = 6 bytes in a 32-bit process.
                _interfaceDetail.Size = IntPtr.Size == 4
                                            ? Marshal.SizeOf(typeof (SetupApi.DeviceInterfaceDetail))
                                            : 8; // For 64 bit operating systems

                // marshal the structure to the unmanaged memory block.
                Marshal.StructureToPtr(_interfaceDetail, _pinnableInterfaceDetail, false);

                // last parameter is an optional SP_DEVINFO_DATA structure which gets populated with interface details
                result = SetupApi.SetupDiGetDeviceInterfaceDetail(_coreClass.GetPointer(), _pinnableDevInfo,
                    _pinnableInterfaceDetail, requiredSize, out requiredSize, ref _ifInfo);

                // Store error status. On a successful result the status will be ERROR_NO_ERRROR.
                status = Marshal.GetLastWin32Error();

                if (!result)
                {
                    return;
                }

                // Advance the pointer past the size field and extract out the path string
                IntPtr pathAddress = Utility.OffsetPointer(_pinnableInterfaceDetail, 4);

                _driverPath = Marshal.PtrToStringAuto(pathAddress);

                // Opened last because it reads _ifInfo, which the second detail call filled in.
                _hDevRegKey = OpenDeviceKey();

                status = 0;
            }
            catch (Exception)
            {
                // An exception gives the same code as running past the last interface.
                status = (int) NoMoreItemsError;
            }
        }

        ~DeviceEnumeratorItem()
        {
            // Dispose does not suppress finalization, so the _disposed flag keeps a second run
            // from closing or freeing anything twice.
            Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves the driver path.
        /// </summary>
        public string GetBoardName()
        {
            return _driverPath;
        }

        /// <summary>
        /// Opens the registry key of the device interface.
        /// </summary>
        public IntPtr OpenInterfaceKey()
        {
            try
            {
                // Try the wider access rights first.
                _hInterfaceRegKey = SetupApi.SetupDiOpenDeviceInterfaceRegKey(
                    _coreClass.GetPointer(),
                    _pinnableDevInfo,
                    0, // Reserved; must be zero.
                    SetupApi.KeyQueryAccess);

                // The call reports failure as either zero or INVALID_HANDLE_VALUE, so both are
                // checked before falling back.
                if (_hInterfaceRegKey.Equals(IntPtr.Zero)
                    || _hInterfaceRegKey == SetupApi.InvalidHandleValue)
                {
                    _lastError = Marshal.GetLastWin32Error();

                    // Fall back to read access.
                    _hInterfaceRegKey = SetupApi.SetupDiOpenDeviceInterfaceRegKey(
                        _coreClass.GetPointer(),
                        _pinnableDevInfo,
                        0, // Reserved; must be zero.
                        SetupApi.KeyReadAccess);

                    if (_hInterfaceRegKey.Equals(IntPtr.Zero)
                        || _hInterfaceRegKey == SetupApi.InvalidHandleValue)
                    {
                        _lastError = Marshal.GetLastWin32Error();
                    }
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }

            // The handle is also kept in _hInterfaceRegKey, and Dispose closes it from there.
            return _hInterfaceRegKey;
        }

        /// <summary>
        /// Retrieves the device registry key.
        /// </summary>
        public IntPtr OpenDeviceKey()
        {
            try
            {
                _hDevRegKey = SetupApi.SetupDiOpenDevRegKey(
                    _coreClass.GetPointer(),
                    ref _ifInfo,
                    SetupApi.RegistryScope.Global,
                    0, // Reserved; must be zero.
                    SetupApi.DeviceInfoFlags.Present,
                    1); // Query access

                if (_hDevRegKey.Equals(IntPtr.Zero)
                    || _hDevRegKey == SetupApi.InvalidHandleValue)
                {
                    _lastError = Marshal.GetLastWin32Error();
                }
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }

            return _hDevRegKey;
        }

        public int ReadInterfaceValue(string value, ref StringBuilder strValue)
        {
            uint type; // not interesting for string queries

            // Buffer size goes in, and the size actually written comes back out.
            int status = strValue.Capacity;

            // Check if handle is available
            if (_hInterfaceRegKey.Equals(IntPtr.Zero))
            {
                // The key is opened on demand. If it cannot be opened, the method returns 0
                // without querying.
                if (OpenInterfaceKey() == IntPtr.Zero)
                {
                    return 0;
                }
            }

            int result = RegistryApi.RegQueryValueEx(_hInterfaceRegKey, value, 0, out type, strValue, ref status);

            return result;
        }

        public int ReadInterfaceValue(string value, ref long intValue)
        {
            uint type; // not interesting for string queries

            int status = sizeof(long);

            // Check if handle is available
            if (_hInterfaceRegKey.Equals(IntPtr.Zero))
            {
                if (OpenInterfaceKey() == IntPtr.Zero)
                {
                    return 0;
                }
            }

            int result = RegistryApi.RegQueryValueEx(_hInterfaceRegKey, value, 0, out type, ref intValue, ref status);

            return result;
        }

        public int ReadDeviceValue(string value, ref StringBuilder strValue)
        {
            uint type; // not interesting for string queries

            int status = strValue.Capacity;

            // Check if handle is available
            if (_hDevRegKey.Equals(IntPtr.Zero))
            {
                if (OpenDeviceKey() == IntPtr.Zero)
                {
                    return 0;
                }
            }

            int result = RegistryApi.RegQueryValueEx(_hDevRegKey, value, 0, out type, strValue, ref status);

            return result;
        }

        public void Dispose()
        {
            if (_disposed) return;

            // Handles left zero or INVALID_HANDLE_VALUE by a failed open are never passed to
            // RegCloseKey.
            if (!_hInterfaceRegKey.Equals(IntPtr.Zero) &&
                _hInterfaceRegKey != SetupApi.InvalidHandleValue)
            {
                RegistryApi.RegCloseKey(_hInterfaceRegKey);
            }

            if (!_hDevRegKey.Equals(IntPtr.Zero))
            {
                if (_hDevRegKey != SetupApi.InvalidHandleValue)
                {
                    RegistryApi.RegCloseKey(_hDevRegKey);
                }
            }

            // FreeHGlobal ignores IntPtr.Zero, so this is also safe after an early return from the
            // constructor left a block unallocated.
            Marshal.FreeHGlobal(_pinnableInterfaceDetail);
            Marshal.FreeHGlobal(_pinnableDevInfo);

            _disposed = true;
        }

        #endregion

        #region Fields

        private int _lastError;
        private string _driverPath;
        private IntPtr _pinnableInterfaceDetail;
        private IntPtr _pinnableDevInfo;
        private IntPtr _hInterfaceRegKey;
        private DeviceEnumerator _coreClass;
        private SetupApi.DeviceInfoData _devInfo;
        private SetupApi.DeviceInterfaceDetail _interfaceDetail;
        private IntPtr _hDevRegKey;
        private SetupApi.DeviceInterfaceData _ifInfo;
        private bool _disposed;

        #endregion
    }
}
