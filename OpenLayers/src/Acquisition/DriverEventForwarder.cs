/*
 * Holds one multicast delegate for each of twelve driver notification kinds and passes each
 * notification to whatever handlers are subscribed to that kind. Handlers can be attached either
 * through an event accessor or through the matching Add/Remove method; both change the same
 * private field. An On method calls the current handlers on the caller's thread, using the args'
 * Subsystem as the sender. The matching Begin/End pair runs that same On method through an
 * asynchronous delegate call and later collects its outcome. Every kind follows one identical
 * pattern, so a change made to one section usually belongs in all twelve.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using OpenLayers.Base;

namespace Acquisition
{
    internal class DriverEventForwarder
    {
        /// <summary>
        /// Each field holds the invocation list for one notification kind; null means no handlers
        /// are attached. Adding the same handler twice puts it in the list twice, so it is called
        /// twice per notification.
        /// </summary>
        private BufferDoneHandler m_bufferDoneHandler;
        private BufferReusedHandler m_bufferReusedHandler;
        private DriverRunTimeErrorEventHandler m_driverRunTimeErrorHandler;
        private QueueDoneHandler m_queueDoneHandler;
        private QueueStoppedHandler m_queueStoppedHandler;
        private PreTriggerBufferDoneHandler m_preTriggerBufferDoneHandler;
        private IOCompleteHandler m_ioCompleteHandler;
        private GeneralFailureHandler m_generalFailureHandler;
        private DeviceRemovedHandler m_deviceRemovedHandler;
        private EventDoneHandler m_eventDoneHandler;
        private InterruptOnChangeHandler m_interruptOnChangeHandler;
        private MeasureDoneHandler m_measureDoneHandler;

        /// <summary>
        /// Nothing to set up: every handler field starts as null, so a new forwarder delivers
        /// nothing until handlers are added.
        /// </summary>
        internal DriverEventForwarder()
        {
        }

        // Buffer done

        internal event BufferDoneHandler BufferDone
        {
            // Synchronized makes each accessor take the lock on this instance, so two threads
            // subscribing at once cannot both read the old list and lose one of the additions.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_bufferDoneHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_bufferDoneHandler -= value; }
        }

        /// <summary>
        /// Changes the same field as the BufferDone event, so a handler added here is called by
        /// OnBufferDone exactly like one subscribed with +=. Adding null leaves the list unchanged.
        /// </summary>
        internal void AddBufferDoneHandler(BufferDoneHandler handler)
        {
            m_bufferDoneHandler += handler;
        }

        /// <summary>
        /// Delegate removal takes out the last matching occurrence only; removing a handler that
        /// was never added leaves the list as it was. Removing the final handler sets the field
        /// back to null, which turns OnBufferDone into a no-op.
        /// </summary>
        internal void RemoveBufferDoneHandler(BufferDoneHandler handler)
        {
            m_bufferDoneHandler -= handler;
        }

        /// <summary>
        /// Runs synchronously on the calling thread. If there are no handlers, the method returns
        /// at once, even when eventArgs is null. Otherwise, handlers run in the order they were
        /// added, and an exception from one stops the later handlers and reaches the caller.
        /// </summary>
        internal void OnBufferDone(BufferDoneEventArgs eventArgs)
        {
            if (m_bufferDoneHandler != null)
            {
                // The sender passed to handlers is the subsystem carried inside the args, not this
                // forwarder, so handlers can tell which subsystem raised the notification.
                m_bufferDoneHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        /// <summary>
        /// Wraps OnBufferDone in a delegate and starts it with BeginInvoke, which on the .NET
        /// Framework runs it on a thread-pool thread and returns at once. The callback, if given,
        /// receives the returned IAsyncResult, and state comes back to it as AsyncState.
        /// </summary>
        internal IAsyncResult BeginOnBufferDone(BufferDoneEventArgs eventArgs, AsyncCallback callback, object state)
        {
            BufferDoneAction action = new BufferDoneAction(OnBufferDone);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnBufferDone(IAsyncResult asyncResult)
        {
            // The IAsyncResult from a delegate BeginInvoke is an AsyncResult whose AsyncDelegate
            // is the delegate built in BeginOnBufferDone. Calling EndInvoke on it waits for the
            // handlers to finish and rethrows any exception they raised. Passing a result that
            // came from another Begin method fails this cast.
            BufferDoneAction action = (BufferDoneAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Buffer reused

        internal event BufferReusedHandler BufferReused
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_bufferReusedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_bufferReusedHandler -= value; }
        }

        internal void AddBufferReusedHandler(BufferReusedHandler handler)
        {
            m_bufferReusedHandler += handler;
        }

        internal void RemoveBufferReusedHandler(BufferReusedHandler handler)
        {
            m_bufferReusedHandler -= handler;
        }

        /// <summary>
        /// Buffer-reused notifications carry the same BufferDoneEventArgs as buffer-done ones; only
        /// the handler list they reach differs.
        /// </summary>
        internal void OnBufferReused(BufferDoneEventArgs eventArgs)
        {
            if (m_bufferReusedHandler != null)
            {
                m_bufferReusedHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnBufferReused(BufferDoneEventArgs eventArgs, AsyncCallback callback, object state)
        {
            BufferReusedAction action = new BufferReusedAction(OnBufferReused);
            // Same asynchronous pattern as BeginOnBufferDone; the result must go to
            // EndOnBufferReused, not to another End method.
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnBufferReused(IAsyncResult asyncResult)
        {
            BufferReusedAction action = (BufferReusedAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Driver run-time error

        internal event DriverRunTimeErrorEventHandler DriverRunTimeError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_driverRunTimeErrorHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_driverRunTimeErrorHandler -= value; }
        }

        internal void AddDriverRunTimeErrorHandler(DriverRunTimeErrorEventHandler handler)
        {
            m_driverRunTimeErrorHandler += handler;
        }

        internal void RemoveDriverRunTimeErrorHandler(DriverRunTimeErrorEventHandler handler)
        {
            m_driverRunTimeErrorHandler -= handler;
        }

        /// <summary>
        /// Run-time errors are delivered only to the handlers attached here. If none are attached,
        /// the error notification is dropped without any trace.
        /// </summary>
        internal void OnDriverRunTimeError(DriverRunTimeErrorEventArgs eventArgs)
        {
            if (m_driverRunTimeErrorHandler != null)
            {
                m_driverRunTimeErrorHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnDriverRunTimeError(DriverRunTimeErrorEventArgs eventArgs, AsyncCallback callback, object state)
        {
            DriverRunTimeErrorAction action = new DriverRunTimeErrorAction(OnDriverRunTimeError);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnDriverRunTimeError(IAsyncResult asyncResult)
        {
            DriverRunTimeErrorAction action = (DriverRunTimeErrorAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Queue done

        internal event QueueDoneHandler QueueDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_queueDoneHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_queueDoneHandler -= value; }
        }

        internal void AddQueueDoneHandler(QueueDoneHandler handler)
        {
            m_queueDoneHandler += handler;
        }

        internal void RemoveQueueDoneHandler(QueueDoneHandler handler)
        {
            m_queueDoneHandler -= handler;
        }

        /// <summary>
        /// GeneralEventArgs is shared by queue done, queue stopped, general failure and device
        /// removed. The args type alone therefore does not say which of these four notifications
        /// occurred; only the method called does.
        /// </summary>
        internal void OnQueueDone(GeneralEventArgs eventArgs)
        {
            if (m_queueDoneHandler != null)
            {
                m_queueDoneHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnQueueDone(GeneralEventArgs eventArgs, AsyncCallback callback, object state)
        {
            QueueDoneAction action = new QueueDoneAction(OnQueueDone);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnQueueDone(IAsyncResult asyncResult)
        {
            QueueDoneAction action = (QueueDoneAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Queue stopped

        internal event QueueStoppedHandler QueueStopped
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_queueStoppedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_queueStoppedHandler -= value; }
        }

        internal void AddQueueStoppedHandler(QueueStoppedHandler handler)
        {
            m_queueStoppedHandler += handler;
        }

        internal void RemoveQueueStoppedHandler(QueueStoppedHandler handler)
        {
            m_queueStoppedHandler -= handler;
        }

        internal void OnQueueStopped(GeneralEventArgs eventArgs)
        {
            if (m_queueStoppedHandler != null)
            {
                // Handlers here run on the same thread as the caller of OnQueueStopped, or on the
                // pool thread when started through BeginOnQueueStopped.
                m_queueStoppedHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnQueueStopped(GeneralEventArgs eventArgs, AsyncCallback callback, object state)
        {
            QueueStoppedAction action = new QueueStoppedAction(OnQueueStopped);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnQueueStopped(IAsyncResult asyncResult)
        {
            QueueStoppedAction action = (QueueStoppedAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Pre-trigger buffer done

        internal event PreTriggerBufferDoneHandler PreTriggerBufferDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_preTriggerBufferDoneHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_preTriggerBufferDoneHandler -= value; }
        }

        internal void AddPreTriggerBufferDoneHandler(PreTriggerBufferDoneHandler handler)
        {
            m_preTriggerBufferDoneHandler += handler;
        }

        internal void RemovePreTriggerBufferDoneHandler(PreTriggerBufferDoneHandler handler)
        {
            m_preTriggerBufferDoneHandler -= handler;
        }

        /// <summary>
        /// Uses BufferDoneEventArgs like the buffer-done and buffer-reused notifications, but
        /// reaches a separate handler list, so subscribers to BufferDone are not called for
        /// pre-trigger buffers.
        /// </summary>
        internal void OnPreTriggerBufferDone(BufferDoneEventArgs eventArgs)
        {
            if (m_preTriggerBufferDoneHandler != null)
            {
                m_preTriggerBufferDoneHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnPreTriggerBufferDone(BufferDoneEventArgs eventArgs, AsyncCallback callback, object state)
        {
            PreTriggerBufferDoneAction action = new PreTriggerBufferDoneAction(OnPreTriggerBufferDone);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnPreTriggerBufferDone(IAsyncResult asyncResult)
        {
            PreTriggerBufferDoneAction action = (PreTriggerBufferDoneAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // I/O complete

        internal event IOCompleteHandler IOComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_ioCompleteHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_ioCompleteHandler -= value; }
        }

        internal void AddIOCompleteHandler(IOCompleteHandler handler)
        {
            m_ioCompleteHandler += handler;
        }

        internal void RemoveIOCompleteHandler(IOCompleteHandler handler)
        {
            m_ioCompleteHandler -= handler;
        }

        internal void OnIOComplete(IOCompleteEventArgs eventArgs)
        {
            if (m_ioCompleteHandler != null)
            {
                m_ioCompleteHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnIOComplete(IOCompleteEventArgs eventArgs, AsyncCallback callback, object state)
        {
            IOCompleteAction action = new IOCompleteAction(OnIOComplete);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnIOComplete(IAsyncResult asyncResult)
        {
            // If the handlers threw an exception, it surfaces here rather than in
            // BeginOnIOComplete. The result should be passed to EndInvoke once.
            IOCompleteAction action = (IOCompleteAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // General failure

        internal event GeneralFailureHandler GeneralFailure
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_generalFailureHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_generalFailureHandler -= value; }
        }

        internal void AddGeneralFailureHandler(GeneralFailureHandler handler)
        {
            m_generalFailureHandler += handler;
        }

        internal void RemoveGeneralFailureHandler(GeneralFailureHandler handler)
        {
            m_generalFailureHandler -= handler;
        }

        /// <summary>
        /// As with the other On methods, a handler that throws stops the remaining general-failure
        /// handlers from being called.
        /// </summary>
        internal void OnGeneralFailure(GeneralEventArgs eventArgs)
        {
            if (m_generalFailureHandler != null)
            {
                m_generalFailureHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnGeneralFailure(GeneralEventArgs eventArgs, AsyncCallback callback, object state)
        {
            GeneralFailureAction action = new GeneralFailureAction(OnGeneralFailure);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnGeneralFailure(IAsyncResult asyncResult)
        {
            GeneralFailureAction action = (GeneralFailureAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Device removed

        internal event DeviceRemovedHandler DeviceRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_deviceRemovedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_deviceRemovedHandler -= value; }
        }

        internal void AddDeviceRemovedHandler(DeviceRemovedHandler handler)
        {
            m_deviceRemovedHandler += handler;
        }

        internal void RemoveDeviceRemovedHandler(DeviceRemovedHandler handler)
        {
            m_deviceRemovedHandler -= handler;
        }

        internal void OnDeviceRemoved(GeneralEventArgs eventArgs)
        {
            if (m_deviceRemovedHandler != null)
            {
                // With no subscribers, a device-removed notification has no effect; attach a
                // handler before the device is used if removal must be noticed.
                m_deviceRemovedHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnDeviceRemoved(GeneralEventArgs eventArgs, AsyncCallback callback, object state)
        {
            DeviceRemovedAction action = new DeviceRemovedAction(OnDeviceRemoved);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnDeviceRemoved(IAsyncResult asyncResult)
        {
            DeviceRemovedAction action = (DeviceRemovedAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Event done

        internal event EventDoneHandler EventDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_eventDoneHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_eventDoneHandler -= value; }
        }

        internal void AddEventDoneHandler(EventDoneHandler handler)
        {
            m_eventDoneHandler += handler;
        }

        internal void RemoveEventDoneHandler(EventDoneHandler handler)
        {
            m_eventDoneHandler -= handler;
        }

        internal void OnEventDone(EventDoneEventArgs eventArgs)
        {
            if (m_eventDoneHandler != null)
            {
                // EventDoneEventArgs must expose Subsystem, like every other args type here, since
                // it is read only when at least one handler exists.
                m_eventDoneHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnEventDone(EventDoneEventArgs eventArgs, AsyncCallback callback, object state)
        {
            EventDoneAction action = new EventDoneAction(OnEventDone);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnEventDone(IAsyncResult asyncResult)
        {
            EventDoneAction action = (EventDoneAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Interrupt on change

        internal event InterruptOnChangeHandler InterruptOnChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_interruptOnChangeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_interruptOnChangeHandler -= value; }
        }

        internal void AddInterruptOnChangeHandler(InterruptOnChangeHandler handler)
        {
            m_interruptOnChangeHandler += handler;
        }

        internal void RemoveInterruptOnChangeHandler(InterruptOnChangeHandler handler)
        {
            m_interruptOnChangeHandler -= handler;
        }

        internal void OnInterruptOnChange(InterruptOnChangeEventArgs eventArgs)
        {
            if (m_interruptOnChangeHandler != null)
            {
                m_interruptOnChangeHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnInterruptOnChange(InterruptOnChangeEventArgs eventArgs, AsyncCallback callback, object state)
        {
            InterruptOnChangeAction action = new InterruptOnChangeAction(OnInterruptOnChange);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnInterruptOnChange(IAsyncResult asyncResult)
        {
            // The cast requires the IAsyncResult returned by BeginOnInterruptOnChange. A result
            // from a Begin method with a different delegate type causes an InvalidCastException.
            InterruptOnChangeAction action = (InterruptOnChangeAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        // Measure done

        internal event MeasureDoneHandler MeasureDone
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_measureDoneHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_measureDoneHandler -= value; }
        }

        internal void AddMeasureDoneHandler(MeasureDoneHandler handler)
        {
            m_measureDoneHandler += handler;
        }

        internal void RemoveMeasureDoneHandler(MeasureDoneHandler handler)
        {
            m_measureDoneHandler -= handler;
        }

        internal void OnMeasureDone(MeasureDoneEventArgs eventArgs)
        {
            if (m_measureDoneHandler != null)
            {
                // Measure-done handlers receive the args object unchanged; it is the same instance
                // the caller passed in.
                m_measureDoneHandler(eventArgs.Subsystem, eventArgs);
            }
        }

        internal IAsyncResult BeginOnMeasureDone(MeasureDoneEventArgs eventArgs, AsyncCallback callback, object state)
        {
            MeasureDoneAction action = new MeasureDoneAction(OnMeasureDone);
            return action.BeginInvoke(eventArgs, callback, state);
        }

        internal void EndOnMeasureDone(IAsyncResult asyncResult)
        {
            MeasureDoneAction action = (MeasureDoneAction)((AsyncResult)asyncResult).AsyncDelegate;
            action.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Single-argument delegate types that match the On methods' signatures. Each one gets its
        /// own BeginInvoke/EndInvoke pair, which the Begin and End methods depend on. Each End
        /// method casts to its own type, so the types must stay separate even when two of them
        /// share an args type.
        /// </summary>
        internal delegate void EventDoneAction(EventDoneEventArgs eventArgs);
        internal delegate void DeviceRemovedAction(GeneralEventArgs eventArgs);
        internal delegate void MeasureDoneAction(MeasureDoneEventArgs eventArgs);
        internal delegate void IOCompleteAction(IOCompleteEventArgs eventArgs);
        internal delegate void BufferReusedAction(BufferDoneEventArgs eventArgs);
        internal delegate void InterruptOnChangeAction(InterruptOnChangeEventArgs eventArgs);
        internal delegate void QueueStoppedAction(GeneralEventArgs eventArgs);
        internal delegate void BufferDoneAction(BufferDoneEventArgs eventArgs);
        internal delegate void PreTriggerBufferDoneAction(BufferDoneEventArgs eventArgs);
        internal delegate void QueueDoneAction(GeneralEventArgs eventArgs);
        internal delegate void GeneralFailureAction(GeneralEventArgs eventArgs);
        internal delegate void DriverRunTimeErrorAction(DriverRunTimeErrorEventArgs eventArgs);
    }
}
