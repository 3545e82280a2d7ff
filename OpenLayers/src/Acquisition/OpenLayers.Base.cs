namespace Acquisition {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Remoting.Messaging;

    /// <summary>
    /// The only state the hub keeps is its eight delegate fields. Each is null until a handler is
    /// subscribed and becomes null again once its last handler is removed.
    /// </summary>
    internal class DeviceEventHub {

        /// <summary>
        /// Each invoker has the single-argument shape of its Raise* method, which lets Begin* build
        /// it from that method and call BeginInvoke on it. Four kinds share GeneralEventArgs and
        /// two share BufferDoneEventArgs, but each has its own invoker type, so End* casting to its
        /// own type rejects a result from another kind's Begin*.
        /// </summary>
        internal delegate void GeneralFailureEventInvoker(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs);
        internal delegate void DriverRunTimeErrorEventInvoker(OpenLayers.DeviceCollection.DriverRunTimeErrorEventArgs eventArgs);
        internal delegate void QueueStoppedEventInvoker(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs);
        internal delegate void QueueDoneEventInvoker(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs);
        internal delegate void BufferDoneEventInvoker(OpenLayers.DeviceCollection.BufferDoneEventArgs eventArgs);
        internal delegate void PreTriggerBufferDoneEventInvoker(OpenLayers.DeviceCollection.BufferDoneEventArgs eventArgs);
        internal delegate void IOCompleteEventInvoker(OpenLayers.DeviceCollection.IOCompleteEventArgs eventArgs);
        internal delegate void DeviceRemovedEventInvoker(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs);



        /// <summary>
        /// Holds the subscribed buffer-done handlers as one multicast delegate; null means no
        /// subscribers, which RaiseBufferDone checks before calling.
        /// </summary>
        private OpenLayers.DeviceCollection.BufferDoneHandler bufferDone;

        private OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler driverRunTimeError;

        private OpenLayers.DeviceCollection.QueueDoneHandler queueDone;

        private OpenLayers.DeviceCollection.QueueStoppedHandler queueStopped;

        private OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler preTriggerBufferDone;

        private OpenLayers.DeviceCollection.IOCompleteHandler ioComplete;

        private OpenLayers.DeviceCollection.GeneralFailureHandler generalFailure;

        private OpenLayers.DeviceCollection.DeviceRemovedHandler deviceRemoved;






        /// <summary>
        /// Nothing is set here; because every field starts null, raising any kind before anything
        /// subscribes does nothing.
        /// </summary>
        internal DeviceEventHub() {
        }


        /// <summary>
        /// This event and AddBufferDoneHandler edit the same field, so a handler added one way can
        /// be removed the other way.
        /// </summary>
        internal event OpenLayers.DeviceCollection.BufferDoneHandler BufferDone {

            // Synchronized on an instance accessor locks this hub object while it runs, so two
            // threads adding at once cannot both read the old list and lose one addition.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                // Combine treats a null field as empty and returns value alone; combining a
                // handler already present appends a second copy, which then runs twice per raise.
                this.bufferDone = ((OpenLayers.DeviceCollection.BufferDoneHandler)(System.Delegate.Combine(this.bufferDone, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.bufferDone = ((OpenLayers.DeviceCollection.BufferDoneHandler)(System.Delegate.Remove(this.bufferDone, value)));
            }
        }


        /// <summary>
        /// Worked case: with [A] subscribed, adding A again gives [A, A].
        /// RemoveBufferDoneHandler(A) then drops the last A, leaving [A], and the field returns to
        /// null only after a second removal.
        /// </summary>
        internal void AddBufferDoneHandler(OpenLayers.DeviceCollection.BufferDoneHandler handler) {
            this.bufferDone = ((OpenLayers.DeviceCollection.BufferDoneHandler)(System.Delegate.Combine(this.bufferDone, handler)));
        }


        /// <summary>
        /// Removing a handler that is not in the list, or passing null, leaves the field unchanged
        /// and raises no error.
        /// </summary>
        internal void RemoveBufferDoneHandler(OpenLayers.DeviceCollection.BufferDoneHandler handler) {
            this.bufferDone = ((OpenLayers.DeviceCollection.BufferDoneHandler)(System.Delegate.Remove(this.bufferDone, handler)));
        }


        /// <summary>
        /// Runs each subscribed handler in subscription order on the calling thread and returns
        /// after the last one; an exception from a handler skips the remaining ones and propagates
        /// to the caller.
        /// </summary>
        internal void RaiseBufferDone(OpenLayers.DeviceCollection.BufferDoneEventArgs eventArgs) {
            if ((this.bufferDone != null)) {
                // Handlers get the Subsystem carried in the argument as their sender, not this
                // hub.
                this.bufferDone(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// Queues RaiseBufferDone on a thread-pool thread and returns at once; when the handlers
        /// finish, callback (if not null) receives the returned IAsyncResult, whose AsyncState is
        /// state.
        /// </summary>
        internal System.IAsyncResult BeginBufferDone(OpenLayers.DeviceCollection.BufferDoneEventArgs eventArgs, System.AsyncCallback callback, object state) {
            // A new invoker is made per call and the IAsyncResult keeps it, which is how
            // EndBufferDone finds it later without this class storing anything.
            DeviceEventHub.BufferDoneEventInvoker invoker = new DeviceEventHub.BufferDoneEventInvoker(this.RaiseBufferDone);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Blocks until the raise begun by BeginBufferDone finishes and rethrows here any exception
        /// a handler threw on the worker thread; calling it a second time for the same result
        /// throws InvalidOperationException.
        /// </summary>
        internal void EndBufferDone(System.IAsyncResult asyncResult) {
            // The cast needs the concrete AsyncResult that delegate BeginInvoke returns; an
            // IAsyncResult from any other source throws InvalidCastException.
            DeviceEventHub.BufferDoneEventInvoker invoker = ((DeviceEventHub.BufferDoneEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// Driver run-time error subscriptions use the same locked add/remove pattern as BufferDone
        /// but keep their own field, so the two lists never mix.
        /// </summary>
        internal event OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler DriverRunTimeError {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.driverRunTimeError = ((OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler)(System.Delegate.Combine(this.driverRunTimeError, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.driverRunTimeError = ((OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler)(System.Delegate.Remove(this.driverRunTimeError, value)));
            }
        }


        internal void AddDriverRunTimeErrorHandler(OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler handler) {
            this.driverRunTimeError = ((OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler)(System.Delegate.Combine(this.driverRunTimeError, handler)));
        }


        internal void RemoveDriverRunTimeErrorHandler(OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler handler) {
            this.driverRunTimeError = ((OpenLayers.DeviceCollection.DriverRunTimeErrorEventHandler)(System.Delegate.Remove(this.driverRunTimeError, handler)));
        }


        /// <summary>
        /// Handler exceptions are not caught, so a failing error handler surfaces in whoever raised
        /// the error, or in EndDriverRunTimeError when the raise went through
        /// BeginDriverRunTimeError.
        /// </summary>
        internal void RaiseDriverRunTimeError(OpenLayers.DeviceCollection.DriverRunTimeErrorEventArgs eventArgs) {
            if ((this.driverRunTimeError != null)) {
                this.driverRunTimeError(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// Returns before any handler runs. Several raises begun this way go to the thread pool
        /// separately, so their handlers may run concurrently and in any order.
        /// </summary>
        internal System.IAsyncResult BeginDriverRunTimeError(OpenLayers.DeviceCollection.DriverRunTimeErrorEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.DriverRunTimeErrorEventInvoker invoker = new DeviceEventHub.DriverRunTimeErrorEventInvoker(this.RaiseDriverRunTimeError);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Pass only a result from BeginDriverRunTimeError; a result from another kind's Begin*
        /// holds a different invoker type and fails the cast.
        /// </summary>
        internal void EndDriverRunTimeError(System.IAsyncResult asyncResult) {
            DeviceEventHub.DriverRunTimeErrorEventInvoker invoker = ((DeviceEventHub.DriverRunTimeErrorEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// Queue done shares GeneralEventArgs with queue stopped, general failure and device
        /// removed, but it has its own field, so a handler subscribed here is called only by
        /// RaiseQueueDone.
        /// </summary>
        internal event OpenLayers.DeviceCollection.QueueDoneHandler QueueDone {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.queueDone = ((OpenLayers.DeviceCollection.QueueDoneHandler)(System.Delegate.Combine(this.queueDone, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.queueDone = ((OpenLayers.DeviceCollection.QueueDoneHandler)(System.Delegate.Remove(this.queueDone, value)));
            }
        }


        internal void AddQueueDoneHandler(OpenLayers.DeviceCollection.QueueDoneHandler handler) {
            this.queueDone = ((OpenLayers.DeviceCollection.QueueDoneHandler)(System.Delegate.Combine(this.queueDone, handler)));
        }


        internal void RemoveQueueDoneHandler(OpenLayers.DeviceCollection.QueueDoneHandler handler) {
            this.queueDone = ((OpenLayers.DeviceCollection.QueueDoneHandler)(System.Delegate.Remove(this.queueDone, handler)));
        }


        /// <summary>
        /// Example: with A then B subscribed, this calls A(eventArgs.Subsystem, eventArgs) and then
        /// B with the same pair; if A throws, B is not called.
        /// </summary>
        internal void RaiseQueueDone(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs) {
            if ((this.queueDone != null)) {
                this.queueDone(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// The worker-thread raise reads queueDone when it runs, not when this is called, so
        /// handlers added or removed in between affect which ones run.
        /// </summary>
        internal System.IAsyncResult BeginQueueDone(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.QueueDoneEventInvoker invoker = new DeviceEventHub.QueueDoneEventInvoker(this.RaiseQueueDone);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Waits for that worker-thread raise to end; without this call, a handler's exception is
        /// not observed by the caller.
        /// </summary>
        internal void EndQueueDone(System.IAsyncResult asyncResult) {
            DeviceEventHub.QueueDoneEventInvoker invoker = ((DeviceEventHub.QueueDoneEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// Queue stopped keeps its own list even though its argument type matches queue done's; the
        /// two never call each other's handlers.
        /// </summary>
        internal event OpenLayers.DeviceCollection.QueueStoppedHandler QueueStopped {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.queueStopped = ((OpenLayers.DeviceCollection.QueueStoppedHandler)(System.Delegate.Combine(this.queueStopped, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.queueStopped = ((OpenLayers.DeviceCollection.QueueStoppedHandler)(System.Delegate.Remove(this.queueStopped, value)));
            }
        }


        internal void AddQueueStoppedHandler(OpenLayers.DeviceCollection.QueueStoppedHandler handler) {
            this.queueStopped = ((OpenLayers.DeviceCollection.QueueStoppedHandler)(System.Delegate.Combine(this.queueStopped, handler)));
        }


        internal void RemoveQueueStoppedHandler(OpenLayers.DeviceCollection.QueueStoppedHandler handler) {
            this.queueStopped = ((OpenLayers.DeviceCollection.QueueStoppedHandler)(System.Delegate.Remove(this.queueStopped, handler)));
        }


        /// <summary>
        /// With no subscribers the call does nothing and raises no error, so callers need not check
        /// for handlers first.
        /// </summary>
        internal void RaiseQueueStopped(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs) {
            if ((this.queueStopped != null)) {
                this.queueStopped(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// The callback runs on the worker thread after the handlers, not on the thread that called
        /// this method.
        /// </summary>
        internal System.IAsyncResult BeginQueueStopped(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.QueueStoppedEventInvoker invoker = new DeviceEventHub.QueueStoppedEventInvoker(this.RaiseQueueStopped);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Recovers the QueueStoppedEventInvoker from the result and finishes it; the result must
        /// come from BeginQueueStopped.
        /// </summary>
        internal void EndQueueStopped(System.IAsyncResult asyncResult) {
            DeviceEventHub.QueueStoppedEventInvoker invoker = ((DeviceEventHub.QueueStoppedEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// Pre-trigger notifications reuse BufferDoneEventArgs but have a separate list: a
        /// BufferDone handler is not called by RaisePreTriggerBufferDone, and the reverse also
        /// holds.
        /// </summary>
        internal event OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler PreTriggerBufferDone {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.preTriggerBufferDone = ((OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler)(System.Delegate.Combine(this.preTriggerBufferDone, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.preTriggerBufferDone = ((OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler)(System.Delegate.Remove(this.preTriggerBufferDone, value)));
            }
        }


        internal void AddPreTriggerBufferDoneHandler(OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler handler) {
            this.preTriggerBufferDone = ((OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler)(System.Delegate.Combine(this.preTriggerBufferDone, handler)));
        }


        internal void RemovePreTriggerBufferDoneHandler(OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler handler) {
            this.preTriggerBufferDone = ((OpenLayers.DeviceCollection.PreTriggerBufferDoneHandler)(System.Delegate.Remove(this.preTriggerBufferDone, handler)));
        }


        /// <summary>
        /// Same dispatch as RaiseBufferDone, reading preTriggerBufferDone instead.
        /// </summary>
        internal void RaisePreTriggerBufferDone(OpenLayers.DeviceCollection.BufferDoneEventArgs eventArgs) {
            if ((this.preTriggerBufferDone != null)) {
                this.preTriggerBufferDone(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// Wraps RaisePreTriggerBufferDone, not RaiseBufferDone, so only pre-trigger subscribers
        /// run on the worker thread.
        /// </summary>
        internal System.IAsyncResult BeginPreTriggerBufferDone(OpenLayers.DeviceCollection.BufferDoneEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.PreTriggerBufferDoneEventInvoker invoker = new DeviceEventHub.PreTriggerBufferDoneEventInvoker(this.RaisePreTriggerBufferDone);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Pass only a result from BeginPreTriggerBufferDone; one from BeginBufferDone holds a
        /// BufferDoneEventInvoker and fails this cast despite the shared argument type.
        /// </summary>
        internal void EndPreTriggerBufferDone(System.IAsyncResult asyncResult) {
            DeviceEventHub.PreTriggerBufferDoneEventInvoker invoker = ((DeviceEventHub.PreTriggerBufferDoneEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// I/O completion subscriptions follow the same locked add and remove on their own field as
        /// the other kinds.
        /// </summary>
        internal event OpenLayers.DeviceCollection.IOCompleteHandler IOComplete {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.ioComplete = ((OpenLayers.DeviceCollection.IOCompleteHandler)(System.Delegate.Combine(this.ioComplete, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.ioComplete = ((OpenLayers.DeviceCollection.IOCompleteHandler)(System.Delegate.Remove(this.ioComplete, value)));
            }
        }


        internal void AddIOCompleteHandler(OpenLayers.DeviceCollection.IOCompleteHandler handler) {
            this.ioComplete = ((OpenLayers.DeviceCollection.IOCompleteHandler)(System.Delegate.Combine(this.ioComplete, handler)));
        }


        internal void RemoveIOCompleteHandler(OpenLayers.DeviceCollection.IOCompleteHandler handler) {
            this.ioComplete = ((OpenLayers.DeviceCollection.IOCompleteHandler)(System.Delegate.Remove(this.ioComplete, handler)));
        }


        /// <summary>
        /// Handlers receive the IOCompleteEventArgs itself as their second argument and its
        /// Subsystem as the first.
        /// </summary>
        internal void RaiseIOComplete(OpenLayers.DeviceCollection.IOCompleteEventArgs eventArgs) {
            if ((this.ioComplete != null)) {
                this.ioComplete(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// Returns immediately; completion is reported through callback or by calling EndIOComplete
        /// with the returned result.
        /// </summary>
        internal System.IAsyncResult BeginIOComplete(OpenLayers.DeviceCollection.IOCompleteEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.IOCompleteEventInvoker invoker = new DeviceEventHub.IOCompleteEventInvoker(this.RaiseIOComplete);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Blocks the calling thread until every I/O-complete handler started by BeginIOComplete
        /// has returned or one has thrown.
        /// </summary>
        internal void EndIOComplete(System.IAsyncResult asyncResult) {
            DeviceEventHub.IOCompleteEventInvoker invoker = ((DeviceEventHub.IOCompleteEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// General failure notifications keep their own list, separate from the driver run-time
        /// error list, with a different argument type.
        /// </summary>
        internal event OpenLayers.DeviceCollection.GeneralFailureHandler GeneralFailure {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.generalFailure = ((OpenLayers.DeviceCollection.GeneralFailureHandler)(System.Delegate.Combine(this.generalFailure, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.generalFailure = ((OpenLayers.DeviceCollection.GeneralFailureHandler)(System.Delegate.Remove(this.generalFailure, value)));
            }
        }


        internal void AddGeneralFailureHandler(OpenLayers.DeviceCollection.GeneralFailureHandler handler) {
            this.generalFailure = ((OpenLayers.DeviceCollection.GeneralFailureHandler)(System.Delegate.Combine(this.generalFailure, handler)));
        }


        internal void RemoveGeneralFailureHandler(OpenLayers.DeviceCollection.GeneralFailureHandler handler) {
            this.generalFailure = ((OpenLayers.DeviceCollection.GeneralFailureHandler)(System.Delegate.Remove(this.generalFailure, handler)));
        }


        /// <summary>
        /// Runs synchronously, so a slow failure handler delays whoever reported the failure;
        /// BeginGeneralFailure avoids that wait.
        /// </summary>
        internal void RaiseGeneralFailure(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs) {
            if ((this.generalFailure != null)) {
                this.generalFailure(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// Wraps RaiseGeneralFailure so its handlers run on a thread-pool thread.
        /// </summary>
        internal System.IAsyncResult BeginGeneralFailure(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.GeneralFailureEventInvoker invoker = new DeviceEventHub.GeneralFailureEventInvoker(this.RaiseGeneralFailure);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Pass only a result from BeginGeneralFailure, since the cast expects a
        /// GeneralFailureEventInvoker.
        /// </summary>
        internal void EndGeneralFailure(System.IAsyncResult asyncResult) {
            DeviceEventHub.GeneralFailureEventInvoker invoker = ((DeviceEventHub.GeneralFailureEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }


        /// <summary>
        /// Device removal subscriptions use the same locked add and remove on the deviceRemoved
        /// field.
        /// </summary>
        internal event OpenLayers.DeviceCollection.DeviceRemovedHandler DeviceRemoved {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.deviceRemoved = ((OpenLayers.DeviceCollection.DeviceRemovedHandler)(System.Delegate.Combine(this.deviceRemoved, value)));
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.deviceRemoved = ((OpenLayers.DeviceCollection.DeviceRemovedHandler)(System.Delegate.Remove(this.deviceRemoved, value)));
            }
        }


        internal void AddDeviceRemovedHandler(OpenLayers.DeviceCollection.DeviceRemovedHandler handler) {
            this.deviceRemoved = ((OpenLayers.DeviceCollection.DeviceRemovedHandler)(System.Delegate.Combine(this.deviceRemoved, handler)));
        }


        internal void RemoveDeviceRemovedHandler(OpenLayers.DeviceCollection.DeviceRemovedHandler handler) {
            this.deviceRemoved = ((OpenLayers.DeviceCollection.DeviceRemovedHandler)(System.Delegate.Remove(this.deviceRemoved, handler)));
        }


        /// <summary>
        /// Handlers get eventArgs.Subsystem as sender; with no subscribers nothing happens.
        /// </summary>
        internal void RaiseDeviceRemoved(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs) {
            if ((this.deviceRemoved != null)) {
                this.deviceRemoved(eventArgs.Subsystem, eventArgs);
            }
        }


        /// <summary>
        /// Runs RaiseDeviceRemoved on a thread-pool thread; callback, if given, fires after all
        /// device-removed handlers have run or one has thrown.
        /// </summary>
        internal System.IAsyncResult BeginDeviceRemoved(OpenLayers.DeviceCollection.GeneralEventArgs eventArgs, System.AsyncCallback callback, object state) {
            DeviceEventHub.DeviceRemovedEventInvoker invoker = new DeviceEventHub.DeviceRemovedEventInvoker(this.RaiseDeviceRemoved);
            return invoker.BeginInvoke(eventArgs, callback, state);
        }


        /// <summary>
        /// Pass only a result from BeginDeviceRemoved; this call rethrows any exception a
        /// device-removed handler raised on the worker thread.
        /// </summary>
        internal void EndDeviceRemoved(System.IAsyncResult asyncResult) {
            DeviceEventHub.DeviceRemovedEventInvoker invoker = ((DeviceEventHub.DeviceRemovedEventInvoker)(((System.Runtime.Remoting.Messaging.AsyncResult)(asyncResult)).AsyncDelegate));
            invoker.EndInvoke(asyncResult);
        }
    }
}
