using System;
using Acquisition;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// The BufferQueue is used to process device buffers. This class has methods for queueing 
	/// and unqueueing buffers.
	/// <para>Each queued buffer is split into child buffers, which are queued on the subsystems of the device.</para>
	/// </summary>
	public class BufferQueue
	{
		/// <summary>
		/// Tag value given to every child buffer queued by the next AllocateAndQueue call;
		/// incremented once per parent buffer queued, so children of one parent share a tag.
		/// </summary>
		internal int QueueSequence;
		private SynchronizedQueue mBufferQueue;
		private SubsystemBase mDevSubsystem;

		/// <summary>
		/// The queue belongs to one device subsystem and forwards child buffers to the queues of
		/// that device's subsystems (mDevSubsystems).
		/// </summary>
		internal BufferQueue(SubsystemBase pDevSubsystem)
		{
			mDevSubsystem = pDevSubsystem;
			mBufferQueue = new SynchronizedQueue();
			QueueSequence = 0;
		}

		private static Logger mLogger = new Logger(StringTable.ReadString(3130));
		
		/// <summary>
		/// Returns the total number of buffers waiting to be processed.
		/// </summary>
		public int QueuedCount
		{
			get
			{
				// Parent buffers stay in mBufferQueue while their children are processed, so the
				// in-process count is subtracted to give only the waiting ones. If no subsystem
				// reports work in process, this is the full count.
				return mBufferQueue.GetCount() - InProcessCount;
			}
		}
		/// <summary>
		/// Returns the number of buffers that are currently in process.
		/// </summary>
		public int InProcessCount
		{
			get
			{
				// Reports the largest in-process count of any subsystem, not the sum. A parent
				// counts as in process while any of its children is, so the busiest subsystem sets
				// the figure.
				int inProcessCountMax = 0;
				try
				{
					foreach (OpenLayers.Base.SubsystemBase currSubsystem in mDevSubsystem.mDevSubsystems)
					{
						if (currSubsystem.BufferQueue.InProcessCount > inProcessCountMax)
						{
							inProcessCountMax = currSubsystem.BufferQueue.InProcessCount;
						}
					}
				}
				catch (OpenLayers.Base.OlException olEx)
				{
					// Rewraps the subsystem error with this subsystem so callers see the error
					// against the object they called.
					throw new OlException(new OlError((ErrorCode)olEx.ErrorCode), mDevSubsystem);
				}
				return inProcessCountMax;
			}
		}
		/// <summary>
		/// Queues a buffer. This action will queue all children buffers on the subsystems of the device.
		/// <remarks>Buffers may not be put on the queue if they are already queued or in process.</remarks>
		/// </summary>
		/// <param name="inBuffer">Buffer to queue.</param>
		public void QueueBuffer(OlBuffer inBuffer)
		{
			mLogger.BeginScope(StringTable.ReadString(3083));

			OlError olError = new OlError(ErrorCode.NoError);

			// if the input buffer is not allocated
			if (inBuffer == null)
			{
				// throw error
				throw new ArgumentNullException(StringTable.ReadString(3106));
			}

			// if the subsystem doesn't support buffering, then we can't queue
			if (!mDevSubsystem.SupportsBuffering)
			{
				// throw error
				olError.Code = ErrorCode.NotSupported;
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
				throw new OlException(olError , mDevSubsystem);
			}

			// if the buffer is not allocated, then we can't queue
			if (inBuffer.State == OlBuffer.BufferState.Released)
			{
				// throw error
				olError.Code = ErrorCode.BufferNotAllocated;
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
				throw new OlException(olError , mDevSubsystem);
			}

			// if the buffer is already queued, then we can't queue
			if (inBuffer.State == OlBuffer.BufferState.Queued)
			{
				// throw error
				olError.Code = ErrorCode.BufferAlreadyQueued;
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
				throw new OlException(olError , mDevSubsystem);
			}

			// if we are in the middle of reading/writing the buffer, we can't queue
			if (inBuffer.State == OlBuffer.BufferState.InProcess)
			{
				// throw error
				olError.Code = ErrorCode.BufferInProcess;
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
				throw new OlException(olError , mDevSubsystem);
			}

			// if the buffer contains children that are queued or in process, then it can't be queued.
			if (!inBuffer.IsCompatible((AnalogSubsystem)(object)mDevSubsystem))
			{
				// throw error
				olError.Code = ErrorCode.SubsystemIncompatible;
				mLogger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612));
				throw new OlException(olError , mDevSubsystem);
			}

			try
			{                
				// Resets the index so that reading starts at the first sample of the buffer.
				if (mDevSubsystem.SubsystemType == SubsystemType.AnalogInput)
				{
					// each analog input buffer needs to start at index 0, eventhough OpenLayers keeps 
					// track of its own index
					inBuffer.ValidSampleCount = 0;
				}

				// Clears the dirty flag of every child slot before the children are (re)allocated
				// and queued below.
				for (int index = 0; (long)index < mDevSubsystem.Device.NumberOfDevices; index++)
				{
					inBuffer.MarkSegmentCompleted(index, false);
				}

				// Children are queued on the subsystems before the parent joins this queue. If a
				// child fails to queue, the parent is not enqueued, and children already queued by
				// the loop are taken back.
				AllocateAndQueue(inBuffer);

				mBufferQueue.Enqueue(inBuffer);
				// AllocateAndQueue has already set the state to Queued; setting it again keeps the
				// state right after the enqueue.
				inBuffer.InternalState = OlBuffer.BufferState.Queued;
			}
			catch (Exception ex)
			{
				// Rethrowing with "throw ex" resets the stack trace to this point, and EndScope
				// below is skipped on every error path.
				throw ex;
			}

			mLogger.EndScope(StringTable.ReadString(3083));
		}
		/// <summary>
		/// Returns the first buffer in the queue that is ready to be processed.
		/// </summary>
		/// <returns>First buffer in the queue that is ready to be processed.</returns>
		public OlBuffer DequeueBuffer()
		{
			OlError olError;

			// An empty queue is an error here, not a null return.
			if (mBufferQueue.GetCount() == 0)
			{
				olError = new OlError(ErrorCode.NoQueuedBuffers);
				throw new OlException(olError, mDevSubsystem);
			}

			OlBuffer retBuffer = (OlBuffer)(mBufferQueue.Dequeue());
			retBuffer.InternalState = OlBuffer.BufferState.Idle;

			// Go through the children buffers and remove them.
			for (int i = 0; (long)i  < mDevSubsystem.Device.NumberOfDevices; i++)
			{
				if (retBuffer.buffers[i] != null && retBuffer.buffers[i].State == OpenLayers.Base.OlBuffer.BufferState.Queued)
				{
					try
					{
						OpenLayers.Base.SubsystemBase currSubsystem = (OpenLayers.Base.SubsystemBase)mDevSubsystem.mDevSubsystems[i];
						// The child dequeued from a subsystem replaces the one in the slot. Since
						// each subsystem queue is FIFO, it is the child queued with this parent
						// only if the queues were kept in step.
						retBuffer.buffers[i] = currSubsystem.BufferQueue.DequeueBuffer();
					}
					catch (OpenLayers.Base.OlException olEx)
					{
						throw new OlException(new OlError((ErrorCode)olEx.ErrorCode));
					}
				}
			}
			return retBuffer;
		}
		/// <summary>
		/// Removes all queued buffers. The buffers queued on the subsystems are freed first, then 
		/// the buffers of this queue are dequeued and disposed.
		/// </summary>
		public void FreeAllQueuedBuffers()
		{
			try
			{
				// Subsystem queues are emptied first. Their children are no longer Queued when the
				// parents are dequeued below, so DequeueBuffer does not try to pull them again.
				foreach (OpenLayers.Base.SubsystemBase currSubsystem in mDevSubsystem.mDevSubsystems)
				{
					currSubsystem.BufferQueue.FreeAllQueuedBuffers();
				}
			}
			catch (OpenLayers.Base.OlException olEx)
			{
				throw new OlException(new OlError((ErrorCode)olEx.ErrorCode));
			}

			while (mBufferQueue.GetCount() > 0)
			{
				// Draining through DequeueBuffer also sets each parent's state back to Idle before
				// it is disposed.
				OlBuffer currBuffer = DequeueBuffer();
				if (currBuffer != null)
				{
					currBuffer.Dispose();
				}
			}
		}

		/// <summary>
		/// Appends child buffers to a parent buffer in order to use the ChannelList GCL feature.
		/// </summary>
		/// <param name="inBuffer">Parent buffer whose child buffers are allocated and queued.</param>
		internal void AllocateAndQueue(OlBuffer inBuffer)
		{
			// Set and (re)allocate buffer for each subsystem in list
			// add buffers for subsystems that need it
			for (int index = 0; (long)index < mDevSubsystem.Device.NumberOfDevices; index++)
			{
				try
				{
					OpenLayers.Base.AnalogSubsystem currSubsystem = (OpenLayers.Base.AnalogSubsystem)mDevSubsystem.mDevSubsystems[index];

					int childBufferSize = 0;
					// An empty channel list gives every child size 0, so no child is queued and
					// only the parent is marked Queued.
					if (mDevSubsystem.ChannelList.Count > 0)
					{
						// Each channel in the list gets an equal share of samples, multiplied by
						// the number of entries this subsystem holds. The division is integer:
						// 1000 samples and 3 channels give 333 per channel, so a subsystem with 2
						// entries gets 666 and 1 sample is dropped.
						childBufferSize = ((inBuffer.BufferSizeInSamples / mDevSubsystem.ChannelList.Count) * mDevSubsystem.ChannelList.SubsystemChannelCounts[index]);
					}

					if (childBufferSize > 0)
					{
						// if the subsystem is not in the list, add it
						if (inBuffer.buffers[index] == null)
						{
							// A new child is created only for an empty slot. Existing children are
							// reused, and only resized in the next step.
							inBuffer.buffers[index] = new OpenLayers.Base.OlBuffer((int)childBufferSize, currSubsystem);
						}

						// A reused child is reallocated when it was released or when the channel
						// list changed its share of samples.
						if (inBuffer.buffers[index].State == OpenLayers.Base.OlBuffer.BufferState.Released || inBuffer.buffers[index].BufferSizeInSamples != childBufferSize)
						{
							bool bChanged = inBuffer.buffers[index].Reallocate(childBufferSize);
						}

						// set the tags
						inBuffer.buffers[index].Tag = QueueSequence;

						currSubsystem.BufferQueue.QueueBuffer(inBuffer.buffers[index]);
					}
				}
				catch (OpenLayers.Base.OlException olEx)
				{
					// Children queued earlier in this loop are taken back out of their subsystem
					// queues when a later subsystem fails, so the queues stay in step.
					for (int prior = 0; prior < index; prior++)
					{
						OpenLayers.Base.OlBuffer child = inBuffer.buffers[prior];
						if (child != null && child.State == OpenLayers.Base.OlBuffer.BufferState.Queued)
						{
							OpenLayers.Base.BufferQueue childQueue = ((OpenLayers.Base.SubsystemBase)mDevSubsystem.mDevSubsystems[prior]).BufferQueue;
							lock (childQueue.Buffers.SyncRoot)
							{
								object[] kept = childQueue.Buffers.ToArray();
								childQueue.Buffers.Clear();
								foreach (object queued in kept)
								{
									if (queued != child)
										childQueue.Buffers.Enqueue(queued);
								}
							}
							childQueue.WritePosition = child.listOffset;
							child.CurrentState = OpenLayers.Base.OlBuffer.BufferState.Idle;
						}
					}
					throw new OlException(new OlError((ErrorCode)olEx.ErrorCode), mDevSubsystem);
				}
			}
			// Output samples are written to the parent buffer, so every queue copies them to the
			// boards' buffers.
			if (mDevSubsystem.SubsystemType == SubsystemType.AnalogOutput)
			{
				inBuffer.DeinterleaveToChannels();
			}
			inBuffer.InternalState = OlBuffer.BufferState.Queued;
			QueueSequence++;
		}

		internal SynchronizedQueue Queue
		{
			get
			{
				return mBufferQueue;
			}
		}
	}
}
