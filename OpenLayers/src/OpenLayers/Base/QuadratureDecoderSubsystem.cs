using System;

using Acquisition;
using static OpenLayers.ZenreLia.DtIoctl;
using OpenLayers.ZenreLia;

namespace OpenLayers.Base
{
    /// <summary>
    /// Class for controlling the quadrature decoder subsystem
    /// </summary>
    /// <remarks>
    /// This class is specific for incremental encoder devices.
    /// Access to this class is obtained through the QuadratureDecoder
    /// property of the Device base class.
    /// </remarks>
    public class QuadratureDecoderSubsystem : SubsystemBase
    {
        // public constructor/destructor/properties

        #region Construction/Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Owner device object</param>
        /// <param name="element">Subsystem element number</param>
        /// <remarks>
        /// <pre>
        ///
        /// NOTE: The OpenLayers BaseApi does not support accessing driver
        ///       subsystems directly.  Instead, access is obtained through
        ///       the owner device object.  The first subsystem element
        ///       number should be specified as 0 when creating this object.
        ///       This constructor adjusts the element number before calling
        ///       the base class constructor.  The QuadratureDecoderSubsystem
        ///       object is then created to capture any inputs connected to
        ///       the specified channel.
        /// </pre>
        /// </remarks>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        public QuadratureDecoderSubsystem(Device device, int element)
            : base(device, SubsystemType.CounterTimer,
                           element + device.GetNumSubsystemElements(SubsystemType.CounterTimer))
        {
            // The subsystem is driven through the counter/timer subsystem type. The base
            // constructor therefore receives the element shifted past all counter/timer elements.
            // For example, with 4 counter/timers, decoder element 0 becomes driver element 4.
            mLogger.BeginScope(StringTable.ReadString(5208));
            // The configuration flag is registered before the defaults are written, and both
            // happen before the property store is released below.
            RegisterConfigFlag();
            SetDefaultConfig();
            // After this line propertyStore is null, so RegisterConfigFlag must not run again on
            // this object.
            driverHandle.Dispose();
            driverHandle = null;
            mLogger.EndScope(StringTable.ReadString(5208));
        }

        /// <summary>
        /// The logger is static, so every decoder instance shares it.
        /// </summary>
        private static Logger mLogger = new Logger(StringTable.ReadString(5271));

        /// <summary>
        /// Dispose overload
        /// </summary>
        /// <param name="disposing">True to release managed resources</param>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first successful one.
            if (!mDisposed)
            {
                try
                {
                    // worker may be null.
                    if (streamController != null) streamController.Dispose();

                    // mDisposed is set only when the worker disposes without throwing. The base
                    // class Dispose runs in either case.
                    mDisposed = true;
                }
                finally
                {
                    // Call parent dispose() method
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The subsystem number
        /// </summary>
        /// <returns>Integer containing the subsystem number</returns>
        /// <remarks>
        /// <pre>
        ///
        /// NOTE: To Avoid conflict with the underlying API the actual subsystem
        ///       element is different than the the element property.
        /// </pre>
        /// </remarks>
        public override int Element
        {
            get
            {
                // This reverses the constructor's offset, so callers see decoder elements numbered
                // from 0. For example, with 4 counter/timers, mElement 4 reads back as Element 0.
                return (mElement - mDevice.GetNumSubsystemElements(SubsystemType.CounterTimer));
            }
        }

        /// <summary>
        /// Subsystem type for this object
        /// </summary>
        /// <returns>Quadrature decoder type</returns>
        public override SubsystemType SubsystemType
        {
            get { return SubsystemType.QuadratureDecoder; }
        }

        /// <summary>
        /// Returns the total element count
        /// </summary>
        /// <returns>Counter element plus Decoder element</returns>
        internal override int GetNumElements()
        {
            // Counter/timer and decoder elements share one numbering range, with decoders placed
            // after the counter/timers.
            return mDevice.GetNumSubsystemElements(SubsystemType.CounterTimer) +
                   mDevice.GetNumSubsystemElements(SubsystemType.QuadratureDecoder);
        }

        #endregion

        // public methods

        #region Methods

        /// <summary>
        /// ToString() overload
        /// </summary>
        /// <returns>String containing the QuadratureDecoderSubsystem element</returns>
        public override string ToString()
        {
            return string.Format(StringTable.ReadString(4323), mElement);
        }

        /// <summary>
        /// Start this subsystem's scan acquisition
        /// </summary>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        public override void Start()
        {
            mLogger.BeginScope(StringTable.ReadString(995));

            DriverMessageInterop di = new DriverMessageInterop();
            // Driver requests are addressed as CounterTimer, not QuadratureDecoder, together with
            // the offset element number.
            di.ssType = SubsystemType.CounterTimer;
            di.ssElement = mElement;
            di.ssState = state;

            ErrorCode ec = ErrorCode.NoError;
            if (!SupportsContinuous)
            {
                ec = ErrorCode.NotSupported;
            }
            // The data flow, running, stopping and configured checks form an else-if chain, so
            // only the first failing check sets the error code.
            if (!IsContinuousFlow())
            {
                ec = ErrorCode.DataFlowMismatch;
            }
            else if (IsRunningState())
            {
                ec = ErrorCode.AlreadyRunning;
            }
            else if (IsStopping())
            {
                ec = ErrorCode.SubsystemStopping;
            }
            else if (!IsConfigured())
            {
                ec = ErrorCode.NotConfigured;
            }

            if (ec != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(ec), this);
            }

            // The driver is called only after every state check has passed.
            ec = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_START, di);
            if (ec != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(ec), this);
            }

