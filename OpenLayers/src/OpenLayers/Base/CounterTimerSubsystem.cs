namespace OpenLayers.Base
{
    using System;
    using OpenLayers.ZenreLia;
    using static OpenLayers.ZenreLia.DtIoctl;

    /// <summary>
    /// The CounterTimer subsystem provides access to the functionality 
    /// of a single counter/timer.
    /// </summary>
	public class CounterTimerSubsystem : SubsystemBase
	{
        #region private data

        private bool mDisposed;
        private bool mSupportsCount;
        private bool mSupportsRateGenerate;
        private bool mSupportsOneShot;
        private bool mSupportsOneShotRepeat;
        private bool mSupportsUpDown;
        private bool mSupportsMeasure;
        private bool mSupportsContinuousMeasure;
        private bool mSupportsHighToLowPulse;
        private bool mSupportsLowToHighPulse;
        private bool mSupportsGateRising;
        private bool mSupportsGateFalling;
        private bool mSupportsClockRising;
        private bool mSupportsClockFalling;
        private bool mSupportsGateNone;
        private bool mSupportsGateHighLevel;
        private bool mSupportsGateLowLevel;
        private bool mSupportsGateHighEdge;
        private bool mSupportsGateLowEdge;
        private bool mSupportsGateLevel;
        private bool mSupportsVariablePulseWidth;
        private bool mSupportsCascading;
        private CascadeMode mCascadeMode;
        private GateType mGateType;
        private EdgeSelect mStartEdge;
        private uint mEnableMask;
        private System.Collections.ArrayList mSupportedEdges;
        private EdgeSelect mStopEdge;
        private double mPulseWidth;
        private PulseType mPulseType;
        private CounterMode mMode;
        private OlError mError = new OlError( ErrorCode.NoError );

        #endregion private data

        #region constructors

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="device">An instance of the device
        /// containing this subsystem.</param>
        /// <param name="element">The index of this subsystem within its group.</param>
        public CounterTimerSubsystem( Device device, int element ) : base( device, SubsystemType.CounterTimer, element ) 
        {
            // Capabilities must be loaded before defaults, because SetDefaultConfig picks its
            // pulse type, edges and mode from the support flags and the edge mask that
            // LoadCapabilities fills in.
            mLogger.BeginScope( Acquisition.StringTable.ReadString( 4550 ) );
            LoadCapabilities();
            SetDefaultConfig();
            // The property reader is released and nulled once the defaults are set, so
            // LoadCapabilities cannot be called again on this instance without a new reader.
            driverHandle.Dispose();
            driverHandle = null;
            mLogger.EndScope( Acquisition.StringTable.ReadString( 4550 ) );
        }

        #endregion constructors

        #region Static Data

        private static Acquisition.Logger mLogger = 
                    new Acquisition.Logger( Acquisition.StringTable.ReadString( 4603 ) );

        #endregion Static Data

        #region Dispose
        /// <summary>
        /// Releases the resources used by this subsystem.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The flag makes repeated Dispose calls do nothing after the first one.
            if( mDisposed == false )
            {
                // The finally block still runs the base Dispose when disposing the buffer queues
                // throws.
                try
                {
                    if( streamController != null)
                    {
                        streamController.Dispose();
                    }
                    mDisposed = true;
                }
                finally
                {
                    // This invokes the base class's Dispose(Boolean) method.
                    base.Dispose( disposing );
                }
            }
        }
        #endregion Dispose

        #region ToString
        /// <summary>Converts the Subsystem to its display format.</summary>
        /// <returns>The display name of this Subsystem.</returns>
        public override string ToString()
        {
            return string.Format( Acquisition.StringTable.ReadString( 4323 ), mElement );
        }
        #endregion ToString

        #region IO Control
        /// <summary>
        /// This function is used to start the subsystem in continuous mode.
        /// </summary>
        /// <exception cref="OpenLayers.Base.OlException">
        /// Occurs when the subsystem is busy (the subsystems state is Running
        /// or Stopping) or if the device is not properly configured.
        /// </exception>
        public override void Start()
        {
            mLogger.BeginScope( Acquisition.StringTable.ReadString( 995 ) );
            DriverMessageInterop driverMessage = new DriverMessageInterop();
            driverMessage.ssType = SubsystemType;
            driverMessage.ssElement = mElement;
            driverMessage.ssState = state;

            ErrorCode errorCode = ErrorCode.NoError;

            // Make sure that the subsystem supports
            // continuous operation.
            if( SupportsContinuous == false )
            {
                errorCode = ErrorCode.NotSupported;
            }
            // Only one of these state errors is reported, and the else-if chain checks them in
            // this order: data flow, running, stopping, configuration.
            if( IsContinuousFlow() == false )
            {
                errorCode = ErrorCode.DataFlowMismatch;
            }
            else if( IsRunningState() == true )
            {
                errorCode = ErrorCode.AlreadyRunning;
            }
            else if( IsStopping() == true )
            {
                errorCode = ErrorCode.SubsystemStopping;
            }
            else if( IsConfigured() == false )
            {
                errorCode = ErrorCode.NotConfigured;
            }

            if( errorCode != ErrorCode.NoError )
            {
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( errorCode ), this );
            }

            errorCode = Acquisition.NativeDriver.DeviceIoControl( 
                DeviceHandle, 
                DTOL_IRP_MN_START, 
                driverMessage );

            if( errorCode != ErrorCode.NoError )
            {
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( errorCode ), this );
            }

            // The state becomes Running only after the driver call succeeds. A failed call leaves
            // the previous state in place.
            state = States.Running;
            mLogger.EndScope( Acquisition.StringTable.ReadString( 995 ) );
        }

        /// <summary>
        /// This function is used to stop a subsystem in continuous mode.
        /// </summary>
        /// <exception cref="OpenLayers.Base.OlException">
        /// Occurs when the subsystem is already stopping 
        /// (the subsystems state is Stopping), or the subsystem 
        /// has not been started.
        /// </exception>
        public override void Stop()
        {
            mLogger.BeginScope( Acquisition.StringTable.ReadString( 1006 ) );

            ErrorCode errorCode = ErrorCode.NoError;

            // Make sure that the subsystem supports
            // continuous operation.
            if( SupportsContinuous == false )
            {
                errorCode = ErrorCode.NotSupported;
            }
            if( IsContinuousFlow() == false )
            {
                errorCode = ErrorCode.DataFlowMismatch;
            }
            else if( IsStopping() == true )
            {
                errorCode = ErrorCode.SubsystemStopping;
            }
            else if( IsRunningState() != true )
            {
                errorCode = ErrorCode.NotRunning;
            }

            if( errorCode != ErrorCode.NoError )
            {
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( errorCode ), this );
            }

            // The state is set to Stopping before the command is posted, so a second Stop, or a
            // Start, made meanwhile sees IsStopping and is rejected. The stop itself completes
            // through the buffer queue, not in this call.
            state = States.Stopping;
            streamController.PostCommand( 16489 );
            mLogger.EndScope( Acquisition.StringTable.ReadString( 1006 ) );
        }

        /// <summary>
        /// Do not use this method (it is obsolete).
        /// </summary>
        public override void Abort()
        {
            mLogger.BeginScope( Acquisition.StringTable.ReadString( 1015 ) );

            ErrorCode errorCode = ErrorCode.NoError;

            // Make sure that the subsystem supports
            // continuous operation.
            if( SupportsContinuous == false )
            {
                errorCode = ErrorCode.NotSupported;
            }
            else if( IsStopping() == true )
            {
                errorCode = ErrorCode.SubsystemStopping;
            }
            else if( IsRunningState() != true )
            {
                errorCode = ErrorCode.NotRunning;
            }
            else
            {
                if( errorCode != ErrorCode.NoError )
                {
                    mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                    throw new OlException( new OlError( errorCode ), this );
                }

                // Aborting is set before the command is posted, for the same reason as in Stop.
                state = States.Aborting;
                streamController.PostCommand( 16493 );
            }
            mLogger.EndScope( Acquisition.StringTable.ReadString( 1015 ) );
        }

        /// <summary>
        /// This function retrieves the current count from the subsystem.
        /// </summary>
        /// <returns>
        /// Returns the count as a long.
        /// </returns>
        /// <exception cref="OpenLayers.Base.OlException">
        /// Occurs when the subsystem does not support reading a count
        /// or is in the wrong counter mode.
        /// </exception>
        public long ReadCount()
        {
            ErrorCode nativeError = ErrorCode.NoError;
            // Reading a count requires support for at least one of the four counting or measuring
            // modes.
            if( SupportsCount == false &&
                SupportsUpDown == false &&
                SupportsMeasure == false &&
                SupportsContinuousMeasure == false )
            {
                nativeError = ErrorCode.NotSupported;
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( nativeError ), this );
            }
            // The selected mode must also be one of these four. A supported but unselected mode
            // still fails with WrongCounterMode.
            if( CounterMode != CounterMode.Count &&
                CounterMode != CounterMode.UpDown &&
                CounterMode != CounterMode.Measure &&
                CounterMode != CounterMode.ContinuousMeasure )
            {
                nativeError = ErrorCode.WrongCounterMode;
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( nativeError ), this );
            }

            // Call driver to read data.
            READ_EVENTS_INFO eventsInfo = new READ_EVENTS_INFO();
            ReadEventsInterop readEventsInfo = new ReadEventsInterop( ref eventsInfo );
            readEventsInfo.ssType = SubsystemType.CounterTimer;
            readEventsInfo.ssElement = mElement;
            // The current state is passed along so that the driver receives it with the request.
            readEventsInfo.ssState = state;

            nativeError = Acquisition.NativeDriver.DeviceIoControl( 
                DeviceHandle, 
                DTOL_IRP_MN_READEVENTS, 
                readEventsInfo );

            if( nativeError != ErrorCode.NoError )
            {
                // Errors from the driver are thrown without being logged, unlike the checks above.
                throw new OlException( new OlError( nativeError ), this );
            }

            return eventsInfo.eventCount;
        }

        #endregion IO Control

        #region internal

        /// <summary>
        /// Calls the driver to arm the counter.
        /// </summary>
        internal override void Resume()
        {
            mLogger.BeginScope( Acquisition.StringTable.ReadString( 1026 ) );
            DriverMessageInterop driverMessage = new DriverMessageInterop();
            driverMessage.ssType = SubsystemType;
            driverMessage.ssElement = mElement;
            driverMessage.ssState = state;

 			ErrorCode nativeError = Acquisition.NativeDriver.DeviceIoControl( 
				DeviceHandle, 
				DTOL_IRP_MN_STOP,
				driverMessage );

            if( nativeError != ErrorCode.NoError )
            {
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( nativeError ), this );
            }
            mLogger.EndScope( Acquisition.StringTable.ReadString( 1026 ) );
        }

        /// <summary>
        /// Calls the driver to disarm the counter.
        /// </summary>
        internal override void Flush()
        {
            mLogger.BeginScope( Acquisition.StringTable.ReadString( 1051 ) );
            DriverMessageInterop driverMessage = new DriverMessageInterop();
            driverMessage.ssType = SubsystemType;
            driverMessage.ssElement = mElement;
            driverMessage.ssState = state;

             ErrorCode nativeError = Acquisition.NativeDriver.DeviceIoControl( 
				DeviceHandle, 
				DTOL_IRP_MN_ABORT, 
				driverMessage );

            if( nativeError != ErrorCode.NoError )
            {
                mLogger.WriteLineIfEnabled( LoggerLevel.Error, Acquisition.StringTable.ReadString( 166 ) );
                throw new OlException( new OlError( nativeError ), this );
            }
            mLogger.EndScope( Acquisition.StringTable.ReadString( 1051 ) );
        }

        #endregion internal

        #region private properties
        /// <summary>
        /// Returns the current mode to be used with the device.
        /// </summary>
        private CounterMode CurrentCounterMode
        {
            get
            {
                // When the device supports several modes, the first one in this order becomes the
                // default: Count, RateGenerator, OneShot, OneShotRepeat, UpDown, Measure. When
                // none of these flags is set, ContinuousMeasure is returned.
                if( SupportsCount == true )
                {
                    return CounterMode.Count;
                }
                if( SupportsRateGenerate == true )
                {
                    return CounterMode.RateGenerator;
                }
                if( SupportsOneShot == true )
                {
                    return CounterMode.OneShot;
                }
                if( SupportsOneShotRepeat == true )
                {
                    return CounterMode.OneShotRepeat;
                }
                if( SupportsUpDown == true )
                {
                    return CounterMode.UpDown;
                }
                if( SupportsMeasure == true )
                {
                    return CounterMode.Measure;
                }
                return CounterMode.ContinuousMeasure;
            }
        }

        /// <summary>
        /// Returns the appropriate clock source type.
        /// </summary>
        private ClockSource ClockMode
        {
            get
            {
                // An external clock is chosen whenever the clock supports it. Otherwise the
                // internal clock is used.
                if( this.Clock.SupportsExternalClock == true )
                {
                    return ClockSource.External;
                }
                else
                {
                    return ClockSource.Internal;
                }
            }
        }

        #endregion private properties

        #region protected
        /// <summary>
        /// This method is used to initialize properties with their
        /// default values.
        /// </summary>
        protected internal override void SetDefaultConfig() 
        {
            base.SetDefaultConfig();
            // Configure pulse mode
            if( SupportsLowToHighPulse == true )
            {
                deviceConfig.usPulseType = (ushort)PulseType.LowToHigh;
            }
            else
            {
                deviceConfig.usPulseType = (ushort)PulseType.HighToLow;
            }
            // The field is read back from the channel limits so that it and the stored value
            // always match.
            mPulseType = (PulseType)deviceConfig.usPulseType;

            // Configure edges.
            // Get edge types.
            mSupportedEdges = new System.Collections.ArrayList();
            // With a zero mask the list stays empty, and the start and stop edges keep their fixed
            // defaults without any check against the list.
            if( mEnableMask != 0 )
            {
                int sup = 0;
                for( int i = 0; i < 32; i++ )
                {
                    if ( ( mEnableMask & ( 1 << i ) ) != 0 )
                    {
                        // Bit i of the enable mask maps to EdgeSelect value i + 750, so a mask of
                        // 5 (bits 0 and 2) yields the values 750 and 752. Inserting at the running
                        // index appends, so the list stays in ascending bit order.
                        mSupportedEdges.Insert( sup, (EdgeSelect)i + 750 );
                        sup++;
                    }
                }
            }
            // Start Edge
            mStartEdge = EdgeSelect.GateRising;
            // GateRising is kept when the list is empty or contains it. Otherwise the first
            // supported edge is used.
            if ( mSupportedEdges.Count != 0 &&
                !mSupportedEdges.Contains( mStartEdge ) )
            {
                mStartEdge = (EdgeSelect)mSupportedEdges[ 0 ];
            }
            deviceConfig.usStartEdge = (ushort)mStartEdge;
            // Stop Edge
            mStopEdge = EdgeSelect.GateFalling;
            if ( mSupportedEdges.Count != 0 &&
                !mSupportedEdges.Contains( mStopEdge ) )
            {
                mStopEdge = (EdgeSelect)mSupportedEdges[ mSupportedEdges.Count > 1 ? 1 : 0 ];
            }
            deviceConfig.usStopEdge = (ushort)mStopEdge;

            // Configure gate type
            mGateType = GateType.None;
            deviceConfig.usGateType = (ushort)mGateType;

            // Configure pulse width
            mPulseWidth = 50.0;
            // The stored width is the whole-number form of mPulseWidth, which is 50.0 here.
            deviceConfig.usPulseWidth = 50;

            // Configure mode
            mMode = CurrentCounterMode;
            // The clock source must be set along with the mode, because it is part of the default
            // configuration.
            Clock.Source = ClockMode;
            deviceConfig.usCounterMode = (ushort)mMode;

            // Configure cascade mode
            mCascadeMode = CascadeMode.Single;
            deviceConfig.usCascadeMode = (ushort)mCascadeMode;
        }
        #endregion protected

        #region private methods

        /// <summary>
        /// Initializes all of the properties to indicate which
        /// ones the device supports and which ones it does not.
        /// This gets called from the constructor.
        /// </summary>
        internal void LoadCapabilities()
        {
            // Determine the available modes
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register42, ref mSupportsCount );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register43, ref mSupportsRateGenerate );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register44, ref mSupportsOneShot );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register45, ref mSupportsOneShotRepeat );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register83, ref mSupportsUpDown );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register84, ref mSupportsMeasure );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register90, ref mSupportsContinuousMeasure );

            // Determine the ouput pulse type
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register61, ref mSupportsHighToLowPulse );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register62, ref mSupportsLowToHighPulse );

            // Determine edge type modes
            int edgeMask = 0;
            // Bits 0 to 3 of this mask mark gate rising, gate falling, clock rising and clock
            // falling. A mask of 5 sets GateRising and ClockRising. The full mask is also kept for
            // building the supported edge list.
            driverHandle.ReadIndexValue( Acquisition.RegisterAddress.Register84, ref edgeMask );
            mSupportsClockFalling = 
                ( ( edgeMask & 8L ) > 0 ? true : false );
            mSupportsClockRising = 
                ( ( edgeMask & 4L ) > 0 ? true : false );
            mSupportsGateFalling =
                ( ( edgeMask & 2L ) > 0 ? true : false );
            mSupportsGateRising =
                ( ( edgeMask & 1L ) > 0 ? true : false );
            mEnableMask = (uint)edgeMask;

            // Determine the gate types
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register63, ref mSupportsGateNone );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register64, ref mSupportsGateHighLevel );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register65, ref mSupportsGateLowLevel );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register66, ref mSupportsGateHighEdge );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register67, ref mSupportsGateLowEdge );
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register68, ref mSupportsGateLevel );

            // Determine additional flags
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register88, ref mSupportsVariablePulseWidth );
            // The flag holds the negation of the value read, and the PulseWidth setter tests this
            // negated value.
            mSupportsVariablePulseWidth = !mSupportsVariablePulseWidth;
            driverHandle.ReadIndexFlag( Acquisition.RegisterAddress.Register41, ref mSupportsCascading );
        }
        #endregion private

        #region public properties
        /// <summary>
        /// Determines whether counter mode count is supported.
        /// </summary>
		public bool SupportsCount
		{
			get
			{
                return mSupportsCount;
			}
		}

        /// <summary>
        /// Determines whether counter/timer mode 
        /// RATE GEN is supported.
        /// </summary>
		public bool SupportsRateGenerate
		{
			get
			{
				return mSupportsRateGenerate;
			}
		}

        /// <summary>
        /// Determines whether counter/timer mode 
        /// ONE SHOT is supported.
        /// </summary>
		public bool SupportsOneShot
		{
			get
			{
				return mSupportsOneShot;
			}
		}

		/// <summary>
        /// Determines whether counter/timer mode 
		/// ONE SHOT REPEAT is supported.
		/// </summary>
		public bool SupportsOneShotRepeat
		{
			get
			{
				return mSupportsOneShotRepeat;
			}
		}

		/// <summary>
        /// Determines whether counter/timer mode 
		/// is up/down is supported.
		/// </summary>
		public bool SupportsUpDown
		{
			get
			{
				return mSupportsUpDown;
			}
		}

		/// <summary>
        /// Determines whether counter/timer mode
		/// measure is supported.
		/// </summary>
		public bool SupportsMeasure
		{
			get
			{
				return mSupportsMeasure;
			}
		}

		/// <summary>
        /// Determines whether counter/timer mode 
		/// continuous measure is supported.
		/// </summary>
		public bool SupportsContinuousMeasure
		{
			get
			{
				return mSupportsContinuousMeasure;
			}
		}

        /// <summary>
        /// Determines whether the device supports
        /// generating a high-low output pulse.
        /// </summary>
        public bool SupportsHighToLowPulse
        {
            get
            {
                return mSupportsHighToLowPulse;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// generating a low-high output pulse.
        /// </summary>
        public bool SupportsLowToHighPulse
        {
            get
            {
                return mSupportsLowToHighPulse;
            }
        }

		/// <summary>
        /// Determines whether the device supports
		/// start on rising edge of gate signal.
		/// </summary>
		public bool SupportsGateRising
		{
			get
			{
				return mSupportsGateRising;
			}
		}

        /// <summary>
        /// Determines whether the device supports
        /// start on falling edge of gate signal.
        /// </summary>
        public bool SupportsGateFalling
        {
            get
            {
                return mSupportsGateFalling;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// start on rising edge of clock input.
        /// </summary>
        public bool SupportsClockRising
        {
            get
            {
                return mSupportsClockRising;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// start on falling edge of clock input.
        /// </summary>
        public bool SupportsClockFalling
        {
            get
            {
                return mSupportsClockFalling;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// no gate input to control the counter.
        /// </summary>
        public bool SupportsGateNone
        {
            get
            {
                return mSupportsGateNone;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// counter enabled when an external signal 
        /// on the gate input is high.
        /// </summary>
        public bool SupportsGateHighLevel
        {
            get
            {
                return mSupportsGateHighLevel;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// counter enabled when an external signal 
        /// on the gate input is low.
        /// </summary>
        public bool SupportsGateLowLevel
        {
            get
            {
                return mSupportsGateLowLevel;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// an interrupt when the gate input goes high.
        /// </summary>
        public bool SupportsGateHighEdge
        {
            get
            {
                return mSupportsGateHighEdge;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// an interrupt when the gate input goes low.
        /// </summary>
        public bool SupportsGateLowEdge
        {
            get
            {
                return mSupportsGateLowEdge;
            }
        }

        /// <summary>
        /// Determines whether the device supports
        /// controlling the counter using the level 
        /// on the gate pin.
        /// </summary>
        public bool SupportsGateLevel
        {
            get
            {
                return mSupportsGateLevel;
            }
        }

        /// <summary>
        /// Determines whether the pulse width
        /// can be varied.
        /// </summary>
        public bool SupportsVariablePulseWidth
        {
            get
            {
                return mSupportsVariablePulseWidth;
            }
        }

        /// <summary>
        /// Determines whether the counter
        /// can be cascaded.
        /// </summary>
        public bool SupportsCascading
        {
            get
            {
                return mSupportsCascading;
            }
        }

        /// <summary>
        /// This method gets or sets the counter's cascade mode.
        /// </summary>
        /// <exception cref="OpenLayers.Base.OlException">
        /// Occurs when the subsystem is running or if this propery is
        /// set to an unsupported mode.
        /// </exception>
        public OpenLayers.Base.CascadeMode CascadeMode
        {
            get
            {
                return mCascadeMode;
            }
            set
            {
                // Every setter refuses changes unless the state is Initialized, and reports
                // AlreadyRunning for any other state.
                if( IsInitialized() == false )
                {
                    mError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException( mError, this );
                }
                // Single is always accepted. Any other cascade mode requires cascading support.
                if( value != OpenLayers.Base.CascadeMode.Single )
                {
                    if( SupportsCascading == false )
                    {
                        mError.Code = ErrorCode.NotSupported;
                        mError.PrependDetail = Acquisition.StringTable.ReadString( 4390 ) + value.ToString();
                        throw new OlException( mError, this );
                    }
                }
                // Unlike the other setters, this one does not set the state back to Initialized.
                mCascadeMode = value;
                deviceConfig.usCascadeMode = (ushort)mCascadeMode;
            }
        }

        /// <summary>
        /// This method gets or sets the counter's gate type.
        /// </summary>
		public GateType GateType
		{
			get
			{
				return mGateType;
			}
			set
			{
				if( IsInitialized() == false )
				{
					mError.Code = ErrorCode.AlreadyRunning;
					throw new OlException( mError, this );
				}
				// Each gate type is rejected only when its own support flag is false.
				if( ( value.CompareTo( OpenLayers.Base.GateType.HighEdge ) == 0 && 
					SupportsGateHighEdge == false ) ||
						( value.CompareTo( OpenLayers.Base.GateType.HighLevel ) == 0 && 
							SupportsGateHighLevel == false ) ||
                    ( value.CompareTo( OpenLayers.Base.GateType.Level ) == 0 && 
							SupportsGateLevel == false ) ||
                    ( value.CompareTo( OpenLayers.Base.GateType.LowEdge ) == 0 && 
							SupportsGateLowEdge == false ) ||
                    ( value.CompareTo( OpenLayers.Base.GateType.LowLevel ) == 0 && 
							SupportsGateLowLevel == false ) ||
                    ( value.CompareTo( OpenLayers.Base.GateType.None ) == 0 && 
							SupportsGateNone == false ) )
				{
					mError.Code = ErrorCode.NotSupported;
					mError.PrependDetail = Acquisition.StringTable.ReadString( 4419 ) + value.ToString();
					throw new OlException( mError, this );
				}
				mGateType = value;
                deviceConfig.usGateType = (ushort)mGateType;
                // Each accepted change sets the state back to Initialized.
                state = States.Initialized;
			}
		}

        /// <summary>
        /// This method gets or sets the starting edge type.
        /// </summary>
		public EdgeSelect StartEdge
		{
			get
			{
				return mStartEdge;
			}
			set
			{
				if( IsInitialized() == false )
				{
					mError.Code = ErrorCode.AlreadyRunning;
					throw new OlException( mError, this );
				}
				// The value must pass its own support flag and must also appear in the list built
				// from the enable mask. With a zero mask the list is empty, so every value is
				// rejected.
				if( ( value.CompareTo( EdgeSelect.ClockFalling ) == 0 && 
					SupportsClockFalling == false ) ||
						( value.CompareTo( EdgeSelect.ClockRising ) == 0 && 
							SupportsClockRising == false ) ||
						( value.CompareTo( EdgeSelect.GateFalling ) == 0 && 
							SupportsGateFalling == false ) ||
						( value.CompareTo( EdgeSelect.GateRising ) == 0 && 
							SupportsGateRising == false ) ||
                    ( mSupportedEdges.Contains( value ) == false  ) )
                {
					mError.Code = ErrorCode.NotSupported;
					mError.PrependDetail = Acquisition.StringTable.ReadString( 4442 ) + value.ToString();
					throw new OlException( mError, this );
				}
				mStartEdge = value;
                deviceConfig.usStartEdge = (ushort)mStartEdge;
                state = States.Initialized;
			}
		}

        /// <summary>
        /// This method returns an array 
        /// containing the supported edge types.
        /// </summary>
        /// <returns cref="OpenLayers.Base.EdgeSelect">
        /// <see cref="OpenLayers.Base.EdgeSelect"/></returns>
        public EdgeSelect[] SupportedEdgeTypes
        {
            get
            {
                // With a zero mask this throws NotSupported instead of returning an empty array.
                if( mEnableMask == 0 )
                {
                    throw new OlException( new OlError( ErrorCode.NotSupported ), this );
                }
                // A new array is built on each call, so changes made by callers do not affect the
                // stored list.
                EdgeSelect[] edges =
                    (EdgeSelect[])mSupportedEdges.ToArray( typeof( EdgeSelect ) );
                return edges;
            }
        }

        /// <summary>
        /// This method gets or sets the stopping edge type.
        /// </summary>
        public EdgeSelect StopEdge
        {
            get
            {
                return mStopEdge;
            }
            set
            {
                if( IsInitialized() == false )
                {
                    mError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException( mError, this );
                }
                // Stop edges go through the same two checks as start edges.
                if( ( value.CompareTo( EdgeSelect.ClockFalling ) == 0 && 
                    SupportsClockFalling == false ) ||
                    ( value.CompareTo( EdgeSelect.ClockRising ) == 0 && 
                    SupportsClockRising == false ) ||
                    ( value.CompareTo( EdgeSelect.GateFalling ) == 0 && 
                    SupportsGateFalling == false ) ||
                    ( value.CompareTo( EdgeSelect.GateRising ) == 0 && 
                    SupportsGateRising == false ) ||
                    ( mSupportedEdges.Contains( value ) == false  ) )
                {
                    mError.Code = ErrorCode.NotSupported;
                    mError.PrependDetail = Acquisition.StringTable.ReadString( 4442 ) + value.ToString();
                    throw new OlException( mError, this );
                }
                mStopEdge = value;
                deviceConfig.usStopEdge = (ushort)mStopEdge;
                state = States.Initialized;
            }
        }

        /// <summary>
        /// This method gets or sets the pulse width of the counter.
        /// </summary>
		public double PulseWidth
		{
			get
			{
				return mPulseWidth;
			}
            set
            {
				if( IsInitialized() == false )
				{
					mError.Code = ErrorCode.AlreadyRunning;
					throw new OlException( mError, this );
				}
                // Widths above 100 are rejected, as is any width when the flag says the width
                // cannot be varied.
                if( value > 100 || SupportsVariablePulseWidth == false )
                {
                    mError.Code = ErrorCode.InvalidPulseWidth;
                    mError.PrependDetail = Acquisition.StringTable.ReadString( 4469 ) + value.ToString();
                    throw new OlException( mError, this );
                }
                mPulseWidth = value;
                // The cast to ushort drops the fraction, so 37.9 is stored as 37 while mPulseWidth
                // keeps 37.9.
                deviceConfig.usPulseWidth =
                    (ushort)mPulseWidth;
                state = States.Initialized;
            }
		}

        /// <summary>
        /// This method gets or sets the pulse type.
        /// </summary>
        public PulseType PulseType
        {
            get
            {
                return mPulseType;
            }
            set
            {
                if( IsInitialized() == false )
                {
                    mError.Code = ErrorCode.AlreadyRunning;
                    throw new OlException( mError, this );
                }
                // Pulse types are checked only against their own support flags.
                if( ( value.CompareTo( PulseType.HighToLow ) == 0 && 
                    SupportsHighToLowPulse == false ) ||
                    ( value.CompareTo( PulseType.LowToHigh ) == 0 && 
                    SupportsLowToHighPulse == false ))
                {
                    mError.Code = ErrorCode.NotSupported;
                    mError.PrependDetail = Acquisition.StringTable.ReadString( 4496 ) + value.ToString();
                    throw new OlException( mError, this );
                }
                mPulseType = value;
                deviceConfig.usPulseType = (ushort)mPulseType;
                state = States.Initialized;
            }
        }

        /// <summary>
        /// This method gets or sets the counter mode.
        /// </summary>
		public CounterMode CounterMode
		{
			get
			{
				return mMode;
			}
			set
			{
				if( IsInitialized() == false )
				{
					mError.Code = ErrorCode.AlreadyRunning;
					throw new OlException( mError, this );
				}
				// Each mode is accepted only when its support flag is set. ReadCount also depends
				// on the mode chosen here.
				if( ( value.CompareTo( OpenLayers.Base.CounterMode.ContinuousMeasure ) == 0 && 
					SupportsContinuousMeasure == false ) ||
					( value.CompareTo( OpenLayers.Base.CounterMode.Count ) == 0 && 
					    SupportsCount == false ) ||
					( value.CompareTo( OpenLayers.Base.CounterMode.Measure ) == 0 && 
						SupportsMeasure == false ) ||
					( value.CompareTo( OpenLayers.Base.CounterMode.OneShot ) == 0 && 
						SupportsOneShot == false ) ||
					( value.CompareTo( OpenLayers.Base.CounterMode.OneShotRepeat ) == 0 && 
						SupportsOneShotRepeat == false ) ||
					( value.CompareTo( OpenLayers.Base.CounterMode.RateGenerator ) == 0 && 
						SupportsRateGenerate == false ) ||
					( value.CompareTo( OpenLayers.Base.CounterMode.UpDown ) == 0 && 
						SupportsUpDown == false ) )
				{
					mError.Code = ErrorCode.NotSupported;
					mError.PrependDetail = Acquisition.StringTable.ReadString( 4521 ) + value.ToString();
					throw new OlException( mError, this );
				}
				mMode = value;
                deviceConfig.usCounterMode = (ushort)mMode;
                state = States.Initialized;
			}
		}
        /// <summary>
        /// Determines whether the signal sources can 
        /// generate interrupts.
        /// </summary>
        public bool SupportsInterrupt
        {
            get
            {
                return supportsInterruptOnChange;
            }
        }
        #endregion public properties

        #region events
        /// <summary>
        /// Event used to indicate an event has completed.
        /// This event can be used for both buffered and non-buffered events.
        /// </summary>
		public event EventDoneHandler EventDoneEvent
		{
			add
			{
				// Handlers are stored on the shared driver event source, not on this object.
				// Handlers must be removed through the remove accessor to release them.
				Events.EventDone += value;
			}
			remove
			{
				Events.EventDone -= value;
			}
		}

        /// <summary>
        /// Event is fired when the MeasureBufferDoneEventCount
        /// number of measurements are taken.
        /// </summary>
		public event MeasureDoneHandler MeasureDoneEvent
		{
			add
			{
				// As with EventDoneEvent, subscriptions are held by the driver event source.
				Events.MeasureDone += value;
			}
			remove
			{
				Events.MeasureDone -= value;
			}
		}
        #endregion events
	}
}
