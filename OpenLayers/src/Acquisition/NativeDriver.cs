/*
 * Opens a device with Win32 CreateFile for exclusive, overlapped read/write access and sends it
 * I/O control requests through DeviceIoControl, using an OlApiInterop block whose ToKernel is
 * called before each request and FromKernel after a completed one. The DeviceIoControl overloads
 * differ in output buffer, in whether an overlapped pointer is passed, and in how failure is
 * reported: three throw an Exception whose message is the Win32 error number, one returns
 * GeneralFailure. The wait helpers pass raw handles straight to WaitForSingleObject and
 * WaitForMultipleObjectsEx and return their raw results.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using OpenLayers.Base;
using static OpenLayers.ZenreLia.DtIoctl;

namespace Acquisition
{
    /// <summary>
    /// P-Invoke kernel32.dll 
    /// </summary>
    internal class NativeDriver
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Same numeric value as GENERIC_WRITE, but it goes in the flags argument, where it opens
        /// the handle for overlapped (asynchronous) I/O.
        /// </summary>
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        private const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Win32 ERROR_IO_PENDING: an overlapped request was started but hasn't finished; the
        /// overlapped DeviceIoControl overload and OverlappedOperation.TryGetResult don't treat it
        /// as failure.
        /// </summary>
        public const int ErrorIoPending = 997;

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        private static extern bool DeviceIoControlNative(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Two ReadFile entry points: this one takes the overlapped structure by reference, the
        /// next takes an int so 0 can be passed for no overlapped structure.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        internal static extern bool ReadFile(HandleRef hFile, StringBuilder lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, ref OverlappedOperation.Overlapped lpOverlapped);

        [DllImport("Kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        internal static extern bool ReadFile(HandleRef hFile, StringBuilder lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, int lpOverlapped);

        [DllImport("Kernel32.dll", EntryPoint = "WaitForSingleObject", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern uint WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

        [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjectsEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint WaitForMultipleObjectsEx(uint nCount, IntPtr[] pHandles, bool fWaitAll, uint dwMilliseconds, bool fAlertable);

        public static IntPtr OpenFile(string name)
        {
            IntPtr handle_ptr;
            // Share mode 0 gives exclusive access, so another open of the same device fails while
            // this handle is open; OPEN_EXISTING fails instead of creating when the name doesn't
            // exist.
            handle_ptr = CreateFile(name,
                    GENERIC_READ | GENERIC_WRITE,
                    0,
                    IntPtr.Zero, // Security attributes
                    OPEN_EXISTING,
                    FILE_FLAG_OVERLAPPED,
                    IntPtr.Zero); // hTemplateFile

            // Comparing through ToInt64 matches the -1 handle in both 32- and 64-bit processes;
            // the thrown message is just the decimal Win32 error number.
            if (handle_ptr.ToInt64() == INVALID_HANDLE_VALUE)
            {
                throw new Exception(Marshal.GetLastWin32Error().ToString());
            }
            return handle_ptr;
        }

        public static bool CloseFile(IntPtr hObject)
        {
            return CloseHandle(hObject);
        }

        /// <summary>
        /// Overlapped form: one unmanaged block is both input and output, and bufferSize doubles as
        /// the bytes-returned slot, so its value is overwritten. On ERROR_IO_PENDING it returns
        /// NoError without calling FromKernel, so lpInBuffer still holds its pre-call values; any
        /// other Win32 failure throws.
        /// </summary>
        internal static ErrorCode DeviceIoControl(IntPtr fileHandle, uint dwIoControlCode, OlApiInterop lpInBuffer, ref IntPtr lpOverlapped)
        {
            ErrorCode result = ErrorCode.NoError;

            // Read before ToKernel and used as both the input and output length.
            int bufferSize = lpInBuffer.IoctlBufferSize;
            lpInBuffer.ToKernel();

            bool ok = DeviceIoControlNative(fileHandle, dwIoControlCode,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            ref bufferSize,
                                            lpOverlapped);

            if (!ok)
            {
                int error = Marshal.GetLastWin32Error();
                if (error != ErrorIoPending)
                {
                    throw new Exception(error.ToString());
                }
            }
            else
            {
                // If completed at once then get kernel error
                lpInBuffer.FromKernel();
                // The Win32 call succeeding only means the request completed; the driver's own
                // status is read from ssErrStatus after FromKernel and returned.
                result = (ErrorCode)lpInBuffer.ssErrStatus;
            }
            return result;
        }

        /// <summary>
        /// Synchronous form with a separate output buffer: up to nOutBufferSize bytes go to
        /// lpOutBuffer with the count in lpBytesReturned, while lpInBuffer is still read back so
        /// its ssErrStatus becomes the result.
        /// </summary>
        internal static ErrorCode DeviceIoControl(IntPtr fileHandle, uint dwIoControlCode, OlApiInterop lpInBuffer, IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned)
        {
            ErrorCode result = ErrorCode.NoError;
            uint msg = 0; 

            int bufferSize = lpInBuffer.IoctlBufferSize;
            lpInBuffer.ToKernel();

            bool ok = DeviceIoControlNative(fileHandle, dwIoControlCode,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            lpOutBuffer,
                                            nOutBufferSize,
                                            ref lpBytesReturned,
                                            IntPtr.Zero);
            if (!ok)
            { 
                msg = (uint)Marshal.GetLastWin32Error();
                throw new Exception(msg.ToString());
            }
            lpInBuffer.FromKernel();
            result = (ErrorCode)lpInBuffer.ssErrStatus;
            
            return result;
        }

        /// <summary>
        /// Synchronous form with one block for input and output and no pending case: every Win32
        /// failure throws, otherwise the driver status from ssErrStatus is returned.
        /// </summary>
        internal static ErrorCode DeviceIoControl(IntPtr fileHandle, uint dwIoControlCode, OlApiInterop lpInBuffer)
        {
            ErrorCode result = ErrorCode.NoError;
            uint msg = 0;

            int bufferSize = lpInBuffer.IoctlBufferSize;
            lpInBuffer.ToKernel();

            bool ok = DeviceIoControlNative(fileHandle, dwIoControlCode,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            ref bufferSize,
                                            IntPtr.Zero);
            if (!ok)
            {
                msg = (uint)Marshal.GetLastWin32Error();
                throw new Exception(msg.ToString());
            }
            lpInBuffer.FromKernel();
            result = (ErrorCode)lpInBuffer.ssErrStatus;

            return result;
        }

        /// <summary>
        /// Never throws: a Win32 failure becomes GeneralFailure, and success returns NoError
        /// without consulting ssErrStatus, so a driver-level status stays in lpInBuffer after
        /// FromKernel; the byte count goes to lpBytesReturned.
        /// </summary>
        internal static ErrorCode DeviceIoControl(IntPtr fileHandle, uint dwIoControlCode, OlApiInterop lpInBuffer, ref int lpBytesReturned)
        {
            ErrorCode result = ErrorCode.NoError;
            int bufferSize = lpInBuffer.IoctlBufferSize;
            lpInBuffer.ToKernel();

            bool ok = DeviceIoControlNative(fileHandle, dwIoControlCode,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            lpInBuffer.OlApiKernel,
                                            bufferSize,
                                            ref lpBytesReturned,
                                            IntPtr.Zero);

            if (ok)
            {
                lpInBuffer.FromKernel();
             }
            else
            {
                result = ErrorCode.GeneralFailure;
            }
            return result;
        }

        /// <summary>
        /// Returns the raw WaitForSingleObject code: 0 when signaled, 0x102 on timeout, 0xFFFFFFFF
        /// on failure; timeout is in milliseconds and -1 waits forever.
        /// </summary>
        public static uint WaitForSignal(IntPtr eventHandle, int timeout)
        {
            return WaitForSingleObject(eventHandle, timeout);
        }

        /// <summary>
        /// With fWaitAll false a result below nCount is the index of the signaled handle in
        /// pHandles; nCount must not exceed the array length, and fAlertable lets queued completion
        /// routines end the wait early.
        /// </summary>
        public static uint WaitForAny(uint nCount, IntPtr [] pHandles, bool fWaitAll, uint dwMilliseconds, bool fAlertable)
        {
            return WaitForMultipleObjectsEx(nCount, pHandles, fWaitAll, dwMilliseconds, fAlertable);
        }
    }
}
