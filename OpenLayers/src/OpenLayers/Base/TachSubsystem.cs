using System;
using Acquisition;
using OpenLayers.ZenreLia;

namespace OpenLayers.Base
{
    /// <summary>
    /// Performs tachometer input operations.
    /// </summary>
    public class TachSubsystem: SubsystemBase
    {
        private static int SubId = 1;

        private bool mDisposed;
        private OlError mCheckErr = new OlError(ErrorCode.NoError);

/// <summary>
        /// Constructs a default TachSubsystem instance.
        /// </summary>
        /// <param name="device">Parent Device object.</param>
        /// <param name="element">The index of this subsystem.</param>
        public TachSubsystem(Device device, int element):
            base(device, OpenLayers.Base.SubsystemType.Tachometer, element)
        {
            // Constructor order: capabilities must be read before SetDefaultConfig, because the
            // default edge depends on SupportsRisingEdge; the property reader is then released and
            // nulled, so nothing after construction may use it.
            mCallid.BeginScope(StringTable.ReadString(5449));

            ReadCapabilities();
            SetDefaultConfig();
            
            // driverHandle is disposed here and set to null, so any later call to
            // ReadCapabilities on this instance would fail.
            driverHandle.Dispose();
            driverHandle = null;

            mCallid.EndScope(StringTable.ReadString(5449));
        }

        private static Logger mCallid = new Logger(StringTable.ReadString(5486));
        /// <summary>
        /// Only the first call does work; mDisposed is set before the base call so a repeated
        /// Dispose skips streamController, and base.Dispose runs even if disposing the queues throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mDisposed == false)
            {
                try
                {
                    if (streamController != null)
                    {
                        streamController.Dispose();
                    }
                    mDisposed = true;
                }
                finally
                {
                    base.Dispose(disposing); 
                }
            }
            
        }

        #region Object Overrides
        public override SubsystemType SubsystemType
        {
            get
            {
                return (OpenLayers.Base.SubsystemType.Tachometer);
            }
        }
        public override string ToString()
        {
            return (String.Format(StringTable.ReadString(5375), mElement));
        }
        #endregion

        #region Reading Input

