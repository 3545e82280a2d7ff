using System;

namespace OpenLayers.Base
{
    /// <summary>
    /// Parameters common to all asynchronous event notifications: timestamp and subsystem.
    /// </summary>
    public class GeneralEventArgs : System.EventArgs
    {
        private System.DateTime m_dtDateTime;
        private SubsystemBase m_eSubsystem;

        internal GeneralEventArgs(SubsystemBase subsystem)
        {
            m_eSubsystem = subsystem;
            m_dtDateTime = DateTime.Now;
        }

        public System.DateTime DateTime { get { return m_dtDateTime; } }

        public SubsystemBase Subsystem { get { return m_eSubsystem; } }
    }

    /// <summary>
    /// BufferDone, BufferReused and PreTriggerBufferDone notification: the buffer concerned.
    /// </summary>
    public class BufferDoneEventArgs : GeneralEventArgs
    {
        private OlBuffer m_objOlBuffer;

        internal BufferDoneEventArgs(OlBuffer olb, SubsystemBase subsystem) : base(subsystem)
        {
            m_objOlBuffer = olb;
        }

        public OlBuffer OlBuffer { get { return m_objOlBuffer; } }
    }

    /// <summary>
    /// Error information for the driver runtime error event.
    /// </summary>
    public class DriverRunTimeErrorEventArgs : GeneralEventArgs
    {
        private OlError olError;

        internal DriverRunTimeErrorEventArgs(OlError error, SubsystemBase subsystem) : base(subsystem)
        {
            this.olError = error;
        }

        public ErrorCode ErrorCode { get { return olError.Code; } }

        public string Message { get { return olError.ErrorMessage; } }
    }

    /// <summary>
    /// IOComplete notification: the last sample number of the completed operation.
    /// </summary>
    public class IOCompleteEventArgs : GeneralEventArgs
    {
        private int m_uLastSampleNumber;

        internal IOCompleteEventArgs(int lastSampleNumber, SubsystemBase subsystem) : base(subsystem)
        {
            m_uLastSampleNumber = lastSampleNumber;
        }

        public int LastSampleNumber { get { return m_uLastSampleNumber; } }
    }

    /// <summary>
    /// EventDone notification of a counter/timer: the event count the driver reported.
    /// </summary>
    public class EventDoneEventArgs : GeneralEventArgs
    {
        private uint m_count;

        internal EventDoneEventArgs(uint count, SubsystemBase subsystem) : base(subsystem)
        {
            m_count = count;
        }

        public uint Count { get { return m_count; } }
    }

    /// <summary>
    /// MeasureDone notification of a counter/timer: the measured count.
    /// </summary>
    public class MeasureDoneEventArgs : GeneralEventArgs
    {
        private uint m_count;

        internal MeasureDoneEventArgs(uint count, SubsystemBase subsystem) : base(subsystem)
        {
            m_count = count;
        }

        public uint Count { get { return m_count; } }
    }

    /// <summary>
    /// InterruptOnChange notification of a digital input: the new value of the port.
    /// </summary>
    public class InterruptOnChangeEventArgs : GeneralEventArgs
    {
        private uint m_newValue;

        internal InterruptOnChangeEventArgs(uint newValue, SubsystemBase subsystem) : base(subsystem)
        {
            m_newValue = newValue;
        }

        public uint NewValue { get { return m_newValue; } }
    }
}
