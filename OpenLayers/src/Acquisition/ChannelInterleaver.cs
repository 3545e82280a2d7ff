using System.Threading;
using OpenLayers.DeviceCollection;

namespace Acquisition {
    /// <summary>
    /// Summary description for ChannelInterleaver.
    /// </summary>
    internal class ChannelInterleaver {
        AnalogBufferPump pump;
        SynchronizedQueue channelQueue;
        BufferQueue bufferQueue;
        SubsystemBase subsystem;
        int channelIndex;
        internal bool processSynchronously;
        internal bool stopRequested;

        internal AutoResetEvent dataReady;

        public ChannelInterleaver(AnalogBufferPump owner, int index) {
            pump = owner;
            channelQueue = owner.channelQueues[index];
            bufferQueue = owner.Subsystem.BufferQueue;
            subsystem = owner.Subsystem;
            channelIndex = index; //channel index
            processSynchronously = false; //assume normal bufferdone
            stopRequested = false;
            dataReady = new AutoResetEvent(false);
        }

        internal void ProcessBuffers() {
            int channelCount = 0;

            // Holds, for each channel this queue serves, its position in the channel list, which
            // is also its offset inside each interleaved frame of the target buffer.
            int[] channelPositions = new int[subsystem.ChannelList.SubsystemChannelCounts[channelIndex]];

            //locate the channel index for the channel
            for(int i=0; i<subsystem.ChannelList.Count; i++) {
                // A channel belongs to this interleaver when its physical channel maps to this
                // queue index. The order found here is the order its samples appear in the source
                // buffer.
                if(subsystem.mChannelSubsystemChannel[subsystem.ChannelList[i].PhysicalChannelNumber].mSubsystem==channelIndex) {
                    channelPositions[channelCount] = i; //hold the active channel index
                    channelCount++;
                }
            }

            while(!stopRequested) {
                try {
                    // Each signal lets at most one source buffer be processed.
                    this.dataReady.WaitOne();

                    // No target buffer left means nothing can be filled, so the thread ends.
                    if(bufferQueue.Queue.GetCount()==0) {
                        stopRequested = true;
                    }
                    else if(channelQueue.GetCount()>0) {
                        //Make sure the channel is still added
                        if (!((OlBuffer)bufferQueue.Queue.Peek()).IsSegmentCompleted(channelIndex))
                        {
                            OpenLayers.Base.OlBuffer source = (OpenLayers.Base.OlBuffer)channelQueue.Dequeue();

                            unsafe {
                                if(subsystem.SubsystemType==SubsystemType.AnalogInput) {
                                    float* sourceData = (float*)source.BufferPointer.ToPointer();
                                    float* targetData = (float*)((OlBuffer)bufferQueue.Queue.Peek()).BufferPointer.ToPointer();

                                    if(sourceData==null || targetData==null) {
                                        pump.NotifyAbort();
                                    }
                                    else {
                                        ((OlBuffer)bufferQueue.Queue.Peek()).InternalState = OpenLayers.DeviceCollection.OlBuffer.BufferState.InProcess;
                                        //write the validdata in the new buffer
                                        int sourceIndex = 0;
                                        int copied = 0;
                                        int targetOffset = 0;
                                        int slot;
                                        // Interleaves one frame per outer pass, with a frame
                                        // stride of ChannelList.Count. Example: with 4 listed
                                        // channels and positions {1,3}, source samples a0,b0,a1,b1
                                        // land at target 1,3,5,7.
                                        while (targetOffset < ((OlBuffer)bufferQueue.Queue.Peek()).BufferSizeInSamples && copied < source.ValidSamples) {
                                            slot = 0;
                                            while (slot < channelCount && sourceIndex < source.ValidSamples) {
                                                (targetData + targetOffset)[channelPositions[slot]] = sourceData[sourceIndex];
                                                copied++;
                                                slot++;
                                                sourceIndex++;
                                            }
                                            targetOffset += subsystem.ChannelList.Count;
                                        }
                                        ((OlBuffer)bufferQueue.Queue.Peek()).ValidSampleCount += copied;
                                    }

                                }
                            }
                            //Note: This buffer is not necessarily compatible, but is still referenced below.
                            //If buffer is full
                            if (((OlBuffer)bufferQueue.Queue.Peek()).MarkSegmentCompleted(channelIndex, true))
                            {
                                OlBuffer completed = bufferQueue.DequeueBuffer();//Dequeue the input buffer and remove it from the SBufferQueue
                                completed.InternalState = OpenLayers.DeviceCollection.OlBuffer.BufferState.Completed;

                                // On the queued path the general stop event is left to the
                                // dispatcher thread, which raises it only after every queued event
                                // is delivered. drainComplete tells it to do so, and is set before
                                // the signal that wakes it for the last event.
                                if(((AnalogSubsystem)subsystem).SynchronousBufferDone) {//queue the buffer for SBufferDone Event
                                    lock(pump.eventQueue.SyncRoot) {
                                        pump.eventQueue.Enqueue(new BufferDoneEventArgs(completed,subsystem));
                                        if(bufferQueue.Queue.GetCount()==0) {
                                            if(!pump.Active) {
                                                pump.drainComplete = true;
                                                stopRequested = true;
                                            }
                                        }
                                        pump.SignalSynchronousWorker(); //signal the sbufferdone thread
                                    } //end lock
                                    // As on the direct path, the workers are woken for the next
                                    // target buffer; one may already hold its source buffer.
                                    pump.SignalWorkers();

                                }
                                else {
                                    // One-shot flag: it is cleared after every processed source
                                    // buffer, so it affects only the next completed buffer.
                                    if(processSynchronously) {
                                        pump.DispatchBufferDirect(completed);
                                    }
                                    else {
                                        //just fire the BufferDone and AsyncBufferDone events
                                        pump.DispatchBuffer(completed);
                                    }

                                    // On the direct path the event has already been raised, so the
                                    // stop transition can happen here.
                                    if(bufferQueue.Queue.GetCount()==0) {//stop if ib queue is empty and channel isnt removed
                                        if(!pump.Active) {
                                            pump.NotifyGeneralEvent();//Transition to the stop State
                                            stopRequested = true;
                                        }
                                    }
                                }
                                // Counted once it is handed out, so a flush that waits for this
                                // count does not abort the worker between dequeue and dispatch.
                                pump.completedBufferCount++;
                            }
                            processSynchronously = false;
                            // An AutoResetEvent holds one signal however often it was set, so the
                            // source buffers still waiting are signalled again.
                            if(channelQueue.GetCount()>0) dataReady.Set();
                        }//compatible channel has been removed (reset is assumed to be uncompatible)
                    }
                }
                catch(ThreadAbortException) //exit the thread if the cthread abort occurs
                {
                    stopRequested = true;
                    // Cancels the abort so the loop ends normally and the queues below are still
                    // cleared.
                    System.Threading.Thread.ResetAbort(); //cancel the thread abort exception
                }
            } //end while

            // Drops any source data not yet interleaved once the thread stops.
            channelQueue.Clear();
            pump.pendingBuffers[channelIndex].Clear();
        }
    }
}