        /// <summary>
        /// Returns the number of times that the counter has been incremented, but not yet read.
        /// </summary>
        public long Count
        {
            get
            {

                ErrorCode error = ErrorCode.NoError;

                /* Initialize data structures */
                DtIoctl.READ_EVENTS_INFO readEventsInfo = new DtIoctl.READ_EVENTS_INFO();    /* interop structure */
                DtIoctl.ReadEventsInterop readEvents = new DtIoctl.ReadEventsInterop(ref readEventsInfo);   /* helper structure */

                /* Set helper structure properties */
                readEvents.ssType = SubsystemType.CounterTimer;    /* subsystem type being read */
                // The read is tagged CounterTimer rather than Tachometer, while the element and
                // state are this subsystem's own.
                readEvents.ssElement = mElement;    /* subsystem element being read */
                readEvents.ssState = state;

                /* Invoke driver call to read event information */
                error = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_READEVENTS, readEvents);

                /* On error, throw Exception */
                if (error != ErrorCode.NoError)
                {
                    // Any driver status other than NoError becomes an exception, so the count is
                    // only returned on success.
                    throw new OlException(new OlError(error), this);
                }

                /* Return current event count */
                return (readEventsInfo.eventCount);
            }	/* get { ... } */
        }	/* long Count { ... } */
        #endregion

        #region Settings

        /// <summary>
        /// Resets the subsystem properties to their default values. These are:
        /// <br>EdgeType = rising if supported, otherwise falling</br>
        /// </summary>
        protected internal override void SetDefaultConfig()
        {
            base.SetDefaultConfig();
            // Falls back to Falling whenever Rising is not reported, even if Falling is not
            // reported either; no support check is made here, unlike the EdgeType setter.
            mEdgeType = (SupportsRisingEdge? EdgeType.Rising: EdgeType.Falling);
            // The edge type is sent to the driver as its numeric enum value, so the EdgeType enum
            // values must match what the driver expects for usPulseType.
            deviceConfig.usPulseType = (ushort)mEdgeType;
        }
        
        // This is called within the constructor
        internal void ReadCapabilities()
        {
            // Edge support flags come from device registers; both stay false if the reads leave
            // them unset.
            driverHandle.ReadIndexFlag(RegisterAddress.Register61, ref mFallSupported);
            driverHandle.ReadIndexFlag(RegisterAddress.Register62, ref mRiseSupported);
            Boolean result = driverHandle.TryReadBool((uint)mDevice.BoardSerial, SubsystemType, mElement, ChannelIndex.Channel26, out mSupportsStaleDataFlag);
        }

        private EdgeType mEdgeType;
        private Boolean mFallSupported;
        private Boolean mRiseSupported;

        /// <summary>
        /// Indicates whether or not this tach subsystem supports the Falling edge tach type.
        /// </summary>
        public Boolean SupportsFallingEdge
        {
            get
            {
                return (mFallSupported);
            }
        }	/* bool SupportsFallingEdge { ... } */


        /// <summary>
        /// Indicates whether or not this tach subsystem supports the Rising edge tach type.
        /// </summary>
        public Boolean SupportsRisingEdge
        {
            get
            {
                return (mRiseSupported);
            }
        }	/* bool SupportsRisingEdge { ... } */

        /// <summary>
        /// Gets/Sets the type of event indicationed by the tachometer subsystem.
        /// </summary>
        public EdgeType EdgeType
        {
            get
            {
                return (mEdgeType);
            }
            set 
            {
                // Settings may change only while CanChangeSetting allows it; otherwise
                // AlreadyRunning is thrown and nothing is changed.
                if (!IsConfigurable())
                {
                    // mCheckErr is one shared error object per instance, so its Code (and detail)
                    // are overwritten by each failed setter before it is thrown.
                    mCheckErr.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(mCheckErr, this);
                }
                // An edge is rejected unless its matching support flag is set; the error detail
                // names the rejected value.
                if (value == EdgeType.Falling && mFallSupported == false
                    || value == EdgeType.Rising && mRiseSupported == false)
                {
                    mCheckErr.Code = ErrorCode.NotSupported;
                    mCheckErr.PrependDetail = StringTable.ReadString(5426) + value.ToString();
                    throw new OlException(mCheckErr, this);
                }
                mEdgeType = value;
                deviceConfig.usPulseType = (UInt16)mEdgeType;
                // Applying a new edge moves the subsystem back to Initialized.
                state = SubsystemBase.States.Initialized;
            }
        }	/* EdgeType EdgeType { ... } */

        private Boolean mStaleDataFlagEnabled;

        /// <summary>
        /// Gets/Sets whether or not the StaleDataFlag is enabled.
        /// </summary>
        public Boolean StaleDataFlagEnabled
        {
            get
            {
                return (mStaleDataFlagEnabled);
            }
            set 
            {
                if (!IsConfigurable())
                {
                    mCheckErr.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(mCheckErr, this);
                }

                // Support is checked after the running check, so a running subsystem reports
                // AlreadyRunning even when the flag is unsupported.
                if (!SupportsStaleDataFlag) 
                {
                    mCheckErr.Code = ErrorCode.NotSupported;
                    throw new OlException(mCheckErr, this);
                }

                mStaleDataFlagEnabled = value;
                // Enabling the flag stores SubId (1) in the config flags; disabling stores 0.
                deviceConfigEx.flags = mStaleDataFlagEnabled ? SubId : 0;
            }
        }	/* Boolean StaleDataFlagEnabled { ... } */

        private bool mSupportsStaleDataFlag;
        /// <summary>
        /// Indicates whether or not this tachometer subsystem has indicated support for StaleDataFlag notification.
        /// </summary>
        public bool SupportsStaleDataFlag
        {
            get
            {
                return mSupportsStaleDataFlag;
            }
        }
        #endregion
    }	/* public class TachSubsystem: SubsystemBase { ... } */
}	/* namespace OpenLayers.Base { ... } */
