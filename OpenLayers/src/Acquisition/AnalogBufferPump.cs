/*
 * Puts the buffer-done events from several boards back into tag order and passes them to per-board
 * interleaver threads, then raises combined events for the subsystem through an event hub. Each
 * board's index in mDevSubsystems selects its slot in every per-board array. Out-of-order buffers
 * wait in pendingBuffers until the missing tag arrives. StartWorkers must run before signalling or
 * joining, because the worker and dispatcher threads are created only there. When every active
 * board halts or finishes, the remaining buffers in the subsystem's BufferQueue are drained
 * through ProcessBuffers and a queue-done or queue-stopped event is raised.
 */
using System;
using System.Collections;
using System.Threading;
using OpenLayers.DeviceCollection;

namespace Acquisition
{
	/// <summary>
	/// Analog-Input Event call-back methods of Sub-system
	/// </summary>
	internal class AnalogBufferPump
	{
		#region members

		internal SubsystemBase Subsystem;
		//Event Sink
		private DeviceEventHub DriverEvents;

		/// <summary>
		/// Per-board queues of buffers already in tag order, consumed by the matching
		/// ChannelInterleaver.
		/// </summary>
		internal SynchronizedQueue[] channelQueues;
		/// <summary>
		/// Next tag expected from each board; after ProcessBuffers each entry equals
		/// completedBufferCount.
		/// </summary>
		internal int[] channelSequence;
		internal int completedBufferCount;	// buffers handed out so far
		private ChannelInterleaver[] interleavers;
		private Thread[] workerThreads;
		private bool doneRaised;
		private bool active;
		internal bool drainComplete;
		private BufferDoneDispatcher doneDispatcher;
		private Thread dispatcherThread;

		internal bool[] channelFinished;
		private bool[] channelHalted;

		private int ioSampleCount;
		private bool[] ioCompleted;

		/// <summary>
		/// Per-board buffers that arrived ahead of their turn, keyed by tag; Hashtable.Add throws
		/// if the same tag arrives twice.
		/// </summary>
		internal Hashtable[] pendingBuffers;

		/// <summary>
		/// Holds BufferDoneEventArgs for the dispatcher thread in synchronous mode; writers lock
		/// SyncRoot.
		/// </summary>
		internal Queue eventQueue = new Queue();
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public AnalogBufferPump(SubsystemBase subsystem)
		{
			Subsystem = subsystem;
			DriverEvents = Subsystem.EventRelay;

			// Every per-board array has NumberOfDevices slots, and handlers index them with
			// mDevSubsystems.IndexOf, so that list must line up with the device order.
			channelQueues = new SynchronizedQueue[Subsystem.Device.NumberOfDevices];
			pendingBuffers = new Hashtable[Subsystem.Device.NumberOfDevices];
			channelSequence = new int[Subsystem.Device.NumberOfDevices];
			channelFinished = new bool[Subsystem.Device.NumberOfDevices];
			channelHalted = new bool[Subsystem.Device.NumberOfDevices];
			interleavers = new ChannelInterleaver[Subsystem.Device.NumberOfDevices];
			workerThreads = new Thread[Subsystem.Device.NumberOfDevices];

			for(int i=0;i < Subsystem.Device.NumberOfDevices; i++)
			{
				channelQueues[i] = new SynchronizedQueue();
				pendingBuffers[i] = new Hashtable();
				channelSequence[i] = 0;
				interleavers[i] = new ChannelInterleaver(this,i);
			}
			ioCompleted = new bool[Subsystem.Device.NumberOfDevices];

			// Thread slots stay null here; StartWorkers creates the threads.
			doneDispatcher = new BufferDoneDispatcher(this);
		}

		#region Thread start/stop
		internal bool Active
		{
			get { return active;}
			set 
			{
				// Setting true raises stopRequested on every interleaver, and on the dispatcher in
				// synchronous mode; setting false leaves those flags untouched, so StartWorkers
				// clears them itself.
				active = value;
				if(active)
				{
					foreach(ChannelInterleaver ci in interleavers)
						ci.stopRequested = true;

					if(((AnalogSubsystem)Subsystem).SynchronousBufferDone)
						doneDispatcher.stopRequested = true;
				}
			}
		}

