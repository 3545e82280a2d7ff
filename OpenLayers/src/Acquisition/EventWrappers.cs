/*
 * Wraps a manual-reset and an auto-reset event so each offers managed waits plus a raw Win32
 * handle that can be passed to native calls taking an IntPtr. The constructor takes an extra
 * reference on the SafeWaitHandle before reading its raw handle. Dispose releases that reference
 * and then disposes the handle, so the raw handle stays valid from construction until Dispose. A
 * finalizer calls Dispose if the caller never does, and m_isDisposed turns repeat calls into
 * no-ops.
 */
using System;
using System.Threading;

namespace Acquisition
{
    /// <summary>
    /// Manual reset event
    /// </summary>
    internal class ManualResetSignal : IDisposable
    {
        // Variables
        private IntPtr m_EventHandle;
        private System.Threading.ManualResetEvent m_Event;
        /// <summary>
        /// Free-form value for callers; this class never reads or changes it, and access to it
        /// isn't synchronized.
        /// </summary>
        private int m_Counter;
        private bool m_isDisposed = false;

        public ManualResetSignal()
        {
            try
            {
                m_Event = new ManualResetEvent(false);
            }
            catch (Exception)
            {
                throw;
            }

            bool refAdded = false;
            // The added reference keeps the SafeHandle from closing the native event while the raw
            // pointer from DangerousGetHandle is in use; if it isn't taken, only a console message
            // is written and construction goes on.
            m_Event.SafeWaitHandle.DangerousAddRef(ref refAdded);
            if (!refAdded)
            {
                Console.WriteLine("WSimpleEvent::Constructor DangerousAddRef error");
            }
            m_EventHandle = m_Event.SafeWaitHandle.DangerousGetHandle();
        }
        ~ManualResetSignal()
        {
            Dispose();
        }
        public bool Set()
        {
            return m_Event.Set();
        }
        public bool Reset()
        {
            return m_Event.Reset();
        }
        public IntPtr GetHandle()
        {
            return m_EventHandle;
        }
        public bool WaitOne(int timeout)
        {
            // Timeout is in milliseconds, with -1 waiting forever; returns true when signaled and
            // false on timeout.
            return m_Event.WaitOne(timeout, false);
        }
        public int Counter
        {
            get { return m_Counter; }
            set { m_Counter = value; }
        }
        public void Dispose()
        {
            if (!m_isDisposed)
            {
                // Balances the constructor's DangerousAddRef; while that reference is held the
                // SafeHandle can't close the native handle.
                m_Event.SafeWaitHandle.DangerousRelease();
                m_Event.SafeWaitHandle.Dispose();
                // After Dispose, GetHandle returns IntPtr.Zero rather than a closed handle value.
                m_EventHandle = IntPtr.Zero;
                m_isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
    /// <summary>
    /// Auto reset event
    /// </summary>
    internal class AutoResetSignal : IDisposable
    {
        // Variables
        private IntPtr m_EventHandle;
        private System.Threading.AutoResetEvent m_Event;
        private int m_Counter;
        private bool m_isDisposed = false;

        public AutoResetSignal()
        {
            try
            {
                m_Event = new AutoResetEvent(false);
            }
            catch (Exception)
            {
                throw;
            }

            bool refAdded = false;
            m_Event.SafeWaitHandle.DangerousAddRef(ref refAdded);
            if (!refAdded)
            {
                Console.WriteLine("WSimpleEvent::Constructor DangerousAddRef error");
            }
            m_EventHandle = m_Event.SafeWaitHandle.DangerousGetHandle();
        }
        ~AutoResetSignal()
        {
            Dispose();
        }
        public bool Set()
        {
            return m_Event.Set();
        }
        public IntPtr GetHandle()
        {
            return m_EventHandle;
        }
        public bool WaitOne(int timeout)
        {
            // A successful wait resets the event, so each Set releases one waiter; unlike
            // ManualResetSignal there is no Reset.
            return m_Event.WaitOne(timeout, false);
        }
        public int Counter
        {
            get { return m_Counter; }
            set { m_Counter = value; }
        }
        public void Dispose()
        {
            if (!m_isDisposed)
            {
                m_Event.SafeWaitHandle.DangerousRelease();
                m_Event.SafeWaitHandle.Dispose();
                m_EventHandle = IntPtr.Zero;
                m_isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
