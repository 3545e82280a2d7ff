using System.Threading;
using OpenLayers.DeviceCollection;

namespace Acquisition {
    /// <summary>
    /// Summary description for BufferDoneDispatcher.
    /// </summary>
    internal class BufferDoneDispatcher {
        AnalogBufferPump pump;
        System.Collections.Queue eventQueue;
        SubsystemBase subsystem;
        internal bool stopRequested;
        internal AutoResetEvent doneSignal;

        public BufferDoneDispatcher(AnalogBufferPump owner) {
            pump = owner;
            eventQueue = owner.eventQueue;
            subsystem = owner.Subsystem;
            stopRequested = false;
            doneSignal = new AutoResetEvent(false);
        }

        internal void DispatchDoneEvents() {
            while(!stopRequested) {
                try {
                    this.doneSignal.WaitOne();

                    int count = 0;
                    lock(eventQueue.SyncRoot) {
                        count = eventQueue.Count;
                    } //end lock

                    while(count>0) {
                        BufferDoneEventArgs args = null;
                        lock(eventQueue.SyncRoot) {
                            count = eventQueue.Count;
                            if(count>0)
                                args = (BufferDoneEventArgs)eventQueue.Dequeue();
                        } //end lock

                        if(args!=null) {
                            // Raised outside the lock so the interleaver can keep enqueueing while
                            // handlers run.
                            pump.DispatchBuffer(args);
                        }
                        else {
                            // Reached when the queue emptied between the unlocked count check and
                            // this locked re-read.
                            System.Diagnostics.Debug.WriteLine(Acquisition.StringTable.ReadString(1523) + Thread.CurrentThread.Name);
                        }

                        lock(eventQueue.SyncRoot) {
                            count = eventQueue.Count;
                        } //end lock
                    } // end while

                    //checks if InputBuffers.count=0 and isStop because IbufferDone could be still processing
                    // The count is read again after the flag: the interleaver queues the last event
                    // before it sets the flag, so that event is seen here.
                    if(pump.drainComplete && eventQueue.Count==0) {
                        pump.NotifyGeneralEvent();
                        stopRequested = true;
                    }
                }
                catch(ThreadAbortException) //exit the thread if the cthread abort occurs
                {
                    stopRequested = true;
                    // Cancels the abort so the thread leaves its loop normally.
                    System.Threading.Thread.ResetAbort(); //cancel the thread abort exception
                }
            }
        }
    }
}
