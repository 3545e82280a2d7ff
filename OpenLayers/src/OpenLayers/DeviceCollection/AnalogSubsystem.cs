using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace OpenLayers.DeviceCollection
{
	#region AnalogSubsystem Class definition
	/// <summary>
	/// This is the base analog subsystem with analog-specific feature declarations.
	/// </summary>
	public abstract class AnalogSubsystem : SubsystemBase
	{
		#region AnalogSubsystem local data members
		private Range _mVoltageRange;

		/// <summary>
		/// Voltage of a single code step for the common range
		/// </summary>
		private double _mVoltageResolution;

		private UInt32 _mMaxCode;

		/// <summary>
		/// Number of supported unipolar,bipilar ranges.
		/// </summary>
		private int _mNumberOfRanges;

		private Range[] _mRanges;
		private double[] _mRangeLowValues;
		private double[] _mRangeHighValues;

		/// <summary>
		/// Number of supported gains.
		/// </summary>
		private int _mNumberOfSupportedGains;

		private double[] _mSupportedGains;

		/// <summary>
		/// Flag to indicate the SynchronousBuffer Done.
		/// </summary>
		private bool _mSynchronousBufferDone;

		internal AutoResetEvent bufferDoneSignal;

		private OlError olErrorTemp = new OlError(ErrorCode.NoError);

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		internal AnalogSubsystem(Device parentDev, SubsystemType subType, int myIndex)
			: base(parentDev, subType, myIndex)
		{
			// Has to run after the base constructor, which sets up mDevSubsystems and mDevice that
			// this method reads.
			InitializeSubsystemAttributes();
			bufferDoneSignal = new AutoResetEvent(false);
		}

		#region Subsystem methods
		private static Acquisition.Logger log = new Acquisition.Logger(
			Acquisition.StringTable.ReadString(6570) );

		/// <summary>
		/// Configures the hardware for the current subsystem attributes
		/// </summary>
		public override void Config()
		{
			log.BeginScope(Acquisition.StringTable.ReadString(6525));
			// Drivers expect voltage values interleaved on a scan by scan basis
			// regardless of Composite/Interleaved mode.  Where Composite/Interleaved
			// only affects the type of data arrays passed to the driver to allow
			// bulk transfers of samples from the same channel.
			//
			// Need to check for this condition and reorder the channel voltages before
			// sending to driver.  This is because a single scan may be distributed among
			// multiple buffers whose size may not be a multiple of the number of channels
			// in the chanList.
			if( mBufferQueue.QueuedCount > 0 )
			{
				// Only reorder if there are active buffers in the queue
				if( ChannelList.Count > 0 )
				{
					// Pulls every queued buffer out before reordering, because ResetSequences
					// reads and writes the queue. The buffers are then queued again in their
					// original order.
					OlBuffer[] buf = new OlBuffer[mBufferQueue.Queue.GetCount()];
					// Get a copy of the queue so we can put it back after processing
					mBufferQueue.Queue.CopyTo( buf, 0 );
					// Verify that all the buffers are multiples of the chanList count
					for( int i=0; i<buf.Length; i++ )
					{
						// A scan is one sample per channel in the list. A buffer whose size is not
						// a multiple of the channel count would split a scan across buffers, so it
						// is rejected before anything is dequeued.
						if( ((buf[i] as OpenLayers.DeviceCollection.OlBuffer).BufferSizeInSamples %
							this.ChannelList.Count) != 0 )
						{
							throw new OlException( new OlError( OpenLayers.DeviceCollection.ErrorCode.BufferSizeNotMultiple ), this);
						}
					}
					for( int i=0; i<buf.Length; i++ )
					{
						// Must remove elements from queue since ResetSequences will get and set
						// indexes from/to queue
						buf[i] = mBufferQueue.DequeueBuffer();
					}
					// Reorder active buffers
					subsystemForwarder.ResetSequences();
					// Restore queued buffers
					for( int i=0; i<buf.Length; i++ )
					{
						// Queues the buffers again so the queue holds the same buffers after
						// Config.
						mBufferQueue.QueueBuffer( buf[i] );
					}
				}
			}
			// Setup device hardware for the given configuration
			base.Config ();
			log.EndScope(Acquisition.StringTable.ReadString(6525));
		}
 
		protected internal override void SetDefaultConfig()
		{
			base.SetDefaultConfig();
			OpenLayers.Base.AnalogSubsystem analogSub;
			double maxRange;

			if( _mNumberOfRanges >= 1 ) // If Range[0] Supported, find max voltage range that all subsystems support
			{
				// Starts from the master's range 0 and then narrows it to the overlap every linked
				// subsystem supports. For -10..10 and -5..10 this gives -5..10.
				_mRangeLowValues[0] = ((analogSub = (OpenLayers.Base.AnalogSubsystem)mDevSubsystems[ mDevice.MasterIndex ]).SupportedVoltageRanges[0]).Low;
				_mRangeHighValues[0] = analogSub.SupportedVoltageRanges[0].High;
				foreach ( OpenLayers.Base.AnalogSubsystem sub in mDevSubsystems )
				{
					// Find largest low
					if( sub.SupportedVoltageRanges[0].Low > _mRangeLowValues[0] )
					{
						_mRangeLowValues[0] = sub.SupportedVoltageRanges[0].Low;
					}
					// Find smallest high
					if( sub.SupportedVoltageRanges[0].High < _mRangeHighValues[0] )
					{
						_mRangeHighValues[0] = sub.SupportedVoltageRanges[0].High;
					}
				}
				// Applies the common range to every linked subsystem through the setter. Only
				// range 0 becomes the active range; range 1 is only recorded.
				LowVolts = _mRangeLowValues[0];
				HighVolts = _mRangeHighValues[0];
			}
			// Runs only when exactly two ranges are supported, so a third range never gets
			// narrowed here.
			if( _mNumberOfRanges == 2 ) // If Range[1] Supported, find max voltage range that all subsystems support
			{
				_mRangeLowValues[1] = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[ mDevice.MasterIndex ]).SupportedVoltageRanges[1].Low;
				_mRangeHighValues[1] = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[ mDevice.MasterIndex ]).SupportedVoltageRanges[1].High;
				foreach ( OpenLayers.Base.AnalogSubsystem sub in mDevSubsystems )
				{
					// Find largest low
					if( sub.SupportedVoltageRanges[1].Low > _mRangeLowValues[1] )
					{
						_mRangeLowValues[1] = sub.SupportedVoltageRanges[1].Low;
					}
					// Find smallest high
					if( sub.SupportedVoltageRanges[1].High < _mRangeHighValues[1] )
					{
						_mRangeHighValues[1] = sub.SupportedVoltageRanges[1].High;
					}
				}
			}
			_mVoltageRange = new Range(this,LowVolts,HighVolts);
			maxRange = HighVolts - LowVolts;
			// Size of one code step, used by VoltsToRawValue to keep inputs below HighVolts. For
			// 20 V and 16 bits this is 20/65536.
			_mVoltageResolution = maxRange/Math.Pow(2,Resolution);
			// Resolutions in common use get fixed maximum codes. Any other value is computed as
			// 2^Resolution - 1.
			switch( Resolution )
			{
				case 12:
					_mMaxCode = (UInt32)4095ul;
					break;
				case 16:
					_mMaxCode = (UInt32)65535ul;
					break;
				case 24:
					_mMaxCode = (UInt32)16777215ul;
					break;
				case 32:
					// 2^32 - 1 does fit in UInt32, so the 32-bit case stays exact.
					_mMaxCode = (UInt32)4294967295ul;
					break;
				default:
					_mMaxCode = (UInt32)(Math.Pow(2,Resolution)-1);
					break;
			}
		}

		protected internal double FindClosestGain( double userGain )
		{
			int i;
			// Returns the supported gain nearest to userGain; on a tie the earlier entry wins.
			// Requires at least one supported gain, or indexing [0] throws.
			double minDiff = Math.Abs( userGain - _mSupportedGains[0]);
			double curDiff;
			int minIndex = 0;
			for( i=1; i<_mSupportedGains.Length; i++ )
			{
				curDiff = Math.Abs( userGain - _mSupportedGains[i]);
				if( curDiff < minDiff )
				{
					minDiff = curDiff;
					minIndex = i;
				}
			}

			return _mSupportedGains[minIndex];
		}

		public int VoltsToRawValue(double volts, double gain)
		{
			if( gain <= 0.0 )
			{
				throw new OlException(new OlError(ErrorCode.InvalidGain));
			}

			UInt32 uintVal;
			double maxRange = HighVolts - LowVolts;
			if( volts >= HighVolts )
			{
				// Inputs at or above HighVolts are pulled one step below it, because HighVolts
				// itself would scale to 2^Resolution, one past the largest code.
				volts = HighVolts - _mVoltageResolution;
			}
			if( volts < LowVolts )
			{
				volts = LowVolts;
			}
			if( Encoding == OpenLayers.DeviceCollection.Encoding.Binary )
			{
				double dblValue;
				dblValue = ( volts*gain - LowVolts )/maxRange;
				// Truncates toward zero rather than rounding. For 12 bits and 0..10 V, 5 V gives
				// 0.5 * 4096 = 2048.
				uintVal = (UInt32)(dblValue * Math.Pow(2,Resolution));
				if( uintVal > _mMaxCode )
				{
					uintVal = _mMaxCode;
				}
			}
			else
			{
				double halfRange = (HighVolts - LowVolts)/2.0;
				double offset = (HighVolts + LowVolts)/2.0;
				// Scales the voltage to -1..1 around the range midpoint, so the result is a signed
				// count. A negative count cast to UInt32 wraps, and the final cast back to int
				// restores the negative value.
				double dblValue = (volts*gain - offset)/halfRange;
				uintVal = (UInt32)(dblValue * Math.Pow(2,Resolution-1));
			}
			return (int)uintVal;
		}

		#region Raw To Analog conversions

		/// <summary>
		/// RawValueToVolts Converts sample value to voltage based on existing calibration.
		/// Uses current Encoding to interpret code bits.
		/// </summary>
		/// <param name="code">An unsigned 16 bit A/D sample code</param>
		/// <param name="gain">Gain setting used when code was sampled</param>
		/// <returns>Calibrated voltage</returns>
		[CLSCompliant(false)]
		public double RawValueToVolts(UInt16 code, double gain)
		{
			return RawValueToVolts( (int)code, gain );
		}

		/// <summary>
		/// RawValueToVolts Converts sample value to voltage based on existing calibration.
		/// Uses current Encoding to interpret code bits.
		/// </summary>
		/// <param name="code">An 16 bit A/D sample code</param>
		/// <param name="gain">Gain setting used when code was sampled</param>
		/// <returns>Calibrated voltage</returns>
		public double RawValueToVolts( int code, double gain )
		{
			if( gain <= 0.0 )
			{
				throw new OlException(new OlError(ErrorCode.InvalidGain));
			}

			double volts;
			if( Encoding == OpenLayers.DeviceCollection.Encoding.Binary )
			{
				// Get the voltage by dividing the data by the gain then subtracting the voltage low
				double mVoltageRange = HighVolts - LowVolts;
				// Binary codes are offset from LowVolts. For 12 bits and 0..10 V, code 2048 gives
				// 2048/4096*10 = 5 V before dividing by gain.
				double binValue = (double)code/(double)(1<<Resolution);
				volts = ( binValue*mVoltageRange + LowVolts)/gain;
			}
			else
			{
				//otherwise Encoding.TwosComplement

				// test sign bit of the sample value and use the
				// low end of the range if negative for use below
				int rangeBitMask = 1 << (Resolution-1);
				// For a two's complement code with the sign bit set, the magnitude bits count up
				// from LowVolts; with the bit clear they count up from zero. For 16 bits and
				// -10..10 V, code 0x8000 gives -10 V and 0x7FFF gives just under +10 V.
				double symOffset = ((code & rangeBitMask) == 0 ? 0.0 : LowVolts);
				code &= rangeBitMask-1;

				// Get the voltage by dividing the counts by the gain then multiplying by
				// the voltage and using the offset to get it back to a possitive voltage
				double posVoltageRange = (HighVolts - LowVolts)/rangeBitMask/2.0;
				volts = (code * posVoltageRange + symOffset)/gain;
			}
			return volts;
		}
		#endregion // Raw To Analog conversions

		/// <summary>
		/// RawValueToSensor Converts sample value to sensor output value based on existing calibration and active sensor parameters.
		/// Uses current Encoding to interpret code bits.
		/// </summary>
		/// <param name="code">An unsigned 16 bit A/D sample code</param>
		/// <param name="gain">Gain setting used when code was sampled</param>
		/// <param name="sensorGain">Gain/Slope setting specific to active sensor (volts/source_unit)</param>
		/// <param name="sensorOffset">Y intercept of active sensor output</param>
		/// <returns>Calibrated voltage</returns>
		[CLSCompliant(false)]
		public double RawValueToSensor( UInt16 code, double gain, double sensorGain, double sensorOffset )
		{
			return RawValueToSensor( (int)code, gain, sensorGain, sensorOffset );
		}

		/// <summary>
		/// RawValueToSensor Converts sample value to sensor output value based on existing calibration and active sensor parameters.
		/// Uses current Encoding to interpret code bits.
		/// </summary>
		/// <param name="code">A 16 bit A/D sample code</param>
		/// <param name="gain">Gain setting used when code was sampled</param>
		/// <param name="sensorGain">Gain/Slope setting specific to active sensor (volts/source_unit)</param>
		/// <param name="sensorOffset">Y intercept of active sensor output</param>
		/// <returns>Calibrated voltage</returns>
		public double RawValueToSensor( int code, double gain, double sensorGain, double sensorOffset )
		{
			// Both gains must be positive. A zero or negative value would divide by zero or flip
			// the sign of the reading.
			if( gain <= 0.0 || sensorGain <= 0.0 )
			{
				throw new OlException(new OlError(ErrorCode.InvalidGain));
			}

			double sensorOutput;
			if( Encoding == OpenLayers.DeviceCollection.Encoding.Binary )
			{
				// Get the voltage by dividing the data by the gain then subtracting the voltage low
				double voltageRange = HighVolts - LowVolts;
				double binValue = (double)code/(double)(1<<Resolution);
				// Applies the same voltage conversion as RawValueToVolts, then multiplies by
				// sensorGain and adds sensorOffset.
				sensorOutput = (( binValue * voltageRange + LowVolts ) * sensorGain)/gain + sensorOffset;
			}
			else
			{
				//otherwise Encoding.TwosComplement
				// test sign bit of the sample value and use the low end of the range if negative for use below
				int rangeBitMask = 1 << (Resolution-1);
				double symOffset = ((code & rangeBitMask) == 0 ? 0.0 : LowVolts);
				code &= rangeBitMask-1;

				// Get the voltage by dividing the counts by the gain then multiplying by
				// the voltage and using the offset to get it back to a possitive voltage
				double posVoltageRange = (HighVolts - LowVolts)/rangeBitMask/2.0;
				sensorOutput = ( sensorGain * ((double)code * posVoltageRange + symOffset) )/gain + sensorOffset;
			}
			return sensorOutput;
		}

		#endregion // Subsystem methods

		#region Event Declarations
		/// <summary>
		/// Occurs when the I/O that was initiated has completed
		/// </summary>
		public event IOCompleteHandler IOCompleteEvent
		{
			add
			{
				// Handlers are stored on EventRelay, not on this object, so adding and removing
				// go straight through to it.
				EventRelay.IOComplete += value;
			}
			remove
			{
				EventRelay.IOComplete -= value;
			}
		}

		/// <summary>
		/// Occurs when the driver encounters an error during asynchronous I/O
		/// </summary>
		public event DriverRunTimeErrorEventHandler DriverRunTimeErrorEvent
		{
			add
			{ 
				EventRelay.DriverRunTimeError += value;
			}
			remove
			{
				EventRelay.DriverRunTimeError -= value;
			}
		}

		#endregion

		#region Private Member Functions
        /// <summary>
		/// Initialize all the supported ranges.
		/// </summary>
		private void InitializeSubsystemAttributes()
		{
			// Starts from the master subsystem's gains and ranges, then takes the list from
			// whichever linked subsystem reports fewer. When counts are equal, the list that came
			// first is kept.
			_mNumberOfSupportedGains = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).NumberOfSupportedGains;
			_mSupportedGains = new double[_mNumberOfSupportedGains];
			_mSupportedGains = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).SupportedGains;

			_mNumberOfRanges = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).NumberOfRanges;
			_mRangeLowValues = new double[_mNumberOfRanges];
			_mRangeHighValues = new double[_mNumberOfRanges];
			for( int i=0; i<_mNumberOfRanges; i++ )
			{
				_mRangeLowValues[i] = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).SupportedVoltageRanges[i].Low;
				_mRangeHighValues[i] = ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).SupportedVoltageRanges[i].High;
			}
			_mRanges = new Range[_mNumberOfRanges];
			for( int i=0; i<_mNumberOfRanges; i++ )
			{
				_mRanges[i] = new Range( _mRangeLowValues[i], _mRangeHighValues[i]);
			}
			foreach( OpenLayers.Base.AnalogSubsystem subsystem in mDevSubsystems )
			{
				// Replaces the whole gain list with that subsystem's list, without merging it with
				// the earlier one.
				if( subsystem.NumberOfSupportedGains < _mNumberOfSupportedGains )
				{
					_mNumberOfSupportedGains = subsystem.NumberOfSupportedGains;
					_mSupportedGains = new double[_mNumberOfSupportedGains];
					_mSupportedGains = subsystem.SupportedGains;
				}

				if( subsystem.NumberOfRanges < _mNumberOfRanges )
				{
					_mNumberOfRanges = subsystem.NumberOfRanges;
					_mRangeLowValues = new double[_mNumberOfRanges];
					_mRangeHighValues = new double[_mNumberOfRanges];
					for( int i=0; i<_mNumberOfRanges; i++ )
					{
						_mRangeLowValues[i] = subsystem.SupportedVoltageRanges[i].Low;
						_mRangeHighValues[i] = subsystem.SupportedVoltageRanges[i].High;
					}
					_mRanges = new Range[_mNumberOfRanges];
					for( int i=0; i<_mNumberOfRanges; i++ )
					{
						_mRanges[i] = new Range( _mRangeLowValues[i], _mRangeHighValues[i]);
					}
				}
			}
		}
		#endregion // Private member functions

		#region Public Properties

		/// <summary>
		/// The number of supported ranges
		/// </summary>
		public int NumberOfRanges
		{
			get
			{
				return _mNumberOfRanges;
			}
		}//NumberOfRanges

		/// <summary>
		/// Read only property to return the array of supported ranges.
		/// </summary>
		public Range[] SupportedVoltageRanges
		{
			get
			{
				// Returns a copy of the array so callers cannot change the stored ranges.
				Range[] ranges = new Range[_mRanges.Length];
				_mRanges.CopyTo(ranges,0);
				return ranges;
			}

		}//SupportedVoltageRanges

		/// <summary>
		/// The number of supported gains
		/// </summary>
		public int NumberOfSupportedGains
		{
			get
			{
				return _mNumberOfSupportedGains;
			}
		}

		/// <summary>
		/// Gets supported gains
		/// </summary>
		public double[] SupportedGains
		{
			get
			{
				// A subsystem without gains reports NotSupported instead of returning an empty
				// array.
				if (_mNumberOfSupportedGains == 0)
				{
                    olErrorTemp.Code = ErrorCode.NotSupported;
					throw new OlException(olErrorTemp, this);
				}

				double[] temp = new double[_mSupportedGains.Length];
				_mSupportedGains.CopyTo(temp, 0);
				return temp;
			}

		}//SupportedGains

		internal double LowVolts
		{
			get
			{
				try
				{
					// Reads from the master only. The setter writes every linked subsystem, so all
					// of them should hold the same value.
					return ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).MinVoltage;
				}
				catch( OpenLayers.Base.OlException e )
				{
					// Converts the base layer's error into this layer's exception, keeping the
					// numeric error code.
					throw new OlException( new OlError( (ErrorCode)e.ErrorCode ) );
				}
			}
			set
			{
				try
				{
					foreach ( OpenLayers.Base.AnalogSubsystem subsystem in mDevSubsystems )
					{
						subsystem.MinVoltage = value;
					}
				}
				catch( OpenLayers.Base.OlException e )
				{
					throw new OlException( new OlError( (ErrorCode)e.ErrorCode ) );
				}
			}
		}

		internal double HighVolts
		{
			get
			{
				try
				{
					return ((OpenLayers.Base.AnalogSubsystem)mDevSubsystems[mDevice.MasterIndex]).MaxVoltage;
				}
				catch( OpenLayers.Base.OlException e )
				{
					throw new OlException( new OlError( (ErrorCode)e.ErrorCode ) );
				}
			}
			set
			{
				try
				{
					foreach ( OpenLayers.Base.AnalogSubsystem subsystem in mDevSubsystems )
					{
						subsystem.MaxVoltage = value;
					}
				}
				catch( OpenLayers.Base.OlException e )
				{
					throw new OlException( new OlError( (ErrorCode)e.ErrorCode ) );
				}
			}
		}

		/// <summary>
		/// Gets the resolution of the subsystem in bits.
		/// </summary>
		public short Resolution
		{
			get
			{
				return base.Resolution;
			}
		}

		/// <summary>
		/// Gets or Sets the voltage range in which the subsystem collects data
		/// </summary>
		public Range VoltageRange
		{
			get
			{
				return _mVoltageRange;
			}
			set
			{
				// Copies the values into the existing Range object, so references handed out
				// earlier see the change.
				_mVoltageRange.High = value.High;
				_mVoltageRange.Low = value.Low;
			}
		}

		/// <summary>
		/// Returns the count of buffers currently in the buffer done queue.
		/// </summary>
		public int QueuedBufferDones
		{
			get
			{
				return subsystemForwarder.eventQueue.Count;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SynchronousBufferDone Flag.
		/// </summary>
		public Boolean SynchronousBufferDone
		{
			get
			{
				return _mSynchronousBufferDone;
			}
			set
			{
				_mSynchronousBufferDone = value;
			}
		}

		#endregion // Public Properties
	}//AnalogSubsystem
	#endregion // AnalogSubsystem Class definition
}//namespace
