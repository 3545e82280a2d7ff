using System;
using System.Collections;
using System.Collections.Generic;
using Acquisition;

namespace OpenLayers.Base {
  /// <summary>
  /// This class stores all buffers that are queued by an AnalogSubsystem and
  /// that have not been played back yet.
  /// </summary>
  public class BufferQueue {

    #region Private Vars

    SynchronizedQueue mQueue;
    int mWriteOffset;
    int mIdleBufferCount;
    SubsystemBase mOwner;

    private static Logger mLog = new Logger(StringTable.ReadString(3130));
    #endregion
    
    #region Public Properties

    /// <summary>
    /// The number of queued buffers
    /// </summary>
    public int QueuedCount { get { return mQueue.GetCount(); } }

    /// <summary>
    /// The number of buffers that are currently in the process of playback,
    /// running on a subsystem.
    /// </summary>
    public int InProcessCount { get { return mOwner.streamController.mInProcessCount; } }
    #endregion
    
    #region Public Methods

    /// <summary>
    /// Enqueues a buffer at the end of the queue.
    /// </summary>
    /// <param name="inBuffer">The buffer to enqueue</param>
    public void QueueBuffer(OlBuffer inBuffer) {
        mLog.BeginScope(StringTable.ReadString(3083));

      OlError lError = new OlError( ErrorCode.NoError );

      if ( inBuffer == null ) {
        throw new ArgumentNullException( StringTable.ReadString(3106) );
      }

      //test whether the queue owner supports buffering
      if ( !mOwner.SupportsBuffering ) {
        lError.Code = ErrorCode.NotSupported;
        mLog.WriteLineIfEnabled( OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612) );
        throw new OlException( lError, mOwner );
      }
      //test the state of the buffer
      if ( inBuffer.State == OlBuffer.BufferState.Released ) {
        lError.Code = ErrorCode.BufferNotAllocated;
        mLog.WriteLineIfEnabled( OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612) );
        throw new OlException( lError, mOwner );
      } else if ( inBuffer.State == OlBuffer.BufferState.Queued ) {
        lError.Code = ErrorCode.BufferAlreadyQueued;
        mLog.WriteLineIfEnabled( OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612) );
        throw new OlException( lError, mOwner );
      } else if ( inBuffer.State == OlBuffer.BufferState.InProcess ) {
        lError.Code = ErrorCode.BufferInProcess;
        mLog.WriteLineIfEnabled( OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612) );
        throw new OlException( lError, mOwner );
      }
      //test whether the buffer properties are compatible with the owner
      if ( !inBuffer.IsCompatible( (AnalogSubsystem)(object)mOwner ) ) {
        lError.Code = ErrorCode.SubsystemIncompatible;
        mLog.WriteLineIfEnabled( OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612) );
        throw new OlException( lError, mOwner );
      }
      //test whether the size of the buffer is compatible with the fifo size
      int lFifoSizeInBytes;
      if ( mOwner.SubsystemType == SubsystemType.AnalogInput ) {
        // FifoSize is multiplied by 1024 and compared directly against the buffer's sample count;
        // this size check applies only to input subsystems.
        lFifoSizeInBytes = mOwner.FifoSize*1024;
        if ( inBuffer.BufferSizeInSamples > lFifoSizeInBytes  ) {
          lError.Code = ErrorCode.InvalidBufferSize;
          mLog.WriteLineIfEnabled( OpenLayers.ZenreLia.LoggerLevel.Error, StringTable.ReadString(2612) );
          lError.AppendDetail = inBuffer.BufferSizeInSamples.ToString()+StringTable.ReadString(3123)+lFifoSizeInBytes.ToString();
          throw new OlException( lError, mOwner );
        }
      }
      //calculate the correct offset
      inBuffer.listOffset = mWriteOffset;
      // An empty channel list counts as one channel so the modulo never divides by zero; every
      // offset is then 0.
      int lChCount = mOwner.ChannelList.Count == 0 ? 1 : mOwner.ChannelList.Count;
      // The offset is the channel index, within the channel list, where this buffer's first sample
      // lands; each buffer advances it by its sample count modulo the channel count. Example: 3
      // channels, offset 0, 1000 samples gives next offset 1.
      mWriteOffset = ( mWriteOffset + inBuffer.BufferSizeInSamples ) % lChCount;
      //enqueue the buffer
      try {
        mQueue.Enqueue( inBuffer );
      } catch ( Exception ) {
        throw;
      }

      // The state changes only after a successful enqueue, so a failed enqueue leaves the buffer
      // in its prior state.
      inBuffer.CurrentState = OlBuffer.BufferState.Queued;
        mLog.EndScope(StringTable.ReadString(3083));
    }
    
    /// <summary>
    /// Removes the first enqueued buffer from the BufferQueue for playback
    /// and returns it.
    /// <br>Note: When this function is called the playback position is not affected!</br>
    /// </summary>
    /// <returns>The first enqueued buffer</returns>
    public OlBuffer DequeueBuffer( ) {
      // Throws instead of returning null on an empty queue.
      if ( mQueue.GetCount() == 0 ) {
        OlError lError = new OlError( ErrorCode.NoQueuedBuffers );
        throw new OlException( lError, mOwner );
      }

      OlBuffer lBuffer = (OlBuffer)mQueue.Dequeue();
      // Marks the buffer Idle so it passes QueueBuffer's state checks and can be queued again.
      lBuffer.CurrentState = OlBuffer.BufferState.Idle;
      return lBuffer;
    }
    
    /// <summary>
    /// Deallocates all queued buffers that have not played yet.
    /// </summary>
    public void FreeAllQueuedBuffers() {
        while (mQueue.GetCount() > 0)
        {
            OlBuffer b = DequeueBuffer();
            if (b != null)
                b.Dispose();
        }
       
      // An empty queue restarts the channel sequence, so the next queued buffer gets offset 0.
      mWriteOffset = 0;
    }
    #endregion
    
    #region Private Methods

    internal BufferQueue( SubsystemBase inOwner ) {
      mOwner = inOwner;
      mWriteOffset = 0;
      mQueue = new SynchronizedQueue();
    }

    /// <summary>
    /// Correct the buffer offsets after a changed channel list. This funtion is called
    /// when the channel list is changed.
    /// </summary>
    internal void RecalculateOffsets() {
      // Holds the lock so offsets are rebuilt from a consistent start; the walk repeats the
      // QueueBuffer arithmetic in queue order, which must stay identical to it.
      lock ( this ) {
        mWriteOffset = 0;
        int lChCount = mOwner.ChannelList.Count == 0 ? 1 : mOwner.ChannelList.Count;
        //calculate the correct offset
        IEnumerator lEnum = mQueue.GetEnumerator();
        while ( lEnum.MoveNext() ) {
          OlBuffer lBuffer = (OlBuffer)lEnum.Current;
          lBuffer.listOffset = mWriteOffset;
          mWriteOffset = ( mWriteOffset + lBuffer.BufferSizeInSamples ) % lChCount;
        }
      }
    }

    /// <summary>
    /// Puts every queued buffer back to the state QueueBuffer gave it: Queued, with its offset
    /// counted again from channel-list entry 0, as a new run starts there.
    /// </summary>
    internal void SetQueuedBuffersToInitialState() {
      lock ( this ) {
        IEnumerator lEnum = mQueue.GetEnumerator();
        while ( lEnum.MoveNext() ) {
          ( (OlBuffer)lEnum.Current ).CurrentState = OlBuffer.BufferState.Queued;
        }
      }
      RecalculateOffsets();
    }

    #endregion

    #region Internal properties

    internal SynchronizedQueue Buffers { get { return mQueue; } }

    internal int IdleBufferCount {
      get { return mIdleBufferCount; }
      set { mIdleBufferCount = value; }
    }

    internal int WritePosition {
      get { return mWriteOffset; }
      // Setting this moves the start channel for the next queued buffer without touching offsets
      // already assigned.
      set { mWriteOffset = value; }
    }

    #endregion
  }
}
