using System;
using System.Collections;
using System.Threading;
using OpenLayers.Base;
using static OpenLayers.ZenreLia.DtIoctl;

namespace Acquisition
{
    /// <summary>
    /// Streaming engine of one subsystem. A worker thread keeps a driver-event request pended on the
    /// element handle, decodes each DT_* message into the Base event it implies and moves buffer
    /// data between the driver and the queued OlBuffers. Stop, abort and the other commands arrive
    /// through PostCommand.
    /// </summary>
    internal class StreamController : IDisposable
    {
        /// <summary>
        /// Mirrors DtIoctl.DATA_READY, which is private there: the driver holds data (input) or has
        /// room (output), with the byte count in ulDriverMessageData.
        /// </summary>
        private const uint DataReady = 0;
        private const uint Infinite = 0xFFFFFFFF;

        /// <summary>
        /// One IAsyncResult per BufferDone being raised, removed when its handlers have run.
        /// </summary>
        internal Queue asyncCookies = new Queue();
        internal int mInProcessCount;

        private SubsystemBase mSubsystem;
        private DriverEventForwarder mEvents;
        private AutoResetSignal mReadySignal;
        private SubsystemType mType;
        private int mElement;
        private bool mOutput;

        private Thread mWorker;
        private RequestQueue mRequests = new RequestQueue();
        private AutoResetSignal mCommandSignal = new AutoResetSignal();
        private ManualResetSignal mMessageSignal = new ManualResetSignal();
        private OverlappedOperation mOverlapped;
        private DriverMessageInterop mDriverMessage = new DriverMessageInterop();
        private DriverMessageInterop mTransfer = new DriverMessageInterop();
        private volatile bool mDisposed;

        // Run state, guarded by lock(this).
        private bool mRunning;
        private bool mQueueDone;
        private OlBuffer mCurrent;
        private int mFillBytes;
        private int mCursor;

        internal StreamController(Device device, SubsystemBase subsystem)
        {
            mSubsystem = subsystem;
            mEvents = subsystem.eventHub;
            // Taken here because the subsystem drops its reference once the wait is over.
            mReadySignal = subsystem.waitSignal;
            mOutput = subsystem.SubsystemType == SubsystemType.AnalogOutput ||
                      subsystem.SubsystemType == SubsystemType.DigitalOutput;
            mType = subsystem.SubsystemType;
            mElement = subsystem.Element;
            if (mType == SubsystemType.QuadratureDecoder)
            {
                // A decoder is driven as the counter/timer element after the real counter/timers,
                // as in the decoder's own requests.
                mType = SubsystemType.CounterTimer;
                mElement += device.GetNumSubsystemElements(SubsystemType.CounterTimer);
            }
            mDriverMessage.ssType = mType;
            mDriverMessage.ssElement = mElement;
            mTransfer.ssType = mType;
            mTransfer.ssElement = mElement;
            mOverlapped = new OverlappedOperation(subsystem.DeviceHandle, mMessageSignal.GetHandle());

            mWorker = new Thread(new ThreadStart(Run));
            mWorker.IsBackground = true;
            mWorker.Start();
        }

        /// <summary>
        /// PRESTART and START arm the run on the calling thread, before the caller sends its own
        /// request, so the driver's first messages find the buffers ready (output is preloaded).
        /// FLUSHINPROCESS also runs at once, so the data is in the flush buffer on return. ABORT
        /// ends the run at once too, so the subsystem is configured again when Abort returns (the
        /// caller may reconfigure straight away, as GetOneBuffer does). STOP goes to the worker,
        /// which calls the subsystem's STOP hook and ends the run.
        /// </summary>
        internal void PostCommand(int command)
        {
            switch (command)
            {
                case OLDRV_PRESTART:
                case OLDRV_START:
                    lock (this) BeginRun();
                    break;
                case OLDRV_FLUSHINPROCESS:
                    lock (this) FlushInProcess();
                    break;
                case OLDRV_ABORT:
                    EndCommand(command);
                    break;
                default:
                    lock (mRequests.SyncRoot) mRequests.Enqueue(command);
                    mCommandSignal.Set();
                    break;
            }
        }

        public void Dispose()
        {
            if (mDisposed)
                return;
            mDisposed = true;
            mCommandSignal.Set();
            mWorker.Join();
            mCommandSignal.Dispose();
            // The driver-event request stays pended until the subsystem closes its handle, and the
            // driver writes its overlapped block, message buffer and event then: they must outlive
            // this object, so their finalizers are not allowed to free them.
            GC.SuppressFinalize(mOverlapped);
            GC.SuppressFinalize(mDriverMessage);
            GC.SuppressFinalize(mMessageSignal);
        }