            // State becomes Running only after the driver accepts the start. A failed request
            // leaves the previous state in place.
            state = SubsystemBase.States.Running;

            mLogger.EndScope(StringTable.ReadString(995));
        }

        /// <summary>
        /// Stop this subsystem's scan acquisition
        /// </summary>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        public override void Stop()
        {
            mLogger.BeginScope(StringTable.ReadString(1006));

            ErrorCode ec = ErrorCode.NoError;
            if (!SupportsContinuous)
            {
                ec = ErrorCode.NotSupported;
            }
            if (!IsContinuousFlow())
            {
                ec = ErrorCode.DataFlowMismatch;
            }
            else if (IsStopping())
            {
                ec = ErrorCode.SubsystemStopping;
            }
            else if (!IsRunningState())
            {
                ec = ErrorCode.NotRunning;
            }
            if (ec != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(ec), this);
            }

            // The state is set to Stopping before the worker is notified, so the waiter sees the
            // new state when it wakes.
            state = SubsystemBase.States.Stopping;
            // Stop and Abort pass different values to NotifyWaiter, which lets the waiter tell the
            // two requests apart.
            streamController.PostCommand(16489);
            mLogger.EndScope(StringTable.ReadString(1006));
        }

        /// <summary>
        /// Abort this subsystem's scan acquisition
        /// </summary>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        public override void Abort()
        {
            mLogger.BeginScope(StringTable.ReadString(1015));

            ErrorCode ec = ErrorCode.NoError;
            if (!SupportsContinuous)
                ec = ErrorCode.NotSupported;
            else if (IsStopping())
            {
                ec = ErrorCode.SubsystemStopping;
            }
            else if (!IsRunningState())
            {
                ec = ErrorCode.NotRunning;
            }
            else
            {
                // As in Stop, the state changes to Aborting before the worker is signalled.
                state = SubsystemBase.States.Aborting;
                streamController.PostCommand(16493);
            }

            mLogger.EndScope(StringTable.ReadString(1015));
        }

        /// <summary>
        /// Retrieves the event count for the subsystem
        /// </summary>
        /// <returns>
        /// long value containing the event count
        /// </returns>
        public long ReadCount()
        {
            ErrorCode ec = ErrorCode.NoError;

            // The driver's result is read from ri after the call, and its eventCount is returned
            // as a long.
            READ_EVENTS_INFO ri = new READ_EVENTS_INFO();
            ReadEventsInterop re = new ReadEventsInterop(ref ri);
            re.ssType = SubsystemType.CounterTimer;
            re.ssElement = mElement;
            re.ssState = state;

            // This read carries the current subsystem state but does not check or change it.
            ec = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_READEVENTS, re);
            if (ec != ErrorCode.NoError)
                throw new OlException(new OlError(ec), this);

            return ri.eventCount;
        }

        /// <summary>
        /// Set the counter event count and index count to zero
        /// </summary>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        internal override void Resume()
        {
            mLogger.BeginScope(StringTable.ReadString(1026));

            DriverMessageInterop di = new DriverMessageInterop();
            di.ssType = SubsystemType.CounterTimer;
            di.ssElement = mElement;
            di.ssState = state;

            ErrorCode ec = ErrorCode.NoError;
            // This method clears both the event count and the index count in one driver request.
            ec = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_STOP, di);
            if (ec != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(ec), this);
            }

            mLogger.EndScope(StringTable.ReadString(1026));
        }

        /// <summary>
        /// Sends the reload request for this subsystem to the driver.
        /// </summary>
        /// <exception cref="OlException">
        /// An OpenLayers error occurred.
        /// </exception>
        internal override void Flush()
        {
            mLogger.BeginScope(StringTable.ReadString(1051));

            DriverMessageInterop di = new DriverMessageInterop();
            di.ssType = SubsystemType.CounterTimer;
            di.ssElement = mElement;
            di.ssState = state;

            ErrorCode ec = ErrorCode.NoError;
            ec = NativeDriver.DeviceIoControl(DeviceHandle, DTOL_IRP_MN_ABORT, di);
            if (ec != ErrorCode.NoError)
            {
                mLogger.WriteLineIfEnabled(LoggerLevel.Error, StringTable.ReadString(166));
                throw new OlException(new OlError(ec), this);
            }

            mLogger.EndScope(StringTable.ReadString(1051));
        }

        /// <summary>
        /// Defaults are a prescale of 1, no X4 scaling and index mode disabled. These are mirrored
        /// into hardwareConfig so the cached fields and the hardware image agree.
        /// </summary>
        protected internal override void SetDefaultConfig()
        {
            // The base defaults are applied first, and the decoder-specific values below overwrite
            // them.
            base.SetDefaultConfig();

            mClockPreScale = 1;
            mX4Scaling = false;
            mIndexMode = QuadratureIndexMode.Disabled;

            // Configure the device
            deviceConfig.ClockPreScale = (UInt16)mClockPreScale;
            // Each field is copied to hardwareConfig immediately, because the driver configuration
            // is built from hardwareConfig rather than from these fields.
            deviceConfig.X4Scaling = mX4Scaling;
            deviceConfig.IndexMode = (UInt16)mIndexMode;

            // Set counter to count clock
            mClock.Source = ClockSource.External;
        }

        #endregion

        #region Internals

        internal void RegisterConfigFlag()
        {
            // mConfigurationChanged takes Register89's value as it is when the flag is registered.
            driverHandle.ReadIndexFlag(RegisterAddress.Register89, ref mConfigurationChanged);
        }

        internal bool IsConfigDirty
        {
            get { return mConfigurationChanged; }
        }

        #endregion

        // public mClockPreScale
        #region ClockPreScale property

        /// <summary>
        /// This property contols the clock pre-scale value
        /// </summary>
        /// <remarks>
        /// This value determines how many clocks will be counted
        /// before the counter increments. This value is automatically
        /// adjusted to be no larger than 255 and no smaller than 0.
        /// </remarks>
        /// <exception cref="OlException">
        /// The subsystem is currently in a 'running' state, which does not
        /// permit configuration of any element.
        /// </exception>
        public Int16 ClockPreScale
        {
            get
            {
                return mClockPreScale;
            }
            set
            {
                // A false result from CheckRunning is reported as AlreadyRunning, and the value is
                // left unchanged.
                if (!IsConfigurable())
                {
                    mInvalidConfigErr.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(mInvalidConfigErr, this);
                }

                mLogger.AssertIf(mConfigurationChanged);

                // The value is clamped to 0..255. For example, 300 becomes 255 and -5 becomes 0,
                // so the UInt16 cast below always receives a non-negative value.
                if (value < 0) value = 0;
                if (value > 255) value = 255;
                mClockPreScale = value;

                deviceConfig.ClockPreScale = (UInt16)mClockPreScale;
                // Any configuration change returns the state to Initialized.
                state = SubsystemBase.States.Initialized;
            }
        }
        #endregion


        // public mX4Scaling
        #region X4Scaling property

        /// <summary>
        /// This property contols the X4 scaling mode
        /// </summary>
        /// <exception cref="OlException">
        /// The subsystem is currently in a 'running' state, which does not
        /// permit configuration of any element.
        /// </exception>
        public bool X4Scaling
        {
            get
            {
                return mX4Scaling;
            }
            set
            {
                // As with ClockPreScale, a configuration change is rejected while the subsystem is
                // running.
                if (!IsConfigurable())
                {
                    mInvalidConfigErr.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(mInvalidConfigErr, this);
                }

                mLogger.AssertIf(mConfigurationChanged);
                mX4Scaling = value;

                deviceConfig.X4Scaling = mX4Scaling;
                // Changing the scaling mode puts the subsystem back into the Initialized state.
                state = SubsystemBase.States.Initialized;
            }
        }
        #endregion

        // public mIndexMode
        #region IndexMode property

        /// <summary>
        /// This property contols the index mode used to clear the counter
        /// </summary>
        /// <exception cref="OlException">
        /// The subsystem is currently in a 'running' state, which does not
        /// permit configuration of any element.
        /// </exception>
        public QuadratureIndexMode IndexMode
        {
            get
            {
                return mIndexMode;
            }
            set
            {
                // Index mode follows the same running check and the same Initialized reset as the
                // other settings.
                if (!IsConfigurable())
                {
                    mInvalidConfigErr.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(mInvalidConfigErr, this);
                }

                mLogger.AssertIf(mConfigurationChanged);
                mIndexMode = value;

                // The enum is stored as its numeric value in hardwareConfig.
                deviceConfig.IndexMode = (UInt16)mIndexMode;
                state = SubsystemBase.States.Initialized;
            }
        }
        #endregion

        // private variables

        #region Variables

        private bool mDisposed = false;
        /// <summary>
        /// This flag is set through the property store registration, not by the setters in this
        /// class.
        /// </summary>
        private bool mConfigurationChanged = false;
        private short mClockPreScale;
        private bool mX4Scaling;
        private QuadratureIndexMode mIndexMode;

        #region Members

        /// <summary>
        /// A single error object is reused, and its Code is overwritten before each throw.
        /// </summary>
        private OlError mInvalidConfigErr = new OlError(ErrorCode.NoError);

        #endregion

        #endregion
    }
}
