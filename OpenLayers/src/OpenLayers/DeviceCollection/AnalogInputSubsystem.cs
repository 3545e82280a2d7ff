using System;
using System.Runtime.InteropServices;
using System.Threading;
using Acquisition;

namespace OpenLayers.DeviceCollection {
	/// <summary>
	/// Class AnalogInputSubsystem, inherits from SubsystemBase. 
	/// <para>Provides an Analog Input Subsystem</para>
	/// </summary>
	public class AnalogInputSubsystem : AnalogSubsystem {
		#region Public Subsystem-Class Members

		#region Constructor

		/// <summary>Initializes a new instance of AnalogInputSubsystem class using the specified parameters.</summary>
		/// <remarks>Note: constructor activated by Device class only</remarks>
		public AnalogInputSubsystem(Device devCollection, int element)
			: base(devCollection, SubsystemType.AnalogInput, element) {
			log.BeginScope(StringTable.ReadString(1476));
			ComputeCommonExcitationValues();
			SetDefaultConfig();
			log.EndScope(StringTable.ReadString(1476));
		}
		#endregion

		private static Logger log = new Logger(StringTable.ReadString(1527));

		#region Dispose
		/// <summary>Free the resources used by the AnalogInputSubsystem class. May be called multiple times.</summary>
		protected override void Dispose(bool disposing) {
			// Each board is disposed at most once. The base class is disposed even if disposing a
			// board throws.
			if (!mDisposed) {
				try {
					foreach (OpenLayers.Base.AnalogInputSubsystem dsa in mDevSubsystems) {
						dsa.Dispose();
					}
					mDisposed = true;
				}
				finally {
					base.Dispose(disposing);
				}
			}
		}
		#endregion Dispose

		/// <summary>Reports the current state of this object as a string.</summary>
		public override string ToString() {
			return String.Format("AnalogInputSubsystem: {0}", this.mElement);
		}

		#region AutoCalibrate

		/// <summary>Performs auto-calibration of subsystem</summary>
		public void AutoCalibrate() {
			log.BeginScope(StringTable.ReadString(889));
			foreach (OpenLayers.Base.AnalogInputSubsystem dsa in mDevSubsystems) {
				try {
					dsa.AutoCalibrate();
				} catch (OpenLayers.Base.OlException e) {
					// Calibration stops at the first board that fails, and that board's driver
					// error code is rethrown as this unit's exception.
					throw new OlException(new OlError((ErrorCode)e.ErrorCode), this);
				}
			}
			log.EndScope(StringTable.ReadString(889));
		}
		#endregion AutoCalibrate

		#region Start/Stop/Abort

