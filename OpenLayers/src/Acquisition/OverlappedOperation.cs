/*
 * Holds a Win32 OVERLAPPED structure for one asynchronous request on a file handle. A constructor
 * copies the managed Overlapped value into unmanaged memory, and that address, exposed as
 * OverlappedBuffer, is what GetOverlappedResult receives. Because StructureToPtr copies, later
 * edits to the overlapped field don't reach the unmanaged copy. Dispose, or the finalizer, frees
 * that memory once; the file handle is never closed here.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquisition
{
    internal class OverlappedOperation : IDisposable
    {
        private bool m_isDisposed = false;
        private IntPtr m_fileHandle;
        internal Overlapped overlapped;
        private IntPtr m_allocatedU;

        [DllImport("kernel32.dll", EntryPoint = "GetOverlappedResult", SetLastError = true)]
        private static extern bool GetOverlappedResult(IntPtr hFile, IntPtr lpOverlapped, out uint lpNumberOfBytesTransferred, bool bWait);

        /// <summary>
        /// Allocates the unmanaged copy even with no event, so this constructor always leaves
        /// OverlappedBuffer non-zero.
        /// </summary>
        public OverlappedOperation(IntPtr fileHandle)
        {
            m_fileHandle = fileHandle;
            overlapped = new Overlapped();
            overlapped.Offset = 0;
            overlapped.OffsetHigh = 0;
            overlapped.HEvent = IntPtr.Zero;
            m_allocatedU = Marshal.AllocHGlobal(Marshal.SizeOf(overlapped));
            Marshal.StructureToPtr(overlapped, m_allocatedU, false);
        }

        public OverlappedOperation(IntPtr fileHandle, IntPtr completionEvent)
        {
            m_fileHandle = fileHandle;
            overlapped = new Overlapped();
            overlapped.Offset = 0;
            overlapped.OffsetHigh = 0;
            overlapped.HEvent = completionEvent;
            // With a zero event nothing is allocated and OverlappedBuffer stays IntPtr.Zero.
            if (completionEvent != IntPtr.Zero)
            {
                m_allocatedU = Marshal.AllocHGlobal(Marshal.SizeOf(overlapped));
                Marshal.StructureToPtr(overlapped, m_allocatedU, false);
            }
        }
        ~OverlappedOperation()
        {
            Dispose();
        }
        /// <summary>
        /// GC.SuppressFinalize isn't called, so the finalizer still runs later, but m_isDisposed
        /// makes that second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!m_isDisposed)
            {
                if (m_allocatedU != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_allocatedU);
                }
                m_isDisposed = true;
            }
        }

        public Overlapped OverlappedData
        {
            get { return overlapped; }
        }

        /// <summary>
        /// True when GetOverlappedResult succeeds or the last error is ERROR_IO_PENDING; any other
        /// error returns false with the reason left in the last Win32 error. With bWait true the
        /// call blocks until the request completes.
        /// </summary>
        public bool TryGetResult( out uint lpNumberOfBytesTransferred, bool bWait)
        {
            if (!GetOverlappedResult(m_fileHandle, m_allocatedU, out lpNumberOfBytesTransferred, bWait))
            {
                int error = Marshal.GetLastWin32Error();
                if (error != NativeDriver.ErrorIoPending)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Dispose frees whatever pointer is held here with FreeHGlobal, so a block set through
        /// this setter must come from AllocHGlobal; the block held before isn't freed by the
        /// setter.
        /// </summary>
        public IntPtr OverlappedBuffer
        {
            get { return m_allocatedU; }
            set { m_allocatedU = value; }
        }

        /// <summary>
        /// See http://msdn.microsoft.com/en-us/library/ms683209(VS.85).aspx
        /// </summary>
        public struct Overlapped
        {
            // The following fields are used internally by the OS.
            public UIntPtr Internal;
            public UIntPtr InternalHigh;
            /// <summary>
            /// Offset and OffsetHigh form the 64-bit file position of the request; both
            /// constructors set them to 0.
            /// </summary>
            public uint Offset;
            public uint OffsetHigh;
            /// <summary>
            /// Fields follow the Win32 OVERLAPPED order with default sequential layout, so
            /// Marshal.SizeOf gives 20 bytes in a 32-bit process and 32 in a 64-bit one.
            /// </summary>
            public IntPtr HEvent;
        }

        /// <summary>
        /// Matches the Win32 completion-routine shape: error code, bytes transferred and the
        /// OVERLAPPED by reference.
        /// </summary>
        internal delegate void IoCompletionCallback(uint dwErrorCode, uint dwNumberOfBytesTransfered, ref Overlapped inOverlapped);
    }
}
