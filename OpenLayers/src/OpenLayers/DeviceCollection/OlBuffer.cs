/*
 * Manages one block of unmanaged memory that holds interleaved analog samples for an
 * AnalogSubsystem, with each sample 2 or 4 bytes wide depending on the subsystem resolution.
 * Methods that act on the whole buffer read and write that block directly through pointers, after
 * checking that it is allocated, holds valid samples, has the right sample width and is not in
 * process. Channel-specific getters do not touch the block: they map the channel to a card index
 * and forward to that card's OpenLayers.Base.OlBuffer in buffers, rewrapping any base exception.
 * DeinterleaveToChannels fills those per-card buffers from the interleaved block, and
 * MarkSegmentCompleted tracks under a lock which cards have finished. Reallocation and managed
 * disposal are refused while the state is Queued or InProcess.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using OpenLayers.ZenreLia;
using Acquisition;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Summary description for OlBuffer.
	/// </summary>
	public class OlBuffer : IDisposable
	{
		#region internal declaration section

		/// <summary>
		/// Checked by Dispose(bool) before anything is released; Reallocate sets it back to false
		/// after allocating a new block.
		/// </summary>
		protected Boolean disposed;
    
		private int	sampleSize;	// size of each data described in byte (16bit = 2byte)
		/// <summary>
		/// Count of samples in the block that hold data. Zero makes the raw, volt and sensor
		/// getters throw NoValidSamples. FreeBuffer resets it to zero, and Reallocate sets it to
		/// the full sample count only for analog output.
		/// </summary>
		private int validSamples;
		/// <summary>
		/// Unmanaged block from Marshal.AllocHGlobal, or IntPtr.Zero when nothing is allocated.
		/// Every pointer-based method checks for zero before dereferencing.
		/// </summary>
		private IntPtr data;
		private int bufferSize;			// total size of buffer in byte
		/// <summary>
		/// Queued and InProcess block Reallocate and Dispose(true). InProcess also blocks every raw
		/// read and write in this class.
		/// </summary>
		private BufferState	bufferState;
		/// <summary>
		/// Derived in Construct from resolution and encoding, and exposed as RawDataFormat.
		/// </summary>
		private ChannelDataType		sampleFormat;
	
		private int tag;
		/// <summary>
		/// Encoding, voltageMin, voltageMax and resolution are copied from the subsystem at
		/// construction and compared by IsCompatible.
		/// </summary>
		private Encoding encoding;
		private double	voltageMin;
		private double	voltageMax;
		private int resolution;

		/// <summary>
		/// This class sets it to zero in Construct and otherwise reads it only for the
		/// ChannelListOffset property and log output.
		/// </summary>
		internal	int	channelListOffset;
		private AnalogSubsystem parent;
		/// <summary>
		/// One slot per device, indexed by the card index that the forwarding methods take from
		/// mChannelSubsystemChannel. Construct creates the array with every slot null, so a slot
		/// must be filled before channel data is forwarded to it. Dispose skips null slots.
		/// </summary>
		internal OpenLayers.Base.OlBuffer[] buffers;
		internal ChannelList channels;

		/// <summary>
		/// One completion flag per device. MarkSegmentCompleted locks on this array while it writes
		/// and scans the flags.
		/// </summary>
		private bool[] channelOffsetAssigned;

    /// <summary>
    /// A single error object reused by each failing check in this instance. Its Code is overwritten
    /// just before each throw.
    /// </summary>
    private OlError lastError = new OlError(ErrorCode.NoError);

		#endregion

		#region init data

		/// <summary>
    /// Creates a new buffer object.
    /// </summary>
    /// <param name="inNumSamples">Total size (number of samples) of the buffer.</param>
    /// <param name="inSubsystem">Subsystem with which the created buffer will be associated.</param>
    public OlBuffer(Int32 inNumSamples, AnalogSubsystem inSubsystem)
		{
      // Rejects zero or negative sizes here because Reallocate does not check its argument.
      if (inNumSamples <= 0) //invalid buffer size received
        throw new System.ArgumentException(StringTable.ReadString(2948), StringTable.ReadString(3029));

			Construct(inNumSamples, inSubsystem);
		}

    /// <summary>
    /// Static, so all buffer instances share one logger.
    /// </summary>
    static Logger log = new Logger(StringTable.ReadString(3054));
    
		/// <summary>
		/// The order matters: parent and sampleSize must be set before Reallocate runs, because
		/// Reallocate reads parent.SubsystemType and computes bufferSize from sampleSize.
		/// </summary>
		private void Construct(int inNumSamples, AnalogSubsystem inSubsystem)
		{
			parent					= inSubsystem;
			voltageMin				= inSubsystem.LowVolts;
			voltageMax				= inSubsystem.HighVolts;
			channels				= inSubsystem.ChannelList;
			encoding				= inSubsystem.Encoding;
			resolution				= inSubsystem.Resolution;

			// A resolution of 16 bits or less gives a 16-bit format, unsigned for binary encoding
			// and signed otherwise. A higher resolution always gives Int32, whatever the encoding.
			if (resolution <= 16)
			{
				if (encoding == Encoding.Binary)
					sampleFormat = ChannelDataType.Uint16;
				else
					sampleFormat = ChannelDataType.Int16;
			}
			else
			{
				sampleFormat = ChannelDataType.Int32;
			}

			// For example, a 16-bit resolution gives 2 bytes per sample and a 24-bit resolution
			// gives 4, so 1000 samples take 2000 or 4000 bytes.
			sampleSize				= (resolution <= 16) ? 2 : 4;
			// The state starts as Released so that the in-use check in Reallocate passes on first
			// allocation.
			bufferState				= BufferState.Released;
			channelListOffset		= 0;

			// Reallocate returns true in every path that completes; a failure reaches the caller
			// as an exception instead.
			bool ret = Reallocate(inNumSamples);

			// Both arrays are sized from the parent's device count, which MarkSegmentCompleted and
			// DeinterleaveToChannels also loop over.
			buffers		= new OpenLayers.Base.OlBuffer[parent.Device.NumberOfDevices];
			channelOffsetAssigned	= new bool[parent.Device.NumberOfDevices];
		}

		/// <summary>
		/// The finalizer path skips the in-use check but still frees the unmanaged block.
		/// </summary>
		~OlBuffer()
		{
			Dispose(false);
		}

		#endregion

		#region reallocate
		/// <summary>
		/// Changes the allocated size of this buffer object.
		/// </summary>
		/// <param name="inNumSamples">New size of the buffer in number of samples.</param>
		public bool Reallocate(int inNumSamples)
		{
			// The memory may still be written by the device in these states, so freeing it is
			// refused.
			if (bufferState == BufferState.Queued ||
				bufferState == BufferState.InProcess)
			{
				lastError.Code		= ErrorCode.BufferInUse;
				lastError.PrependMessage = StringTable.ReadString(1804);
				throw new OlException(lastError);
			}

			// Frees the old block and zeroes validSamples. It does nothing if no block exists.
			FreeBuffer();

			// Size in bytes: 512 samples at 4 bytes each gives 2048.
			bufferSize				= inNumSamples * sampleSize;
			validSamples			= 0;
			data					= IntPtr.Zero;
			// The state stays Released if AllocateBuffer throws, because only its success path
			// sets Idle.
			bufferState				= BufferState.Released;

			AllocateBuffer(bufferSize);

			// Output buffers count every sample as valid so the whole-buffer PutDataAsRaw
			// overloads, which require validSamples above zero, accept data. Input buffers keep
			// zero until ValidSampleCount is set.
			if(parent.SubsystemType == SubsystemType.AnalogOutput)
				validSamples = inNumSamples;

			// Clears the flag so a later Dispose frees this new block.
			this.disposed			= false;

			return true;
		}
		#endregion

		#region Dispose
		
		// I M P L E M E N T   :   I D I S P O S A B L E

		public void Dispose()
		{
			// Managed disposal: runs the in-use check before freeing.
			Dispose(true);
		}

		/// <summary>
		/// With disposing true, throws if the buffer is Queued or InProcess. Both paths then free
		/// the block and dispose each per-card buffer that is neither queued nor in process.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			log.BeginScope(StringTable.ReadString(1871));
			if(!disposed) 
			{
				if (disposing)
				{
					if (bufferState == BufferState.Queued || bufferState == BufferState.InProcess)
					{
						lastError.Code = ErrorCode.BufferInUse;
						lastError.PrependMessage = StringTable.ReadString(1886);
						throw new OlException(lastError);
					}
				}

				FreeBuffer();
				bufferState = BufferState.Released;

				try
				{
					if (buffers != null)
					{
						// Per-card buffers that are still queued or in process are left
						// undisposed.
						foreach (OpenLayers.Base.OlBuffer buffer in buffers)
						{
							if (buffer != null)
							{
								if (buffer.State != OpenLayers.Base.OlBuffer.BufferState.Queued &&
									buffer.State != OpenLayers.Base.OlBuffer.BufferState.InProcess)
								{
										buffer.Dispose();
								}
							}
						}
					}
				}
				catch (OpenLayers.Base.OlException ole)
				{
					// The base error code is cast numerically into this layer's ErrorCode and
					// thrown again as this layer's exception.
					throw new OlException(new OlError((ErrorCode)ole.ErrorCode));
				}
			}

			// Reached only when no exception was thrown above.
			log.EndScope(StringTable.ReadString(1871));
		}
		#endregion

		#region get data
		/// <summary>
		/// Extracts the channel-specific voltage data as a series of raw bytes.
		/// </summary>
		/// <param name="channel">Channel description which indicates the desired channel data.</param>
		/// <param name="scale">Sampling rate.</param>
		/// <returns>Specific channel data as bytes.</returns>
		public byte[] GetDataAsVoltsByte(ChannelListEntry channel, int scale)
		{
			try
			{
				// Routing used by every channel-specific getter: the physical channel number
				// selects an mChannelSubsystemChannel entry whose mSubsystem is the card index.
				// The channel's ListPosition selects the matching base entry, and the call is
				// forwarded to that card's buffer.
				int	cardIndex			= parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel = 
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsVoltsByte(baseChannel, scale);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Extracts the buffer data as raw bytes.
		/// </summary>
		/// <returns>Unscaled, bytes retrieved from this buffer.</returns>
		public byte[] GetDataAsRawByte()
		{
			log.BeginScope(StringTable.ReadString(2163));
			// Each precondition throws a different ErrorCode: no block, no valid samples, then
			// buffer in process.
			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                  lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			// Copies the whole allocation, bufferSize bytes, whatever validSamples is; 1000
			// two-byte samples give 2000 bytes.
			byte[] buf				= new byte[bufferSize];

			Marshal.Copy(data, buf, 0, bufferSize);

			log.EndScope(StringTable.ReadString(2196));

			return buf;
		}

		/// <summary>
		/// Extracts the channel-specific data as raw bytes.
		/// </summary>
		/// <param name="channel">Channel description which indicates the desired channel data.</param>
		/// <returns>Specific channel data as raw bytes</returns>
		public byte[] GetDataAsRawByte(ChannelListEntry channel)
		{
			log.BeginScope(StringTable.ReadString(2231));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsRawByte(baseChannel);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Extracts the buffer data as an array of unsigned 16-bit values.
		/// </summary>
		/// <returns>Unscaled, 16-bit values retrieved from this buffer.</returns>
		[CLSCompliant(false)]
		public ushort[] GetDataAsRawUInt16()
		{
			log.BeginScope(StringTable.ReadString(2266));
			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			// The 16-bit view needs 2-byte samples. A 4-byte buffer throws DataWidthMismatch.
			if (sampleSize > 2)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			// Only the first validSamples values are copied.
			ushort[] buf			= new ushort[validSamples];

			unsafe
			{
				// Uses the same bits as GetDataAsRawInt16 but reads them unsigned: a stored 0xFFFF
				// comes out as 65535 here and as -1 there.
				ushort *pb		= (ushort*)data.ToPointer();
				for (int i = 0; i < validSamples; i++)
					buf[i]				= pb[i];
			}

			log.EndScope(StringTable.ReadString(2266));
			return buf;
		}

		/// <summary>
		/// Extracts the buffer data as an array of signed 16-bit values.
		/// </summary>
		/// <returns>Unscaled, 16-bit values retrieved from this buffer.</returns>
		public short[] GetDataAsRawInt16()
		{
			log.BeginScope(StringTable.ReadString(2305));
			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			if (sampleSize > 2)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			short[] buf			= new short[validSamples];

			unsafe
			{
				short *pb		= (short*)data.ToPointer();
				for (int i = 0; i < validSamples; i++)
					buf[i]				= pb[i];
			}

			log.EndScope(StringTable.ReadString(2266));

			return buf;
		}

		
		/// <summary>
		/// Extracts the buffer data as an array of unsigned 32-bit values.
		/// </summary>
		/// <returns>Unscaled, unsigned 32-bit values retrieved from this buffer.</returns>
		[CLSCompliant(false)]
		public uint[]	GetDataAsRawUInt32()
		{
			log.BeginScope(StringTable.ReadString(2231));
			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			// The 32-bit view needs 4-byte samples, so a 2-byte buffer throws DataWidthMismatch.
			if (sampleSize < 4)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			uint[] buf				= new uint[validSamples];

			unsafe
			{
				// Copies the first validSamples 4-byte slots without converting them.
				uint *pb		= (uint*)data.ToPointer();
				for (int i = 0; i < validSamples; i++)
					buf[i]				= pb[i];
			}

			log.EndScope(StringTable.ReadString(2231));

			return buf;
		}

		/// <summary>
		/// Extracts the channel-specific data from an array of unsigned 32-bit values.
		/// </summary>
		/// <param name="channel">Channel description which indicates the desired channel data</param>
		/// <returns> Specific channel data as an array of unsigned 32-bit values</returns>
		[CLSCompliant(false)]
		public uint[] GetDataAsRawUInt32(ChannelListEntry channel)
		{
			log.BeginScope(StringTable.ReadString(2231));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsRawUInt32(baseChannel);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Extracts the channel-specific data from an array of unsigned 16-bit values.
		/// </summary>
		/// <param name="channel">Channel description which indicates the desired channel data</param>
		/// <returns> Specific channel data as an array of value types with 16 unsigned bits</returns>
		[CLSCompliant(false)]
		public ushort[] GetDataAsRawUInt16(ChannelListEntry channel)
		{
			log.BeginScope(StringTable.ReadString(2231));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsRawUInt16(baseChannel);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Extracts the channel-specific data from an array of signed 16-bit values.
		/// </summary>
		/// <param name="channel">Channel description which indicates the desired channel data</param>
		/// <returns>Specific channel data as an array of value types with 16 signed bits </returns>
		public short[] GetDataAsRawInt16(ChannelListEntry channel)
		{
			log.BeginScope(StringTable.ReadString(2342));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsRawInt16(baseChannel);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}
		#endregion

		#region put data
		/// <summary>
		/// Writes raw 16-bit codes into the block from index 0 after the same checks as the
		/// getters, plus a size check and a channel-list check.
		/// </summary>
		[CLSCompliant(false)]
		public void  PutDataAsRaw(ushort[] data)
		{
			log.BeginScope(StringTable.ReadString(2379));

			if (this.data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			if (sampleSize > 2)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}

			// The source must hold at least the full buffer size in samples, even though only
			// validSamples values are written. Extra elements are ignored.
			if (data.Length < BufferSizeInSamples)
			{
				lastError.Code	= ErrorCode.SourceBufferTooSmall;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			// An empty channel list is rejected even though the copy below does not read it.
			if (channels.ListCount == 0)
			{
				lastError.Code		= ErrorCode.EmptyChannelList;
				throw new OlException(lastError);
			}

			unsafe
			{
				ushort *pb	= (ushort*)this.data.ToPointer();
				// Copies element i of the source to slot i, for the first validSamples slots only.
				for (int i = 0; i < validSamples; i++)
					pb[i]		= data[i];
			}

			log.EndScope(StringTable.ReadString(2379));
		}

		[CLSCompliant(false)]
		public void PutDataAsRaw(uint[] data)
		{
			log.BeginScope(StringTable.ReadString(2379));
			if (this.data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			// The 32-bit overload needs 4-byte samples; a 2-byte buffer throws DataWidthMismatch.
			if (sampleSize <= 2)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}

			if (data.Length < BufferSizeInSamples)
			{
				lastError.Code	= ErrorCode.SourceBufferTooSmall;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			if (channels.ListCount == 0)
			{
				lastError.Code		= ErrorCode.EmptyChannelList;
				throw new OlException(lastError);
			}

			unsafe
			{
				uint *pb	= (uint*)this.data.ToPointer();
				for (int i = 0; i < validSamples; i++)
					pb[i]		= data[i];
			}

			log.EndScope(StringTable.ReadString(2379));
		}

		/// <summary>
		/// Writes one channel's raw codes into its interleaved slots. These are every ListCount-th
		/// sample, starting at the channel's position in the list.
		/// </summary>
		[CLSCompliant(false)]
		public void PutDataAsRaw(ChannelListEntry channel, ushort[] data)
		{
			log.BeginScope(StringTable.ReadString(2379));
			if (sampleSize > 2)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}
			if (this.data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			// IndexOf below gives the channel's slot within each frame of ListCount samples.
			if (!channels.Contains(channel))
			{
				lastError.Code		= ErrorCode.ChannelNotInChannelList;
				throw new OlException(lastError);
			}

			int firstEntryIndex = channels.IndexOf(channel);
			int entriesCount = channels.ListCount;

			// The buffer must hold whole frames: 1000 samples with 4 entries passes, 1002 throws.
			if (BufferSizeInSamples % entriesCount != 0)
			{
				throw new OlException(new OlError(ErrorCode.BufferSizeNotMultiple), parent);
			}

			System.Collections.ArrayList indices = new ArrayList();
			// For example, with position 1, 4 entries and 12 samples the slots are 1, 5 and 9, so
			// the source needs at least 3 elements.
			for (int i = firstEntryIndex; i < BufferSizeInSamples; i = i + entriesCount)
			{
				indices.Add(i);
			}

			if (data.Length < indices.Count)
			{
				lastError.Code	= ErrorCode.SourceBufferTooSmall;
				throw new OlException(lastError);
			}

			// Logs the buffer size, channelListOffset and the first target slot.
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2418) + BufferSizeInSamples);
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2115) + channelListOffset);
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2142) + indices[0]);

            unsafe {
                ushort* pb = (ushort*)this.data.ToPointer();

                int j = 0;

                try {
                    foreach (int i in indices) {
                        // Source elements are taken in order, one per target slot.
                        pb[i] = data[j++];
                    }
                } catch (Exception exc) {
                    throw exc;
                }
            }

			log.EndScope(StringTable.ReadString(2379));
		}

		[CLSCompliant(false)]
		public void PutDataAsRaw(ChannelListEntry channel, uint[] data)
		{
			// This overload matches the 16-bit one, but needs 4-byte samples and writes uint
			// codes.
			log.BeginScope(StringTable.ReadString(2463));
			if (sampleSize <= 2)
			{
				lastError.Code	= ErrorCode.DataWidthMismatch;
				throw new OlException(lastError);
			}
			if (this.data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			if (!channels.Contains(channel))
			{
				lastError.Code		= ErrorCode.ChannelNotInChannelList;
				throw new OlException(lastError);
			}

			int firstEntryIndex = channels.IndexOf(channel);
			int entriesCount = channels.ListCount;

			if (BufferSizeInSamples % entriesCount != 0)
			{
				throw new OlException(new OlError(ErrorCode.BufferSizeNotMultiple), parent);
			}

			System.Collections.ArrayList indices = new ArrayList();
			for (int i = firstEntryIndex; i < BufferSizeInSamples; i = i + entriesCount)
			{
				indices.Add( i );
			}

			if (data.Length < indices.Count)
			{
				lastError.Code	= ErrorCode.SourceBufferTooSmall;
				throw new OlException(lastError);
			}

			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2418)+BufferSizeInSamples);
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2115)+channelListOffset);
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2142)+indices[0]);

			unsafe 
			{
				uint* pb = (uint*)this.data.ToPointer();

				int j = 0;

				try
				{
					foreach (int i in indices)
					{
						pb[i] = data[j++];
					}
				}
				catch (Exception exc)
				{
					throw exc;
				}
			}

			log.EndScope(StringTable.ReadString(2463));
		}

		/// <summary>
		/// Converts every volt value with parent.VoltsToRawValue, using the gain of the channel
		/// entry at that sample's frame position. Unlike the raw puts, it does not require
		/// validSamples above zero.
		/// </summary>
		public void PutDataAsVolts(double[] data)
		{
			log.BeginScope(StringTable.ReadString(2498));

			if (this.data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (data.Length < BufferSizeInSamples)
			{
				lastError.Code	= ErrorCode.SourceBufferTooSmall;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			if (channels.ListCount == 0)
			{
				lastError.Code		= ErrorCode.EmptyChannelList;
				throw new OlException(lastError);
			}

			int index = 0;

			// A 2-byte sample width selects ushort slots, and any other width selects uint slots.
			if (sampleSize == 2)
			{
				unsafe
				{
					ushort *pb = (ushort*)this.data.ToPointer();

					try
					{
						// The outer loop steps one frame at a time, and j is the entry position
						// within the frame. With 3 entries, sample index 4 uses entry 1's gain.
						// The inner bound on index stops a partial last frame at the end of the
						// buffer.
						for (int i = 0; i < BufferSizeInSamples; i = i + channels.ListCount)
						{
							for (int j = 0; j < channels.ListCount && (index) < BufferSizeInSamples; j++)
							{
								pb[index] = (ushort)parent.VoltsToRawValue(data[index], channels[j].Gain);
								index++;
							}
						}
					}
					catch (Exception exc)
					{
						throw exc;
					}
				}
			}
			else // data type is 32-bit (4-byte)
			{
				unsafe
				{
					uint *pb = (uint*)this.data.ToPointer();

					try
					{
						for (int i = 0; i < BufferSizeInSamples; i = i + channels.ListCount)
						{
							for (int j = 0; j < channels.ListCount && (index) < BufferSizeInSamples; j++)
							{
								pb[index] = (uint)parent.VoltsToRawValue(data[index], channels[j].Gain);
								index++;
							}
						}
					}
					catch (Exception exc)
					{
						throw exc;
					}
				}
			}

			log.EndScope(StringTable.ReadString(2498));
		}

		/// <summary>
		/// Converts one channel's volt values and writes them into that channel's interleaved
		/// slots, chosen the same way as in the channel-specific PutDataAsRaw.
		/// </summary>
		public void PutDataAsVolts(ChannelListEntry channel, double[] data)
		{
			log.BeginScope(StringTable.ReadString(2498));

			int phChannel = channel.PhysicalChannelNumber;

			if (this.data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			if (!channels.Contains(channel))
			{
				lastError.Code		= ErrorCode.ChannelNotInChannelList;
				throw new OlException(lastError);
			}

			int firstEntryIndex = channels.IndexOf(channel);
			int entriesCount = channels.ListCount;

			if (BufferSizeInSamples % entriesCount != 0)
			{
				throw new OlException(new OlError(ErrorCode.BufferSizeNotMultiple), parent);
			}

			System.Collections.ArrayList indices = new ArrayList();
			for (int i = firstEntryIndex; i < BufferSizeInSamples; i = i + entriesCount)
			{
				indices.Add( i );
			}

			if (data.Length < indices.Count)
			{
				lastError.Code	= ErrorCode.SourceBufferTooSmall;
				throw new OlException(lastError);
			}

			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2418)+BufferSizeInSamples);
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2115)+channelListOffset);
			log.WriteLineIfEnabled(LoggerLevel.Info, StringTable.ReadString(2142)+indices[0]);

			int index = 0;

			// A width of 2 bytes or less selects ushort slots; any wider sample selects uint
			// slots.
			if (sampleSize <= 2)
			{
				unsafe
				{
					ushort *pb	= (ushort*)this.data.ToPointer();

					try
					{
						foreach (int currentIndex in indices)
						{
							// The gain is looked up again for each sample, always at the channel's
							// own list position.
							pb[currentIndex] = (ushort)parent.VoltsToRawValue(
												data[index++],
												channels[channels.IndexOf(channel)].Gain
												);
						}
					}
					catch (Exception exc)
					{
						throw exc;
					}
				}
			}
			else // data type is 32-bit (4-byte)
			{
				unsafe
				{
					uint *pb	= (uint*)this.data.ToPointer();

					try
					{
						foreach (int currentIndex in indices)
						{
							pb[currentIndex] = (uint)parent.VoltsToRawValue(
							data[index++],
							channels[channels.IndexOf(channel)].Gain);
						}
					}
					catch (Exception exc)
					{
						throw exc;
					}
				}
			}

			log.EndScope(StringTable.ReadString(2498));
		}
		#endregion

		#region get data as sensor units
		/// <summary>
		/// Extracts specific channel data and converts it to user-defined units.
		/// </summary>
		/// <param name="channel">The desired channel values to be extracted from the buffer.  Only the data that correspond to this channel are returned.</param>
		/// <returns>the buffer data as user-defined units.</returns>
		public double[] GetDataAsSensor(ChannelListEntry channel)
		{
			log.BeginScope(StringTable.ReadString(2527));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsSensor(baseChannel);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Turns a range of interleaved sample indices into indices within the card's own buffer.
		/// With ListCount 4, the channel at position 1 and a card count of 2: startIndex 6 gives
		/// 6/4=1, and since 6%4=2 is greater than 1 it becomes 2, then 4. endIndex 13 gives 13/4=3,
		/// and since 13%4=1 is not less than 1 it stays 3, then 6.
		/// </summary>
		internal double[] GetDataAsSensorRange(ChannelListEntry channel,
			int startIndex, int endIndex)
		{
			log.BeginScope(StringTable.ReadString(2527));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];

				int v1 = startIndex / channels.ListCount;

				// If the start falls past this channel's slot in its frame, counting begins at the
				// next frame.
				if (startIndex % channels.ListCount > channels.IndexOf(channel))
					v1++;

				// Each frame in the card's buffer holds SubsystemChannelCounts[cardIndex] samples,
				// so frame numbers are scaled by that count.
				v1 *= channels.SubsystemChannelCounts[cardIndex];

				int v2 = endIndex / channels.ListCount;

				// If the end falls before this channel's slot in its frame, the last usable frame
				// is the one before.
				if (endIndex % channels.ListCount <
					channels.IndexOf(channel))
					v2--;

				v2 *= channels.SubsystemChannelCounts[cardIndex];

				return buffers[cardIndex].GetDataAsSensorRange(baseChannel,
					v1, v2);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Extracts the buffer data and converts it from raw form to user-defined form.
		/// </summary>
		/// <returns>the buffer data as user-defined values.</returns>
		public double[] GetDataAsSensor()
		{
			log.BeginScope(StringTable.ReadString(2527));
			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			double[] v	= null;

			int channelsCount = channels.ListCount;		// For each sample

			v			= new double[validSamples];

			// Choose our conversion constants
			double voltSpan		= parent.HighVolts - parent.LowVolts;
			Encoding encoding	= parent.Encoding;
			double codeWidth	= (double)(1 << parent.Resolution);
			int codeCenter		= (1 << (parent.Resolution - 1));
			int codeMask;
			double full			= (double)voltSpan/codeCenter/2.0;
			double lsb			= 1.0/codeWidth * voltSpan;
			int j				= 0;
			double []gain		= new double[channelsCount];

			// Per-channel factor SensorGain / Gain, so the volts are divided by the input gain
			// before the sensor scaling.
			for (int i = 0; i < channelsCount; i++)
				gain[i]				= channels[i].SensorGain / channels[i].Gain;

			if (encoding == Encoding.Binary)
			{
				for (int i = 0; i < validSamples; i++)
				{
					// Binary code: for the same range, raw 32768 gives 32768×0.000305−10 = 0 V,
					// which is then scaled and offset per channel.
					v[i]				= ((((double)this[i])*lsb) + parent.LowVolts)*gain[j] + channels[j].SensorOffset;
					j++;
					if (j == channelsCount)		// End of num channels for this sample
						j						= 0;
				}
			}
			else
			{
				// For non-binary codes, codeCenter is the sign bit and codeMask keeps the lower
				// bits.
				codeMask			= codeCenter - 1;
				for (int i = 0; i < validSamples; i++)
				{
					int temp		= this[i];
					// If the sign bit is set, the masked value is added to LowVolts. For ±10 V at
					// 16 bits, raw 0xFFFF gives 32767×0.000305−10 ≈ −0.0003 V, and raw 0x0001
					// gives ≈ +0.0003 V.
					float offset	= ((temp & codeCenter) == 0)? 0 : (float) parent.LowVolts;
					temp			= temp & codeMask;
					v[i]			= ((((double)temp)*full) + offset)*gain[j] + channels[j].SensorOffset;
					j++;
					if (j == channelsCount)
						j				= 0;
				}
			}

			log.EndScope(StringTable.ReadString(2527));

			return v;
		}
		#endregion
		
		#region get data as volt
		/// <summary>
		/// Extracts specific channel data and converts it to volts.
		/// </summary>
		/// <param name="channel">the desired channel values to be extracted from the buffer.  Only the data that correspond to this channel are returned.</param>
		/// <returns>the buffer data, in volts.</returns>
		public double[] GetDataAsVolts(ChannelListEntry channel)
		{
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsVolts(baseChannel);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}
		}

		/// <summary>
		/// Same index conversion as GetDataAsSensorRange, forwarded to the card buffer's volt
		/// range.
		/// </summary>
		internal double[] GetDataAsVoltsRange(ChannelListEntry channel, int startIndex, int endIndex)
		{
			log.BeginScope(StringTable.ReadString(2583));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];

				int v1 = startIndex / channels.ListCount;

				if (startIndex % channels.ListCount > channels.IndexOf(channel))
					v1++;

				v1 *= channels.SubsystemChannelCounts[cardIndex];

				int v2 = endIndex / channels.ListCount;

				if (endIndex % channels.ListCount <
					channels.IndexOf(channel))
					v2--;

				v2 *= channels.SubsystemChannelCounts[cardIndex];

				return buffers[cardIndex].GetDataAsVoltsRange(baseChannel,
					v1, v2);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}

		}

		/// <summary>
		/// Extracts the buffer data and converts it to volts.
		/// </summary>
		/// <returns>the buffer data, in volts.</returns>
		public double[] GetDataAsVolts()
		{
			log.BeginScope(StringTable.ReadString(2583));
			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			if (validSamples == 0)
			{
				lastError.Code		= ErrorCode.NoValidSamples;
				throw new OlException(lastError);
			}

			if (bufferState == BufferState.InProcess)
			{
                                lastError.Code		= ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			double[] v;

			// When the parent reports float samples, each slot is read as a 32-bit float and
			// widened to double without scaling.
			if (parent.ReturnsFloats)
			{
				v = new double[validSamples];
				unsafe
				{
					float* pb = (float*)data.ToPointer();
					for (int i = 0; i < validSamples; i++)
						v[i] = (double)pb[i];
				}
			}
			else
			{
				int channelsCount = channels.ListCount;		// For each sample

				v = new double[validSamples];
			
				// Choose our conversion constants
				double voltSpan = parent.HighVolts - parent.LowVolts;
				Encoding encoding = parent.Encoding;
				double codeWidth = (double)(1 << parent.Resolution);
				int codeCenter = (1 << (parent.Resolution - 1));
				int codeMask;
				double full = (double)voltSpan/codeCenter/2.0;
				double lsb = 1.0/codeWidth * voltSpan;
				int j = 0;
				double [] gain = new double[channelsCount];
				// Only the input gain is removed here; no sensor gain or offset is applied.
				for (int i = 0; i < channelsCount; i++)
					gain[i] = 1 / channels[i].Gain;

				if (encoding == Encoding.Binary)
				{
					for (int i = 0; i < validSamples; i++)
					{
						// Same binary conversion as GetDataAsSensor, without the sensor factor.
						v[i] = (((double)this[i])*lsb + parent.LowVolts)* gain[j];
						j++;
						if (j == channelsCount)		// End of num channels for this sample
							j = 0;
					}
				}
				else
				{
					codeMask = codeCenter - 1;
					for (int i = 0; i < validSamples; i++)
					{
						// Same sign-bit handling as GetDataAsSensor, divided by the channel gain.
						int temp = this[i];
						float offset = ((temp & codeCenter) == 0)? 0 : (float) parent.LowVolts;
						temp = temp & codeMask;
						v[i] = (temp*full + offset)* gain[j];
						j++;
						if (j == channelsCount)
							j = 0;
					}
				}
			}

			log.EndScope(StringTable.ReadString(2583));

			return v;
		}

		/// <summary>
		/// Read-only raw access by sample index; it goes through GetRawValue and its checks.
		/// </summary>
		public int this[int index]
		{
			get
			{
				return GetRawValue(index);
			}
		}

		// returns raw data, unscaled.
		internal int GetRawValue(int index)
		{
			// The index is not range-checked here; the callers shown in this class pass indices
			// below validSamples.
			int value = 0;

			// Logs the error before throwing, then checks that a block exists.
			if (bufferState == BufferState.InProcess)
			{
				log.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(2612));
				lastError.Code = ErrorCode.BufferInProcess;
				throw new OlException(lastError, parent);
			}

			if (data == IntPtr.Zero)
			{
				lastError.Code     = ErrorCode.BufferNotAllocated;
				throw new OlException(lastError);
			}

			// A 2-byte sample is read unsigned and zero-extended, so 0xFFFF gives 65535. This
			// keeps the sign-bit masking in the conversion methods correct. A 4-byte sample is
			// read as a signed int.
			if (sampleSize == 2)
			{
				unsafe
				{
					ushort* pt = (ushort*)((short*)data.ToPointer() + index);
					value = (int)*pt;
				}
			}
			else
			{
				unsafe
				{ 
					int* pt = (int*)data.ToPointer() + index;
					value = *pt;
				}
			}

			return value;
		}
		#endregion

		#region get data as RPM
		/// <summary>
		/// Extracts out the channel-specific data and converts it to RPM values.
		/// </summary>
		/// <param name="channel">Channel description which indicates the desired channel data.</param>
		/// <param name="pulsesPerRevolution">Number of pulses generated per revolution. Depends on the resolution of the quadrature encoder.</param>
		/// <returns>Specific channel data as RPM values.</returns>
		public double[] GetDataAsRpm(ChannelListEntry channel, int pulsesPerRevolution)
		{
			// Forwards to the card's buffer through the same channel routing as the other
			// channel-specific getters.
			log.BeginScope(StringTable.ReadString(2647));
			try
			{
				int cardIndex = parent.mChannelSubsystemChannel[channel.PhysicalChannelNumber].mSubsystem;
				OpenLayers.Base.ChannelListEntry baseChannel =
					channel.SubsystemChannelList[channel.ListPosition];
				return buffers[cardIndex].GetDataAsRpm(baseChannel,
					pulsesPerRevolution);
			}
			catch (OpenLayers.Base.OlException ole)
			{
				throw new OlException(new OlError((ErrorCode)ole.ErrorCode), parent);
			}

		}
		#endregion

		#region properties
		public int SampleSizeInBytes
		{
			//read only
			get	{
				return sampleSize;
			}
		}

		/// <summary>
		/// Public read-only view. The internal ValidSampleCount below can also set the value.
		/// </summary>
		public int ValidSamples
		{
			//read only
			get {
				return validSamples;
			}
		}

		internal int	ValidSampleCount
		{
			get {
				return validSamples;
			}
			set
			{
				validSamples	= value;
			}
		}

		/// <summary>
		/// Exposes the raw block address, which DeinterleaveToChannels reads from the per-card
		/// buffers.
		/// </summary>
		internal IntPtr BufferPointer
		{
			get{
				return data;
			}
		}

		public int BufferSizeInBytes
		{
			//read only
			get	{
				return bufferSize;
			}
		}

		/// <summary>
		/// For example, 4000 bytes with 4-byte samples gives 1000 samples.
		/// </summary>
		public int BufferSizeInSamples
		{
			//read only
			get	{
				return bufferSize / this.sampleSize;
			}
		}

		public BufferState State
		{
			//read only
			get	{
				return bufferState;
			}
		}

		/// <summary>
		/// Writable counterpart of State. The value set here drives the in-use checks in the
		/// methods above.
		/// </summary>
		internal	BufferState	InternalState
		{
			get {
				return bufferState;
			}
			set
			{
				bufferState		= value;
			}
		}

		public ChannelDataType RawDataFormat
		{
			//read only
            get {
                return sampleFormat;
            }
        }

		public int Tag
		{
			get	{
				return tag;
			}
			set	{
				tag						= value;
			}
		}

		public Encoding Encoding
		{
			get	{
				return encoding;
			}
		}

		/// <summary>
		/// Builds a new Range on each call from the limits captured at construction, not from the
		/// subsystem's current limits.
		/// </summary>
		public Range VoltageRange
		{
			get	{
				return new Range(voltageMin, voltageMax);
			}
		}

		public int Resolution
		{
			get	{
				return resolution;
			}
		}

		public int ChannelListOffset
		{
			get	{
				return channelListOffset;
			}
		}

		#endregion

		#region AllocateBuffer
		/// <summary>
		/// Safe to call repeatedly: after the first call data is zero and nothing more is freed. It
		/// also clears validSamples, because the freed samples are gone.
		/// </summary>
		private void FreeBuffer()
		{
			if (data != System.IntPtr.Zero)
			{
				Marshal.FreeHGlobal(data);

				data = IntPtr.Zero;
				validSamples			= 0;
			}
		}

		/// <summary>
		/// AllocHGlobal does not clear memory, so a zero-filled managed array of the same size is
		/// copied in. Any failure is reported as CannotAllocateBuffer, and only success moves the
		/// state to Idle.
		/// </summary>
		private void AllocateBuffer(int inSize) //internal method
		{
			OlError localLastError = new OlError(ErrorCode.NoError);
			try
			{
				// Allocate unmanaged space.
				data     = Marshal.AllocHGlobal(inSize);
		
				// Create a byte array to copy the buffer data to.
				byte[] buffer = new byte[inSize];

				// Copy the buffer data to unmanaged memory.
				Marshal.Copy(
				buffer, // source buffer  
				0,      // start from begining of buffer
				data,   // destination buffer
				inSize  // length 
				);

			}
			catch(Exception) 
			{
				localLastError.Code	= ErrorCode.CannotAllocateBuffer;
				throw new OlException(localLastError);
			}

			bufferState             = BufferState.Idle;
		}
		#endregion

		#region 
		/// <summary>
		/// True only when all four captured properties match the subsystem exactly. Sample width
		/// and format derive from them, so a match also means the same sample layout.
		/// </summary>
		internal bool IsCompatible(AnalogSubsystem inSubsystem)
		{
			if (inSubsystem.LowVolts != voltageMin ||
				inSubsystem.HighVolts != voltageMax ||
				inSubsystem.Encoding != encoding ||
				inSubsystem.Resolution != resolution)
				return false;

			return true;
		}
		#endregion

		#region ChannelOffsetAssigned

		/// <summary>
		/// Records one device's flag. It returns true only when b is true and every device with
		/// channels in the list has its flag set. With counts {2,0,3} and flags {true,false,true}
		/// it returns true, because device 1 has no channels. Passing false always returns false.
		/// </summary>
		internal bool MarkSegmentCompleted(int index, bool b)
		{
			bool shouldDisplay = false;
			lock(channelOffsetAssigned)
			{
				channelOffsetAssigned[index] = b;
				if (b == true)
				{
					shouldDisplay = true;
					for (int i = 0; i < channels.SubsystemChannelCounts.Length; i++)
					{
						if ((channels.SubsystemChannelCounts[i] > 0) &&
							( !channelOffsetAssigned[i] ))
						{
							shouldDisplay = false; //Should Display is now False;
						}
					}
				}
			}
			return shouldDisplay;
		}
		
		/// <summary>
		/// Reads one device's flag without taking the lock.
		/// </summary>
		internal bool IsSegmentCompleted(int index)
		{
			return channelOffsetAssigned[index];
		}


		/// <summary>
		/// Splits each frame of ListCount samples into per-device runs, in device order, and
		/// appends each run to that device's buffer. This assumes the channel list groups each
		/// device's entries together in that order. With counts {2,1}, frames [a0 a1 b0][a0' a1'
		/// b0'] put a0 a1 a0' a1' in device 0 and b0 b0' in device 1.
		/// </summary>
		internal unsafe void DeinterleaveToChannels()
		{
			int offset = 0;
			if (sampleSize == 2)
			{
				ushort *clSourceData = (ushort*)this.data.ToPointer();
				for (int i = 0; i < parent.Device.NumberOfDevices; i++)
				{
					if (channels.SubsystemChannelCounts[i] > 0)
					{
						int nextOffset = offset + channels.SubsystemChannelCounts[i];
						ushort *clDestData = (ushort*)buffers[i].BufferPointer.ToPointer();

						int k = 0;
						// j is the start of each frame. The destination index k advances
						// continuously, so each device buffer needs (BufferSizeInSamples /
						// ListCount) × its channel count slots.
						for (int j = 0; j < BufferSizeInSamples; j += channels.ListCount)
						{
							for (int l = offset; l < nextOffset; l++)
							{
								clDestData[k] =  (clSourceData + j)[l];
								k++;
							}
						}
						// The next device's run starts where this one ended within the frame.
						offset = nextOffset;
					}
				}
			}
			else
			{
				// Same splitting for 4-byte samples.
				uint *clSourceData = (uint*)this.data.ToPointer();
				for (int i = 0; i < parent.Device.NumberOfDevices; i++)
				{
					if (channels.SubsystemChannelCounts[i] > 0)
					{
						int nextOffset = offset + channels.SubsystemChannelCounts[i];
						uint *clDestData = (uint*)buffers[i].BufferPointer.ToPointer();

						int k = 0;
						for (int j = 0; j < BufferSizeInSamples; j += channels.ListCount)
						{
							for (int l = offset; l < nextOffset; l++)
							{
								clDestData[k] =  (clSourceData + j)[l]; 
								k++;
							}
						}
						offset = nextOffset;
					}
				}
			}
		}


		#endregion


        /// <summary>
        /// Allocation sets Idle, and freeing sets Released. Queued and InProcess block reallocation
        /// and managed disposal, and InProcess also blocks data access. This class does not set
        /// Completed itself.
        /// </summary>
        public enum BufferState
        {
            Idle,
            Queued,
            InProcess,
            Completed,
            Released
        }
	}
}
