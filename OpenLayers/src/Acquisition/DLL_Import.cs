/*
 * Declares the Win32 entry points, constants, enums and fixed-layout structs that managed code
 * uses to enumerate device interfaces through setupapi.dll and to read their registry values
 * through advapi32.dll. The setup functions yield a device information set, step through its
 * members by index and open registry keys for them. The registry functions then query values from
 * those keys and close them. Every import sets SetLastError, so failures are read back with
 * Marshal.GetLastWin32Error rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Acquisition
{
    /// <summary>
    /// Registry functions exposed to the C# environment.
    /// </summary>
    internal class RegistryApi
    {
        /// <summary>
        /// Registry value type codes for plain and expandable strings, as reported through
        /// nRegType.
        /// </summary>
        public const int RegSz = 1;
        public const int RegExpandSz = 2;

        /// <summary>
        /// Returns a Win32 error code, 0 on success; nSize carries the buffer size in and the size
        /// written out.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegQueryValueEx(IntPtr hKey, string strValueName,
                                                int nReserved, out uint nRegType,
                                                StringBuilder lpData, ref int nSize);

        /// <summary>
        /// Numeric overload: the value is written into the 8-byte long, so callers pass nSize = 8.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegQueryValueEx(IntPtr hKey, string strValueName,
                                                int nReserved, out uint nRegType,
                                                ref long lpData, ref int nSize);

        /// <summary>
        /// Closes keys returned by the SetupDiOpen*RegKey functions below.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegCloseKey(IntPtr hKey);
    }

    /// <summary>
    /// Setup API functions exposed to the C# environment.
    /// </summary>
    internal class SetupApi
    {
        #region Native Definitions

        /// <summary>
        /// Win32 error codes and flags, kept as int so they can be compared with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        public const int ErrorInvalidParameter = 87;
        public const int InvalidHandle = -1;
        public const int ErrorInsufficientBuffer = 122;
        public const int ProfileFlag = 8;
        /// <summary>
        /// 131103 holds every bit of 131097 plus two more (131103 - 131097 = 6), so this mask asks
        /// for more rights than KeyReadAccess.
        /// </summary>
        public const int KeyQueryAccess = 131103;
        public const int KeyReadAccess = 131097;
        public const int DefaultFlag = 1;

        /// <summary>
        /// IntPtr twins of the codes above, for direct comparison with handles returned by the
        /// imports.
        /// </summary>
        public static readonly IntPtr InvalidParameterValue = new IntPtr(87);
        public static readonly IntPtr InvalidHandleValue = new IntPtr(-1);
        public static readonly IntPtr InsufficientBufferValue = new IntPtr(122);
        public static readonly IntPtr ProfileFlagValue = new IntPtr(8);

        #endregion

        #region External DLL Functions

        /// <summary>
        /// Declared Ansi to match the A entry point; pRequiredSize reports the length needed when
        /// the buffer is too small.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern Boolean SetupDiClassNameFromGuidA(
            ref Guid lpClassGuid,
            StringBuilder lpszClassName,
            uint nClassNameSize,
            ref uint pRequiredSize);

        /// <summary>
        /// The returned set must be released with SetupDiDestroyDeviceInfoList; failure returns
        /// InvalidHandleValue.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevsA(
            ref Guid gClass,
            uint enumerator,
            IntPtr hwndParent,
            uint dwFlags);

        /// <summary>
        /// Called with indices 0, 1, 2… until it returns false; oDevInfoData.Size must be set
        /// beforehand.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiEnumDeviceInfo(
            IntPtr hDevInfo,
            uint nMemberIndex,
            ref DeviceInfoData oDevInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiOpenClassRegKeyExA(
            ref Guid lpClassGuid,
            uint samDesired,
            int Flags,
            IntPtr lpMachineName, // if NULL, then local machine is used
            uint reserved // must be NULL
            );

        /// <summary>
        /// Two-call pattern: with a null buffer and size 0 it fails with ErrorInsufficientBuffer
        /// and sets requiredSize; the second call passes a buffer of that size.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiGetDeviceInterfaceDetail(
            IntPtr hDevInfo,
            IntPtr pDevInfo,
            IntPtr pInterfaceDetail,
            int bufferSize,
            out int requiredSize,
            ref DeviceInterfaceData devInfo);

        /// <summary>
        /// deviceInterfaceData points to unmanaged memory whose leading size field must already be
        /// filled in.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Boolean SetupDiEnumDeviceInterfaces(
            IntPtr hDevInfo,
            IntPtr devInfo,
            ref Guid interfaceClassGuid,
            int memberIndex,
            IntPtr deviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiOpenDeviceInterfaceRegKey(
            IntPtr hDevInfo,
            IntPtr deviceInterfaceData,
            int reserved,
            int samDesired);

        /// <summary>
        /// The loader appends ".dll" to the bare library name.
        /// </summary>
        [DllImport("Setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiOpenDevRegKey(
            IntPtr hDeviceInfoSet,
            ref DeviceInterfaceData devInfo,
            RegistryScope scope,
            int reserved,
            DeviceInfoFlags keyType,
            int samDesired);

        #endregion

        #region Native Enums

        public enum RegistryScope : int
        {
            Global = 1,
            ConfigSpecific = 2,
            ConfigGeneral = 4,
        }

        /// <summary>
        /// Unused members keep the numbering contiguous, so each later member keeps its native
        /// index.
        /// </summary>
        public enum DeviceProperty : int
        {
            DeviceDescription = 0,
            HardwareId = 1,
            CompatibleIds = 2,
            Unused0 = 3,
            Service = 4,
            Unused1 = 5,
            Unused2 = 6,
            Class = 7,
            ClassGuid = 8,
            Driver = 9,
            ConfigFlags = 10,
            Mfg = 11,
            FriendlyName = 12,
            LocationInformation = 13,
            PhysicalDeviceObjectName = 14,
            Capabilities = 15,
            UiNumber = 16,
            UpperFilters = 17,
            LowerFilters = 18,
            BusTypeGuid = 19,
        }

        public enum DeviceInfoFlags : int
        {
            Default = 1,
            Present = 2,
            AllClasses = 4,
        }

        #endregion

        #region Native Structs

        /// <summary>
        /// With Pack = 1, Size is 4 + 16 + 4 + pointer: 28 bytes in a 32-bit process, 32 in a
        /// 64-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInfoData
        {
            public int Size;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Only the size field and the first path character are modelled; the path text starts at
        /// offset 4 and runs on past the struct into the caller's buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInterfaceDetail
        {
            public int Size;
            public short DevicePathStart;
        }

        /// <summary>
        /// Laid out like DeviceInfoData, so its size is also 28 or 32 bytes depending on pointer
        /// width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInterfaceData
        {
            public uint Size;
            public Guid InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        #endregion
    }
}
