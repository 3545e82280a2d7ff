using System;
using System.Runtime.InteropServices;

namespace Acquisition
{
    /// <summary>
    /// Loads the board library and binds its exports (kernel32).
    /// </summary>
    internal static class NativeLibraryApi
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr module);
    }

    /// <summary>
    /// One channel-map record of the board library: a count and a pointer to that many 16-byte
    /// entries {type, value1, value2, value3}.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ChannelMapEntry
    {
        internal int count;
        internal IntPtr entries;
    }

    /// <summary>
    /// The board library's personality tables: 0 gains, 1 and 2 range minima and maxima, 3 unused,
    /// 4 resolutions, 5 the capability-register table, 6 seven calibration doubles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PersonalityInfo
    {
        internal IntPtr gains;
        internal IntPtr rangeMinimums;
        internal IntPtr rangeMaximums;
        internal IntPtr unused;
        internal IntPtr resolutions;
        internal IntPtr capabilities;
        internal IntPtr calibration;
    }
}