        #region Worker

        private void Run()
        {
            bool removed = false;
            try
            {
                bool completed = PendDriverEvent();
                // The subsystem constructor waits for this once the request is with the driver.
                mReadySignal.Set();
                IntPtr[] handles = { mCommandSignal.GetHandle(), mMessageSignal.GetHandle() };
                while (!mDisposed && !removed)
                {
                    if (!completed)
                    {
                        uint index = NativeDriver.WaitForAny(2, handles, false, Infinite, false);
                        if (index == 1)
                        {
                            uint bytes;
                            if (!mOverlapped.TryGetResult(out bytes, false))
                                break;
                            completed = true;
                        }
                        else if (index != 0)
                        {
                            break;
                        }
                    }
                    ProcessCommands();
                    if (completed && !mDisposed)
                    {
                        lock (this) removed = HandleMessage(mDriverMessage.driverMessageInfo);
                        completed = !removed && PendDriverEvent();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Leaving the loop other than by Dispose or device removal means the driver-event
            // request failed: no further notifications can arrive.
            if (!mDisposed && !removed)
                mEvents.BeginOnGeneralFailure(new GeneralEventArgs(mSubsystem), ar => mEvents.EndOnGeneralFailure(ar), null);
        }

        /// <summary>
        /// Pends DTOL_IRP_MN_PEND_DRIVER_EVENT_HOOK; true when the driver completed it at once, with
        /// the message already in the buffer (a pended request still reads DT_INVALID there).
        /// </summary>
        private bool PendDriverEvent()
        {
            mMessageSignal.Reset();
            mDriverMessage.ssState = mSubsystem.state;
            mDriverMessage.ResetMessage();
            IntPtr overlapped = mOverlapped.OverlappedBuffer;
            ErrorCode status = NativeDriver.DeviceIoControl(mSubsystem.DeviceHandle, DTOL_IRP_MN_PEND_DRIVER_EVENT_HOOK, mDriverMessage, ref overlapped);
            if (status != ErrorCode.NoError)
                throw new OlException(new OlError(status), mSubsystem);
            return mDriverMessage.driverMessageInfo.ulDriverMessage != DT_INVALID;
        }

        private void ProcessCommands()
        {
            while (true)
            {
                int command;
                lock (mRequests.SyncRoot)
                {
                    if (mRequests.Count == 0)
                        return;
                    command = (int)mRequests.Dequeue();
                }
                if (command == OLDRV_STOP)
                    EndCommand(command);
            }
        }

        /// <summary>
        /// STOP or ABORT: the subsystem's hook, then the end of the run and QueueStopped.
        /// </summary>
        private void EndCommand(int command)
        {
            lock (this)
            {
                try
                {
                    if (command == OLDRV_STOP)
                        mSubsystem.Resume();
                    else
                        mSubsystem.Flush();
                }
                catch (OlException ex)
                {
                    RaiseRunTimeError(ex.ErrorCode);
                }
                EndRun();
            }
            mEvents.BeginOnQueueStopped(new GeneralEventArgs(mSubsystem), ar => mEvents.EndOnQueueStopped(ar), null);
        }

        /// <summary>
        /// Returns true when the device is gone, which ends the worker.
        /// </summary>
        private bool HandleMessage(DRIVER_MESSAGE_INFO message)
        {
            uint data = message.ulDriverMessageData;
            switch (message.ulDriverMessage)
            {
                case DataReady:
                    MoveData(data);
                    break;
                case DT_PRE_TRIGGER_DATA_DONE:
                    // The pre-trigger data (data bytes) ends the in-process buffer early.
                    OlBuffer buffer = NextBuffer();
                    if (buffer != null)
                    {
                        int moved = Transfer(buffer, Math.Min((int)data, buffer.BufferSizeInBytes - mFillBytes));
                        // A failed transfer may have ended the run already.
                        if (mCurrent != null)
                            CompleteBuffer(mFillBytes + moved, true);
                    }
                    break;
                case DT_BUFFER_REUSED:
                    if (mCurrent != null)
                        mEvents.BeginOnBufferReused(new BufferDoneEventArgs(mCurrent, mSubsystem), ar => mEvents.EndOnBufferReused(ar), null);
                    break;
                case DT_EVENT_DONE:
                    mEvents.BeginOnEventDone(new EventDoneEventArgs(data, mSubsystem), ar => mEvents.EndOnEventDone(ar), null);
                    break;
                case DT_EVENT_DONE_WITH_DATA:
                    if (mSubsystem.SubsystemType == SubsystemType.DigitalInput)
                        mEvents.BeginOnInterruptOnChange(new InterruptOnChangeEventArgs(data, mSubsystem), ar => mEvents.EndOnInterruptOnChange(ar), null);
                    else if (mSubsystem.SubsystemType == SubsystemType.CounterTimer)
                        mEvents.BeginOnMeasureDone(new MeasureDoneEventArgs(data, mSubsystem), ar => mEvents.EndOnMeasureDone(ar), null);
                    else
                        mEvents.BeginOnEventDone(new EventDoneEventArgs(data, mSubsystem), ar => mEvents.EndOnEventDone(ar), null);
                    break;
                case DT_IO_COMPLETE:
                    // The input samples the driver still holds go into the in-process buffer,
                    // which comes back partly filled.
                    if (!mOutput && NextBuffer() != null)
                    {
                        int moved = Transfer(mCurrent, mCurrent.BufferSizeInBytes - mFillBytes);
                        if (mCurrent != null && mFillBytes + moved > 0)
                            CompleteBuffer(mFillBytes + moved, false);
                    }
                    EndRun();
                    mEvents.BeginOnIOComplete(new IOCompleteEventArgs((int)data, mSubsystem), ar => mEvents.EndOnIOComplete(ar), null);
                    break;
                case DT_DATA_OVERRUN:
                    Fail(ErrorCode.FifoOverflow);
                    break;
                case DT_DATA_UNDERRUN:
                    Fail(ErrorCode.FifoUnderflow);
                    break;
                case DT_TRIGGER_ERROR:
                    Fail(ErrorCode.TriggerError);
                    break;
                case DT_GENERAL_FAILURE:
                    Fail(ErrorCode.GeneralFailure);
                    break;
                case ZENRELIA_REMOVAL:
                    EndRun();
                    mEvents.BeginOnDeviceRemoved(new GeneralEventArgs(mSubsystem), ar => mEvents.EndOnDeviceRemoved(ar), null);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With StopOnError a running subsystem is aborted before the error is reported. A general
        /// failure is reported through its own event, the others as driver run-time errors.
        /// </summary>
        private void Fail(ErrorCode code)
        {
            if (mSubsystem.StopOnError && mSubsystem.IsRunningState())
            {
                try
                {
                    mSubsystem.Flush();
                }
                catch (OlException)
                {
                }
                EndRun();
            }
            if (code == ErrorCode.GeneralFailure)
                mEvents.BeginOnGeneralFailure(new GeneralEventArgs(mSubsystem), ar => mEvents.EndOnGeneralFailure(ar), null);
            else
                RaiseRunTimeError(code);
        }

        private void RaiseRunTimeError(ErrorCode code)
        {
            mEvents.BeginOnDriverRunTimeError(new DriverRunTimeErrorEventArgs(new OlError(code), mSubsystem), ar => mEvents.EndOnDriverRunTimeError(ar), null);
        }

        #endregion Worker

        #region Buffers

        private void BeginRun()
        {
            // A PRESTART already armed this run; the START that follows changes nothing.
            if (mRunning)
                return;
            mRunning = true;
            mQueueDone = false;
            mCurrent = null;
            mFillBytes = 0;
            mCursor = 0;
            mInProcessCount = 0;
            if (mOutput)
                MoveData(uint.MaxValue);
            else
                NextBuffer();
        }

        /// <summary>
        /// Ends the run: buffers left on the queue go back to Queued and the subsystem returns to
        /// the configured state, so it can be started again.
        /// </summary>
        private void EndRun()
        {
            if (mRunning && mSubsystem.SupportsBuffering)
                mSubsystem.BufferQueue.SetQueuedBuffersToInitialState();
            mRunning = false;
            mCurrent = null;
            mInProcessCount = 0;
            if (mSubsystem.state >= SubsystemBase.States.PreStarted)
                mSubsystem.state = SubsystemBase.States.ConfiguredForContinuous;
        }

        /// <summary>
        /// The in-process buffer: the head of the queue, or with single wrap the queued buffers in
        /// turn, which stay on the queue and are filled again.
        /// </summary>
        private OlBuffer NextBuffer()
        {
            if (mCurrent == null && mRunning && !mQueueDone && mSubsystem.SupportsBuffering)
            {
                SynchronizedQueue queue = mSubsystem.BufferQueue.Buffers;
                object[] queued;
                lock (queue.SyncRoot) queued = queue.ToArray();
                if (queued.Length > 0)
                {
                    mCurrent = (OlBuffer)queued[mSubsystem.wrapMode == WrapMode.Single ? mCursor % queued.Length : 0];
                    mCurrent.CurrentState = OlBuffer.BufferState.InProcess;
                    mInProcessCount++;
                }
            }
            return mCurrent;
        }

        /// <summary>
        /// Moves up to count bytes. An input buffer is read whole, once the driver holds enough
        /// for it (or in part at IO complete); output is written as far as the driver takes it.
        /// </summary>
        private void MoveData(uint count)
        {
            OlBuffer buffer;
            while (count > 0 && (buffer = NextBuffer()) != null)
            {
                int size = buffer.BufferSizeInBytes - mFillBytes;
                if (!mOutput && count < (uint)size)
                    break;
                if (count < (uint)size)
                    size = (int)count;
                int moved = Transfer(buffer, size);
                if (moved == 0)
                    break;
                mFillBytes += moved;
                count -= (uint)moved;
                if (mFillBytes == buffer.BufferSizeInBytes)
                    CompleteBuffer(mFillBytes, false);
            }
        }

        /// <summary>
        /// READBUF/WRITEBUF of size bytes at the buffer's fill position; returns the bytes moved.
        /// </summary>
        private int Transfer(OlBuffer buffer, int size)
        {
            int moved = 0;
            mTransfer.ssState = mSubsystem.state;
            ErrorCode status = NativeDriver.DeviceIoControl(mSubsystem.DeviceHandle,
                                                            mOutput ? DTOL_IRP_MN_WRITEBUF_IOCTL : DTOL_IRP_MN_READBUF_IOCTL,
                                                            mTransfer,
                                                            Utility.OffsetPointer(buffer.BufferPointer, mFillBytes),
                                                            size,
                                                            ref moved);
            if (status != ErrorCode.NoError)
            {
                Fail(status);
                return 0;
            }
            return moved;
        }

        private void CompleteBuffer(int validBytes, bool preTrigger)
        {
            OlBuffer buffer = mCurrent;
            mCurrent = null;
            mFillBytes = 0;
            mInProcessCount--;
            if (!mOutput)
                buffer.SampleCount = validBytes / buffer.SampleSizeInBytes;
            buffer.CurrentState = OlBuffer.BufferState.Completed;
            if (mSubsystem.wrapMode == WrapMode.Single)
                mCursor++;
            else
                mSubsystem.BufferQueue.Buffers.Dequeue();

            if (preTrigger)
            {
                mEvents.BeginOnPreTriggerBufferDone(new BufferDoneEventArgs(buffer, mSubsystem), ar => mEvents.EndOnPreTriggerBufferDone(ar), null);
            }
            else
            {
                // The cookie is queued under the lock the callback takes, so it is there before
                // the callback removes it.
                lock (asyncCookies.SyncRoot)
                    asyncCookies.Enqueue(mEvents.BeginOnBufferDone(new BufferDoneEventArgs(buffer, mSubsystem), new AsyncCallback(CompleteBufferDone), null));
            }

            if (NextBuffer() == null)
            {
                // Output ends with the driver's IO complete; input has nowhere to put more data.
                mQueueDone = true;
                if (!mOutput)
                {
                    try
                    {
                        mSubsystem.Flush();
                    }
                    catch (OlException ex)
                    {
                        RaiseRunTimeError(ex.ErrorCode);
                    }
                    EndRun();
                }
                mEvents.BeginOnQueueDone(new GeneralEventArgs(mSubsystem), ar => mEvents.EndOnQueueDone(ar), null);
            }
        }

        private void CompleteBufferDone(IAsyncResult ar)
        {
            lock (asyncCookies.SyncRoot)
                asyncCookies.Dequeue();
            mEvents.EndOnBufferDone(ar);
        }

        /// <summary>
        /// The driver copies the in-process samples it holds into the flush buffer (FLUSHINPROCESS
        /// is METHOD_OUT_DIRECT); the buffer is not released to the application by an event.
        /// </summary>
        private void FlushInProcess()
        {
            OlBuffer buffer = mSubsystem.FlushBuffer;
            FlushInprocessInterop request = new FlushInprocessInterop();
            request.ssType = mType;
            request.ssElement = mElement;
            request.ssState = mSubsystem.state;
            int bytes = 0;
            ErrorCode status = NativeDriver.DeviceIoControl(mSubsystem.DeviceHandle,
                                                            DTOL_IRP_MN_FLUSHINPROCESS,
                                                            request,
                                                            buffer.BufferPointer,
                                                            Math.Min(mSubsystem.NumFlushSamples, buffer.BufferSizeInSamples) * buffer.SampleSizeInBytes,
                                                            ref bytes);
            if (status != ErrorCode.NoError)
                throw new OlException(new OlError(status), mSubsystem);
            buffer.SampleCount = bytes / buffer.SampleSizeInBytes;
        }

        #endregion Buffers
    }
}