		/// <summary>Starts the (continuous buffered-mode) data acquisition process.</summary>
		/// <remarks>The device MUST be configured before this method is called.
		/// <para>When this method is called, data acquisition will continue until
		/// explicitly stopped via the Stop or Abort methods, or until an error
		/// occurs</para>
		/// <para>Subsystems configured for cyclic mode MAY use this method, but are not
		/// required to do so. </para>
		/// </remarks>
		public override void Start() {
			log.BeginScope(StringTable.ReadString(995));

			subsystemForwarder.ResetIoCompletion();
			subsystemForwarder.ClearChannelFlags();
			subsystemForwarder.StartWorkers();
			
			try {
				//From slave to master
				for (int i = 0; i < mDevice.NumberOfDevices; ++i) {
					if (i != mDevice.MasterIndex) {
						// Boards with no channels in this unit's channel list are not started.
						if(ChannelList.SubsystemChannelCounts[i]>0)
							((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[i]).Start();
					}
				}
				((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[mDevice.MasterIndex]).Start();
			} catch (OpenLayers.Base.OlException e) { 
				// If any board fails to start, an abort is requested and every board is aborted,
				// whether or not it had started. Errors during this cleanup are swallowed so that
				// the original start error is the one rethrown.
				subsystemForwarder.AbortWorkers();
				foreach (OpenLayers.Base.AnalogInputSubsystem analog in mDevSubsystems) {
					try {
						analog.Abort();
					} catch { } //ignore errors
				}
				throw new OlException(new OlError((ErrorCode)e.ErrorCode), this);
			}			
			log.EndScope(StringTable.ReadString(995));
		}

		/// <summary>Stops a continuous acquisition process</summary>
		public override void Stop() {
			log.BeginScope(StringTable.ReadString(1006));
			// The abort flag is raised before the boards are stopped, so that
			// SynchronousBufferDone can return.
			subsystemForwarder.Active = true;//Get ready for SynchronousBufferDone to return

			foreach (OpenLayers.Base.AnalogInputSubsystem dsa in mDevSubsystems) {
				try {
					// Only boards that have channels configured are stopped, matching the boards
					// that Start started.
					if (dsa.ChannelList.Count > 0) {
						dsa.Stop();
					}
				}
				catch (OpenLayers.Base.OlException e) {
					throw new OlException(new OlError((ErrorCode)e.ErrorCode), this);
				}
			}
			
			// A synchronous stop blocks until bufferDoneSignal is set, which means this call waits
			// for the final buffer-done.
			if (!AsynchronousStop) {
				bufferDoneSignal.WaitOne();
			}

			log.EndScope(StringTable.ReadString(1006));
		}

		/// <summary>Aborts an analog data acquisition process.</summary>
		public override void Abort() {
			log.BeginScope(StringTable.ReadString(1015));
			subsystemForwarder.Active = true;//Get ready for SynchronousBufferDone to return

			foreach (OpenLayers.Base.AnalogInputSubsystem dsa in mDevSubsystems) {
				try {
					if (dsa.ChannelList.Count > 0) {
						dsa.Abort();
					}
				} catch (OpenLayers.Base.OlException e) {
					throw new OlException(new OlError((ErrorCode)e.ErrorCode), this);
				}
			}

			log.EndScope(StringTable.ReadString(1015));
		}

		#endregion

		/// <summary>returns a single AnalogInput value in volts (physical value)</summary>
		public double GetSingleValueAsVolts(int physicalChannel, double gain) {
			// The unit-wide physical channel number is mapped to the board that owns it and to the
			// channel index on that board. An out-of-range number throws from the array index.
			int devNumber = SupportedChannels.ChannelInfos[physicalChannel].SubsystemIndex;
			OpenLayers.Base.AnalogInputSubsystem analogInputAbstracter = (OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[devNumber];
			int channelNumberWithinDevice = SupportedChannels.ChannelInfos[physicalChannel].SubsystemChannelIndex;
			try {
				return analogInputAbstracter.GetSingleValueAsVolts(channelNumberWithinDevice, gain);
			}
			catch (OpenLayers.Base.OlException e) {
				throw new OlException(new OlError((ErrorCode)e.ErrorCode), this); 
			}
		}

		/// <summary>returns a single AnalogInput value in sensor-local terms
		/// (likely 'engineering units')</summary>
		public double GetSingleValueAsSensor ( int physicalChannel, double gain, double sensorGain, double sensorOffset ) {
			int devNumber = SupportedChannels.ChannelInfos[physicalChannel].SubsystemIndex;
			OpenLayers.Base.AnalogInputSubsystem analogInputAbstracter = (OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[devNumber];
			int channelNumberWithinDevice = SupportedChannels.ChannelInfos[physicalChannel].SubsystemChannelIndex;
			try {
				return analogInputAbstracter.GetSingleValueAsSensor(channelNumberWithinDevice, gain, sensorGain, sensorOffset);
			}
			catch (OpenLayers.Base.OlException e) {
				throw new OlException(new OlError((ErrorCode)e.ErrorCode), this);
			}			
		}

		/// <summary>returns a single AnalogInput value in raw DAQ-local terms
		/// (array counts)</summary>
		public int GetSingleValueAsRaw(int physicalChannel, double gain) {
			int devNumber = SupportedChannels.ChannelInfos[physicalChannel].SubsystemIndex;
			OpenLayers.Base.AnalogInputSubsystem analogInputAbstracter = (OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[devNumber];
			int channelNumberWithinDevice = SupportedChannels.ChannelInfos[physicalChannel].SubsystemChannelIndex;
			try {
				return analogInputAbstracter.GetSingleValueAsRaw(channelNumberWithinDevice, gain);
			}
			catch (OpenLayers.Base.OlException e) {
				throw new OlException(new OlError((ErrorCode)e.ErrorCode), this);
			}
		}

		/// <summary>Occurs when a pretrigger-buffer-done event happens.</summary>
		public event PreTriggerBufferDoneHandler PreTriggerBufferDoneEvent {
			add { EventRelay.PreTriggerBufferDone += value; }
			remove { EventRelay.PreTriggerBufferDone -= value; }
		}

		#endregion

		protected internal override void SetDefaultConfig() {
			base.SetDefaultConfig();
		}

		/// <summary>Determines the capabilities shared by all subdevices.</summary>
		internal void ComputeCommonExcitationValues() {
			// Auto-calibration is reported as supported only if every board supports it.
			mSupportedAutoCalibrate = true;
			foreach (OpenLayers.Base.AnalogInputSubsystem dsa in mDevSubsystems) {
				if (!dsa.SupportsAutoCalibrate) {
					mSupportedAutoCalibrate = false;
				}
			}

			// The excitation-current values start from board 0's list and are narrowed, board by
			// board, to the values every board supports. For example, {1, 2, 4} intersected with
			// {2, 4, 8} gives {2, 4}. The result keeps the order of the later board's list.
			mSupportedExcitationCurrentValues = ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[0]).SupportedExcitationCurrentValues;
			for (int i = 1; i < mDevice.NumberOfDevices; ++i) {
				double[] values = ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[i]).SupportedExcitationCurrentValues;
				// This is sized for the worst case, where every value is common, and trimmed to
				// the actual count after the loop.
				double[] common = new double[values.Length];
				int count = 0;
				foreach (double value in values) {
					if (Array.IndexOf<double>(mSupportedExcitationCurrentValues, value) > -1) {
						common[count++] = value;
					}
				}
				Array.Resize(ref common, count);
				mSupportedExcitationCurrentValues = common;
			}
		}

		#region Supported Properties and Methods

		private bool mDisposed;//b/c of Garbage Collector issues

		/// <summary>Reflects if the hardware supports auto-calibration by the user.</summary>
		/// <value>true or false</value>
		/// <remarks>Note: auto-calibration of some hardware may not be user-responsibility.
		/// In such cases the driver may choose to perform any calibration at driver initialization
		/// and to return false as the value of this property.
		/// </remarks>
		public bool SupportsAutoCalibrate {
			get { return mSupportedAutoCalibrate; }
		}

		private bool mSupportedAutoCalibrate;

		/// <summary>indicates if the subsystem supports AC coupling</summary>
		public bool SupportsACCoupling {
			get { return mSupportsACCoupling; }
		}

		/// <summary>indicates if the subsystem supports DC coupling</summary>
		public bool SupportsDCCoupling {
			get { return mSupportsDCCoupling; }
		}

		/// <summary>indicates if the subsystem supports IEPE coupling</summary>
		public bool SupportsIepe {
			get { return mSupportsIepe; }
		}

		/// <summary>indicates if the subsystem supports the Internal Excitation Current source</summary>
		public bool SupportsInternalExcitationCurrentSrc {
			get { return mSupportsInternalCurrentSrc; }
		}

		/// <summary>indicates if the subsystem supports the External Excitation Current source</summary>
		public bool SupportsExternalExcitationCurrentSrc {
			get { return mSupportsExternalCurrentSrc; }
		}

		double[] mSupportedExcitationCurrentValues;

		/// <summary>The various excitation-current values supported by the subsystem.</summary>
		public double[] SupportedExcitationCurrentValues {
			get {
				// An empty or unset list is reported as NotSupported. Otherwise the caller gets a
				// copy, so changing the returned array does not change the stored values.
				if ( mSupportedExcitationCurrentValues == null || mSupportedExcitationCurrentValues.Length == 0 ) {
					throw new OlException ( new OlError ( ErrorCode.NotSupported ), this );
				}
				double[] values = new double[mSupportedExcitationCurrentValues.Length];
				mSupportedExcitationCurrentValues.CopyTo ( values, 0 );
				return values;
			}
		}
		#endregion

		#region Receive One Buffer of Data

		private OlBuffer mOlBuffTemp;
		private AutoResetEvent mFirstBufferCompleted = new AutoResetEvent(false);
		private OlException mOverlappedError;

		/// <summary>
		/// Initialize the ChannelList object of each of the subdevices so that they are
		/// ready for this application.
		/// <returns>An 'OlBuffer' containing an array of double values in volts. </returns>
		/// </summary>
		public OlBuffer GetOneBuffer ( SupportedChannelInfo ChannelInfo, int NumberOfSamples, int TimeoutMSecs )
		{
			if ( NumberOfSamples < 1) {
				throw new ArgumentException ( "Error: 'NumberOfSamples' must be greater than zero.");
			}

			this.BufferDoneEvent+= new BufferDoneHandler ( BufferDoneHandler_OverlappedAD );
			this.DriverRunTimeErrorEvent+= new DriverRunTimeErrorEventHandler ( DriverRunTimeErrorEvent_OverlappedAD  );
			this.GeneralFailureEvent+= new GeneralFailureHandler ( GeneralFailureEvent_OverlappedAD );
			this.QueueDoneEvent+= new QueueDoneHandler ( QueueDoneHandler_OverlappedAD );
			this.QueueStoppedEvent+= new QueueStoppedHandler (QueueStoppedHandler_OverlappedAD );

			OpenLayers.DeviceCollection.ChannelListEntry entry = new ChannelListEntry ( ChannelInfo as SupportedChannelInfo );
			OpenLayers.DeviceCollection.ChannelListEntry dbEntry = null;
			bool doubled = false;
			// When the requested channel is not on the master board, the master board gets a
			// channel too, and the sample count is doubled to make room for both channels. For
			// example, 1000 requested samples become a 2000-sample buffer, and only the requested
			// channel's 1000 values are kept at the end.
			if ( ChannelInfo.SubsystemIndex != this.Device.MasterIndex ) {
				doubled = true;
				NumberOfSamples *= 2;
				// The loop does not break, so if several supported channels sit on the master
				// board, the last one found is used. If none is found, dbEntry stays null.
				for ( int i = 0; i < this.SupportedChannels.ChannelInfos.Length; ++i ) {
					if ( this.SupportedChannels.ChannelInfos[i].SubsystemIndex == this.Device.MasterIndex ) {
						dbEntry = new ChannelListEntry ( this.SupportedChannels[i] );
					}
				}
			}

			// One-shot capture forces SynchronousBufferDone on. The caller's setting is remembered
			// here so that it can be restored on both the failure path and the success path.
			bool syncBufDone = SynchronousBufferDone;
			if ( !syncBufDone ) SynchronousBufferDone = true;
			OpenLayers.DeviceCollection.DataFlow orgDataFlow = this.DataFlow;
			OlBuffer olBuffer = null;
			try {
				olBuffer = new OlBuffer ( NumberOfSamples, this );
				// Free all - don't bother republishing the buffers, we don't need them.
				this.BufferQueue.FreeAllQueuedBuffers();
				this.BufferQueue.QueueBuffer ( olBuffer );
				this.DataFlow = DataFlow.Continuous;		
				this.ChannelList.Clear();
				if ( doubled ) {
					if ( dbEntry.PhysicalChannelNumber < entry.PhysicalChannelNumber ) {
						// The channel with the lower physical number is added first, so the list
						// is in ascending physical order whichever board the requested channel
						// sits on.
						this.ChannelList.Add ( dbEntry );
						this.ChannelList.Add ( entry );
					} else {
						this.ChannelList.Add ( entry );
						ChannelList.Add ( dbEntry );	
					}
				} else {
					this.ChannelList.Add ( entry );
				}
				mOverlappedError = null;
				this.Config();
				this.Start();
				// This blocks until BufferDoneHandler_OverlappedAD signals the first completed
				// buffer, or until TimeoutMSecs passes. On timeout the acquisition is aborted
				// before the exception is thrown.
				bool success = this.mFirstBufferCompleted.WaitOne ( TimeoutMSecs, false );
				if ( !success ) {
					this.Abort();
					throw new Exception ( "The operation timed-out. This is usually caused by the complete lack of triggers." );
				}
				OlException overlappedError = mOverlappedError;
				if ( overlappedError != null ) {
					try {
						this.Abort();
					} catch ( OlException ) { }
					throw overlappedError;
				}
			} catch ( Exception e ) {
				if ( !syncBufDone ) SynchronousBufferDone = false;
				this.DataFlow = orgDataFlow;

				this.BufferDoneEvent-= new BufferDoneHandler ( BufferDoneHandler_OverlappedAD );
				this.DriverRunTimeErrorEvent-= new DriverRunTimeErrorEventHandler ( DriverRunTimeErrorEvent_OverlappedAD  );
				this.GeneralFailureEvent-= new GeneralFailureHandler ( GeneralFailureEvent_OverlappedAD );
				this.QueueDoneEvent-= new QueueDoneHandler ( QueueDoneHandler_OverlappedAD );
				this.QueueStoppedEvent-= new QueueStoppedHandler (QueueStoppedHandler_OverlappedAD );

				throw e;
			}
			// The acquisition was started in continuous mode, so it is aborted once the first
			// buffer is in. Errors from Abort are ignored because the data has already been
			// captured.
			try {
				this.Abort();
			} catch ( OlException ) { }

			if ( !syncBufDone ) SynchronousBufferDone = false;
			this.DataFlow = orgDataFlow;

			// These five removals must match the five additions at the start of the method, so
			// that repeated calls do not stack up handlers.
			this.BufferDoneEvent-= new BufferDoneHandler ( BufferDoneHandler_OverlappedAD );
			this.DriverRunTimeErrorEvent-= new DriverRunTimeErrorEventHandler ( DriverRunTimeErrorEvent_OverlappedAD  );
			this.GeneralFailureEvent-= new GeneralFailureHandler ( GeneralFailureEvent_OverlappedAD );
			this.QueueDoneEvent-= new QueueDoneHandler ( QueueDoneHandler_OverlappedAD );
			this.QueueStoppedEvent-= new QueueStoppedHandler (QueueStoppedHandler_OverlappedAD );

			if ( doubled ) {
				//Format the data, remove the other channels
				NumberOfSamples /= 2;
				OlBuffer newOlBuffer = new OlBuffer ( NumberOfSamples, this );
				double[] data = olBuffer.GetDataAsVolts ( entry );
				newOlBuffer.PutDataAsVolts ( data );
				newOlBuffer.ValidSampleCount = data.Length;
				newOlBuffer.InternalState = OlBuffer.BufferState.Completed;
				return newOlBuffer;
			} else {
				return olBuffer;
			}
		}

		private void QueueStoppedHandler_OverlappedAD ( object sender, GeneralEventArgs e ) {}

		private void QueueDoneHandler_OverlappedAD ( object sender, GeneralEventArgs e ) {}

		/// <summary>
		/// These handlers run only while GetOneBuffer is waiting. A driver failure is recorded and
		/// the waiting GetOneBuffer call is released, which then raises it as an exception.
		/// </summary>
		private void GeneralFailureEvent_OverlappedAD ( object sender, GeneralEventArgs e ) {
			mOverlappedError = new OlException ( new OlError ( ErrorCode.GeneralFailure ), this );
			mFirstBufferCompleted.Set();
		}

		private void DriverRunTimeErrorEvent_OverlappedAD( object sender, DriverRunTimeErrorEventArgs e ) {
			mOverlappedError = new OlException ( new OlError ( e.ErrorCode ), this );
			mFirstBufferCompleted.Set();
		}

		private void BufferDoneHandler_OverlappedAD ( object sender, BufferDoneEventArgs e )
		{
			// The completed buffer is kept, and the waiting GetOneBuffer call is released.
			mOlBuffTemp = e.OlBuffer;
			mFirstBufferCompleted.Set();
		}		

		#endregion
	}

}