		internal void StartWorkers()
		{
			doneRaised = false;
			Active = false;

			if(((AnalogSubsystem)Subsystem).SynchronousBufferDone)
			{
				eventQueue.Clear();

				drainComplete = false;
				doneDispatcher.stopRequested = false;

				// Threads are recreated only when missing or dead, so a restart reuses live ones;
				// background threads do not keep the process alive.
				if (dispatcherThread == null || !dispatcherThread.IsAlive)
				{
					dispatcherThread = new Thread(new ThreadStart(doneDispatcher.DispatchDoneEvents));
					dispatcherThread.IsBackground =true;
					dispatcherThread.Start();
				}
			}

			// Queues are cleared before the stop flags are lowered, so workers never see buffers
			// left from the previous run.
			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				channelQueues[i].Clear();

				interleavers[i].stopRequested = false;

				if(workerThreads[i] == null || !workerThreads[i].IsAlive)
				{
					workerThreads[i] = new Thread(new ThreadStart(interleavers[i].ProcessBuffers));
					workerThreads[i].IsBackground =true;
					workerThreads[i].Start();
				}
			}
		}

		internal void ResetSequences()
		{
			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				channelSequence[i] = 0;
			}
			completedBufferCount = 0;
			// Zeroing the queue sequence too lets newly tagged buffers start at 0, which matches
			// the reset channelSequence entries.
			Subsystem.BufferQueue.QueueSequence = 0;
		}

		internal void AbortWorkers()
		{
			// A worker that calls this method cannot abort itself. When that happens the
			// dispatcher is also left running. The dispatcher, when it calls, is not aborted either.
			Thread thisThread = Thread.CurrentThread;

			bool flag = true;
			foreach (Thread t in workerThreads)
			{
				if(t == null)
					continue;

				if (t.Equals(thisThread))
				{
					flag = false;
					continue;
				}
				if (t.IsAlive)
				{
					t.Abort();
				}
			}

			if(((AnalogSubsystem)Subsystem).SynchronousBufferDone)
			{
				if(flag && dispatcherThread != null && !dispatcherThread.Equals(thisThread))
				{
					if (dispatcherThread.IsAlive)
					{
						dispatcherThread.Abort();
					}
				}
			}
		}

		internal void SignalWorkers()
		{
			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				// Throws if StartWorkers has not yet created the thread in this slot.
				if (workerThreads[i].IsAlive)
				{
					interleavers[i].dataReady.Set();
				}
			}
		}

		internal void JoinWorkers()
		{
			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				if (workerThreads[i].IsAlive)
				{
					// Each join waits at most 10 seconds, so a stuck worker delays the caller
					// without blocking it forever.
					workerThreads[i].Join(10000);
				}
			}
		}

		internal void SignalSynchronousWorker()
		{
			// Needs dispatcherThread, which StartWorkers creates only in synchronous mode.
			if(dispatcherThread.IsAlive)
				doneDispatcher.doneSignal.Set();
		}
		#endregion

		#region Buffering methods
		internal void ClearChannelFlags()
		{
			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				channelFinished[i] = false;
				channelHalted[i] = false;
			}
		}

		//returns true once every active channel has finished
		internal bool MarkChannelFinished(int channel)
		{
			bool done = true;
			channelFinished[channel] = true;

			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				// Channels whose SubsystemChannelCounts entry is zero or less are inactive and do not count
				// toward completion.
				if(!channelFinished[i] && Subsystem.ChannelList.SubsystemChannelCounts[i] > 0)
				{
					done = false;
					break;
				}
			}
			return done;
		}

		//returns true once every active channel has halted
		internal bool MarkChannelHalted(int channel)
		{
			bool done = true;
			channelHalted[channel] = true;

			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				if(!channelHalted[i] && Subsystem.ChannelList.SubsystemChannelCounts[i] > 0)
				{
					done = false;
					break;
				}
			}
			return done;
		}

		internal void ProcessBuffers(int targetCount)
		{
			OlBuffer newBuff;

			// In synchronous mode completedBufferCount is not incremented here, so the loop counts
			// the buffers it hands to the dispatcher queue instead.
			int issued = completedBufferCount;
			while(issued < targetCount)
			{
				newBuff = Subsystem.BufferQueue.DequeueBuffer();
				newBuff.channelListOffset = 0;

				if(((AnalogSubsystem)Subsystem).SynchronousBufferDone)
				{
					lock(eventQueue.SyncRoot)
					{
						eventQueue.Enqueue(new BufferDoneEventArgs(newBuff,Subsystem));
						SignalSynchronousWorker();
					}
				}
				else
				{
					completedBufferCount++;
					DispatchBuffer(newBuff);
				}
				issued++;
			}

			// Resyncing every board to completedBufferCount makes the next expected tag follow the
			// drained buffers.
			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
				channelSequence[i] = completedBufferCount;
		}

		internal void ResetIoCompletion()
		{
			ioSampleCount = 0;
			for(int i=0;i<ioCompleted.Length;i++)
				ioCompleted[i] = false;
		}

		internal void HandleBufferDone(object sender,OpenLayers.Base.BufferDoneEventArgs e)
		{
			OpenLayers.Base.OlBuffer buff = e.OlBuffer;

			int index = Subsystem.mDevSubsystems.IndexOf(e.Subsystem);

			// A tag other than the expected one is parked. Example: with the expected tag at 2,
			// tag 3 is stored. When tag 2 arrives, both are queued, the expected tag becomes 4,
			// and dataReady is set twice.
			if(buff.Tag != channelSequence[index])
			{
				pendingBuffers[index].Add(buff.Tag, buff);
				return;
			}

			//next expected buffer number
			channelSequence[index]++;

			channelQueues[index].Enqueue(buff);

			int cnt = 1;
			//check in hash-table for next buffer till end
			while(pendingBuffers[index].ContainsKey(channelSequence[index]) )
			{
				channelQueues[index].Enqueue(pendingBuffers[index][channelSequence[index]]);
				pendingBuffers[index].Remove(channelSequence[index]);
				channelSequence[index]++;

				cnt++;
			}

			// One signal per buffer queued, including buffers released from pendingBuffers.
			while(cnt>0)
			{
				interleavers[index].dataReady.Set();
				cnt--;
			}
		}

		internal void HandleBufferDoneForWorkers(object sender,OpenLayers.Base.BufferDoneEventArgs e)
		{
			OpenLayers.Base.OlBuffer buff = e.OlBuffer;

			int index = Subsystem.mDevSubsystems.IndexOf(e.Subsystem);

			if(buff.Tag != channelSequence[index])
			{
				pendingBuffers[index].Add(buff.Tag, buff);
				return;
			}

			//next expected buffer number
			channelSequence[index]++;

			channelQueues[index].Enqueue(buff);

			int cnt = 1;
			//check in hash-table for next buffer till end
			while(pendingBuffers[index].ContainsKey(channelSequence[index]) )
			{
				channelQueues[index].Enqueue(pendingBuffers[index][channelSequence[index]]);
				pendingBuffers[index].Remove(channelSequence[index]);
				channelSequence[index]++;

				cnt++;
			}

			while(cnt>0)
			{
				// Unlike HandleBufferDone, each wake-up also marks the interleaver to process
				// synchronously.
				interleavers[index].processSynchronously = true;
				interleavers[index].dataReady.Set();
				cnt--;
			}
		}
		#endregion

		#region runtime error call-back
		internal void HandleDriverError(object sender, OpenLayers.Base.DriverRunTimeErrorEventArgs e)
		{
			// Workers stop first. Each board abort is attempted even if another throws
			// OlException; then the driver's error code is raised for the whole subsystem.
			AbortWorkers();

			//enter operational-error call...
			foreach (OpenLayers.Base.SubsystemBase sub in Subsystem.mDevSubsystems)
			{
				try
				{
					sub.Abort();
				}
				catch (OpenLayers.Base.OlException)
				{
				}
			}
			RaiseDriverError((ErrorCode)e.ErrorCode);
		}
		#endregion

		#region Channel done/halted call-backs
		internal void HandleChannelDone(object sender, OpenLayers.Base.GeneralEventArgs e)
		{
			int index = Subsystem.mDevSubsystems.IndexOf(e.Subsystem);

			if(MarkChannelHalted(index))
			{
				// The sequence numbers are read only after pending buffer-done callbacks have run,
				// so the minimum taken below is current.
				WaitForBufferDones();

				int lowest = channelSequence[0];
				for(int i=1;i<Subsystem.Device.NumberOfDevices;i++)
				{
					if(channelSequence[i] < lowest)
						lowest = channelSequence[i];
				}

				// Once completedBufferCount reaches the slowest board's sequence, everything left
				// is flushed. Example: sequences {4,6}, count 4 and three queued buffers give
				// ProcessBuffers(7). In synchronous mode drainComplete is set instead of raising
				// queue-done.
				while(Subsystem.BufferQueue.Queue.GetCount() > 0)
				{
					if(completedBufferCount >= lowest && Subsystem.BufferQueue.Queue.GetCount() > 0)
					{
						AbortWorkers();
						ProcessBuffers(completedBufferCount + Subsystem.BufferQueue.Queue.GetCount());

						if(((AnalogSubsystem)Subsystem).SynchronousBufferDone)
						{
							drainComplete = true;
							return;
						}
						NotifyGeneralEvent();
						return;
					}
				}
			}
		}

		/// <summary>
		/// The boards raise their buffer-done events on the pool as well, so the ones still in
		/// flight are let through before the sequence numbers are read. A board disposed meanwhile
		/// has no streaming engine left to wait for.
		/// </summary>
		private void WaitForBufferDones()
		{
			foreach (OpenLayers.Base.AnalogSubsystem sub in Subsystem.mDevSubsystems)
			{
				StreamController controller;
				// The controller is read again on each pass, so a disposed board, whose controller
				// is null, ends the wait; otherwise the loop polls every millisecond until
				// asyncCookies is empty.
				while ((controller = sub.streamController) != null && controller.asyncCookies.Count > 0)
					Thread.Sleep(1);
			}
		}

		internal void HandleChannelHalted(object sender, OpenLayers.Base.GeneralEventArgs e)
		{
			int index = Subsystem.mDevSubsystems.IndexOf(e.Subsystem);

			if(MarkChannelFinished(index))
			{
				WaitForBufferDones();

				// Buffers are dispatched up to the furthest channel's sequence number. The workers
				// are woken and joined first so they can finish with their buffers.
				int highest = channelSequence[0];
				for(int i=1;i<Subsystem.Device.NumberOfDevices;i++)
				{
					if(channelSequence[i] > highest)
						highest = channelSequence[i];
				}

				SignalWorkers();
				JoinWorkers();
				ProcessBuffers(highest);

				// bufferDoneSignal is set only for a synchronous stop.
				if(!Subsystem.AsynchronousStop)
					((AnalogSubsystem)Subsystem).bufferDoneSignal.Set();

				NotifyGeneralStop();
			}
		}
		#endregion

		#region 'IOComplete' Callbacks on members
		internal void HandleIoComplete(object sender, OpenLayers.Base.IOCompleteEventArgs e)
		{
			// Sample counts add up across boards and reset only in ResetIoCompletion. Example: two
			// active boards reporting 100 and 150 raise one IOComplete with 250 when the second
			// reports.
			ioSampleCount +=e.LastSampleNumber;

			int index = Subsystem.mDevSubsystems.IndexOf(e.Subsystem);

			ioCompleted[index] = true;

			//check if all channels done.
			bool done = true;

			for(int i=0;i<Subsystem.Device.NumberOfDevices;i++)
			{
				if((Subsystem.ChannelList.SubsystemChannelCounts[i] > 0) && !ioCompleted[i])
				{
					done = false;
					break;
				}
			}

			if(done)
			{
				NotifyIoComplete(ioSampleCount);
			}
		}
		#endregion

		#region Call Abort on members
		internal void HandleSubsystemStopped(object sender, OpenLayers.Base.GeneralEventArgs e)
		{
			// Same teardown as the error path, but it ends with NotifyAbort instead of an error
			// event.
			AbortWorkers();

			foreach (OpenLayers.Base.SubsystemBase sub in Subsystem.mDevSubsystems)
			{
				try
				{
					sub.Abort();
				}
				catch (OpenLayers.Base.OlException)
				{
				}
			}
			NotifyAbort();
		}

		internal void HandleSubsystemAborted(object sender, OpenLayers.Base.GeneralEventArgs e)
		{
			// Same teardown, ending with NotifyDone.
			AbortWorkers();

			foreach (OpenLayers.Base.SubsystemBase sub in Subsystem.mDevSubsystems)
			{
				try
				{
					sub.Abort();
				}
				catch (OpenLayers.Base.OlException)
				{
				}
			}
			NotifyDone();
		}
		#endregion

		#region Call-backs with respect to generating event
		internal void RaiseDriverError(ErrorCode ec)
		{
			DriverRunTimeErrorEventArgs e = new DriverRunTimeErrorEventArgs(new OlError((int)ec),Subsystem);
			// Each Begin call in this region is paired with a callback that calls the matching End
			// method on the hub to complete the asynchronous raise.
			DriverEvents.BeginDriverRunTimeError(e, new AsyncCallback(CompleteDriverError), null);
		}

		internal void CompleteDriverError(IAsyncResult ar)
		{
			DriverEvents.EndDriverRunTimeError(ar);
		}

		internal void DispatchBuffer(BufferDoneEventArgs e)
		{
			// Raises the prebuilt args directly through RaiseBufferDone, not through a Begin/End
			// pair.
			DriverEvents.RaiseBufferDone(e);
		}

		internal void DispatchBuffer(OlBuffer olBuffer)
		{
			// Workers are woken before the event is raised, so they keep consuming while handlers
			// run.
			SignalWorkers();

			BufferDoneEventArgs ea = new BufferDoneEventArgs(olBuffer,Subsystem);
			DriverEvents.BeginBufferDone(ea, new AsyncCallback(CompleteDispatchBuffer), null);
		}

		internal void CompleteDispatchBuffer(IAsyncResult ar)
		{
			DriverEvents.EndBufferDone(ar);
		}

		internal void DispatchBufferDirect(OlBuffer olBuffer)
		{
			SignalWorkers();

			BufferDoneEventArgs ea = new BufferDoneEventArgs(olBuffer,Subsystem);
			// Same as DispatchBuffer but raised as a pre-trigger buffer-done event.
			DriverEvents.BeginPreTriggerBufferDone(ea, new AsyncCallback(CompleteDispatchBufferDirect), null);
		}

		internal void CompleteDispatchBufferDirect(IAsyncResult ar)
		{
			DriverEvents.EndPreTriggerBufferDone(ar);
		}

		internal void NotifyGeneralEvent()
		{
			AbortWorkers();

			// doneRaised limits queue-done to one raise per StartWorkers run; only StartWorkers
			// resets it.
			if(!doneRaised)
			{
				doneRaised = true;
				GeneralEventArgs e = new GeneralEventArgs(Subsystem);
				DriverEvents.BeginQueueDone(e, new AsyncCallback(CompleteNotifyGeneralEvent), null);
			}
		}

		internal void CompleteNotifyGeneralEvent(IAsyncResult ar)
		{
			DriverEvents.EndQueueDone(ar);
		}

		internal void NotifyGeneralStop()
		{
			GeneralEventArgs e = new GeneralEventArgs(Subsystem);
			DriverEvents.BeginQueueStopped(e, new AsyncCallback(CompleteNotifyGeneralStop), null);
		}

		internal void CompleteNotifyGeneralStop(IAsyncResult ar)
		{
			DriverEvents.EndQueueStopped(ar);
		}

		internal void NotifyAbort()
		{
			GeneralEventArgs e = new GeneralEventArgs(Subsystem);
			DriverEvents.BeginGeneralFailure(e, new AsyncCallback(CompleteNotifyAbort), null);
		}

		internal void CompleteNotifyAbort(IAsyncResult ar)
		{
			DriverEvents.EndGeneralFailure(ar);
		}

		internal void NotifyDone()
		{
			GeneralEventArgs e = new GeneralEventArgs(Subsystem);
			DriverEvents.BeginDeviceRemoved(e, new AsyncCallback(CompleteNotifyDone), null);
		}

		internal void CompleteNotifyDone(IAsyncResult ar)
		{
			DriverEvents.EndDeviceRemoved(ar);
		}

		internal void NotifyIoComplete(int dataBytes)
		{
			// The accumulated sample total from HandleIoComplete is passed as dataBytes.
			IOCompleteEventArgs e = new IOCompleteEventArgs(dataBytes,Subsystem);
			DriverEvents.BeginIOComplete(e, new AsyncCallback(CompleteIoComplete), null);
		}

		internal void CompleteIoComplete(IAsyncResult ar)
		{
			DriverEvents.EndIOComplete(ar);
		}
		#endregion
	}
}
