/*
 * Represents one element of a device subsystem and drives it through a native driver. The
 * constructor opens the element's device file, starts a driver session, loads capability flags and
 * limits into fields, and registers the subsystem with its owning Device. Configuration setters
 * check those capabilities, write the matching field of the shared deviceConfig or deviceConfigEx
 * structure, and set the state back to Initialized. Config sends the structure to the driver and
 * marks the subsystem configured. PrepareStart, Prime and BeginRun then move a continuous
 * subsystem through PreStarted to Running. Start, Stop, Abort, Resume and Flush throw NotSupported
 * here unless a derived class overrides them.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using OpenLayers.ZenreLia;
using Acquisition;
namespace OpenLayers.Base
{
	/// <remarks>
	/// <para>SubsystemBase is abstract</para>
	/// </remarks>
	public abstract class SubsystemBase : IDisposable 
	{
		/// <summary>
		/// Managed lifecycle states. Their numeric order matters: IsConfigurable treats every value
		/// below Running as configurable, which covers Initialized, both Configured states and
		/// PreStarted.
		/// </summary>
		public enum States
		{
			Initialized = 1000,
			ConfiguredForSingleValue = 1001,
			ConfiguredForContinuous = 1002,
			PreStarted = 1003,
			Running = 1004,
			Stopping = 1005,
			Aborting = 1006,
			IoComplete = 1007
		}

		/// <summary>
		/// States the driver reports through ReadHardwareParam. IsRunning treats every value above
		/// Ready as running, so Armed, Starting, Running2, Stopping2, Aborting2, Done, Overrun and
		/// Error all count.
		/// </summary>
		internal enum HardwareState
		{
			Unknown = 0,
			Idle = 1,
			Ready = 2,
			Armed = 3,
			Starting = 4,
			Running2 = 5,
			Stopping2 = 6,
			Aborting2 = 7,
			Done = 8,
			Overrun = 9,
			Error = 10
		}

		/// <summary>
		/// Compared with the result of NativeDriver.WaitForSignal in the constructor, to detect
		/// that the wait ended without the signal being set.
		/// </summary>
		private const int WaitTimeout = 258;

		/// <summary>
		/// Set once the device file has been closed, either by Dispose or by the constructor's
		/// failure cleanup. Later Dispose calls then skip both the close and the removal from the
		/// device.
		/// </summary>
		protected bool disposed = false;

		/// <summary>
		/// Exists only while a continuous-capable subsystem is being built. It is created before
		/// the StreamController, waited on, then disposed and set back to null on both the success
		/// and the timeout path.
		/// </summary>
		internal AutoResetSignal waitSignal;
		private SupportedChannels mSupportedChannels;
		/// <summary>
		/// Null when the driver reports no buffering support. In that case the BufferQueue property
		/// throws NotSupported instead of returning null.
		/// </summary>
		protected BufferQueue mBufferQueue;
		/// <summary>
		/// Every public event accessor in this class forwards to this object, so subscribed
		/// handlers are stored here and not in the subsystem.
		/// </summary>
		internal DriverEventForwarder eventHub;
		protected Clock mClock;
		protected Trigger mTrigger;
		protected ReferenceTrigger mReferenceTrigger;
		protected ChannelList mChannelList;
		protected Device mDevice;
		protected int mElement;
		/// <summary>
		/// Handle of the opened device file for this element. Every DeviceIoControl call in this
		/// class passes it, and it is reset to IntPtr.Zero once the file is closed.
		/// </summary>
		private IntPtr mDeviceHandle;
		protected OlBuffer mFlushBuffer;
		protected int mNumFlushSamples;
		protected bool mSupportsACCoupling;
		protected bool mSupportsDCCoupling;
		protected bool mSupportsInternalCurrentSrc;
		protected bool mSupportsExternalCurrentSrc;
		protected bool mSupportsPerChannelExcitationVoltageSource;
		protected bool mSupportsInternalExcitationVoltageSrc;
		protected bool mSupportsExternalExcitationVoltageSrc;
		protected double mMinExcitationVoltageValue;
		protected double mMaxExcitationVoltageValue;
		protected bool mSupportsShuntCalibration;
		protected bool mSupportsStrainGage;
		protected bool mSupportsBridgeBasedSensors;
		protected bool mSupportsIepe;
		protected bool mSupportsRemoteSense;
		protected bool mSetLastValueSupported;
		internal StreamController streamController;
		internal DriverSession driverHandle;
		/// <summary>
		/// Holds its default of zero, which is below every named member, until the constructor
		/// finishes and sets Initialized. IsInConfigurableRange returns false for that zero value.
		/// </summary>
		internal States state;
		/// <summary>
		/// Filled by SetDefaultConfig, the channel list and the property setters, then sent to the
		/// driver by Config together with deviceConfigEx and the channel list.
		/// </summary>
		internal DtIoctl.DEVICE_CFG deviceConfig;
		internal DtIoctl.DEVICE_CFG_EX deviceConfigEx;
		private SubsystemType mSubsystemType;
		private bool mStopOnError;
		private bool mAsynchronousStop;
		internal WrapMode wrapMode;
		private ChannelType mChannelType;
		private DataFlow mDataFlow;
		private Encoding mEncoding;
		private short mResolution;
		private SynchronizationModes mSyncType;
		private bool mSupportsSingleEnded;
		private bool mSupportsDifferential;
		private bool mSupportsBinaryEncoding;
		private int mMaxSingleEndedChannels;
		private int mMaxDifferentialChannels;
		private bool mSupportsExternalRange;
		private bool mSupportsSingleWrap;
		private bool mSupportsMultipleWrap;
		private bool mSupportsTwosCompEncoding;
		private bool mSupportsSimultaneousStart;
		private bool mSupportsBuffering;
		private bool mSupportsContinuous;
		private bool mSupportsSingleValue;
		private bool mSupportsContinuousPreTrigger;
		private bool mSupportsContinuousPrePostTrigger;
		private bool mSupportsProgrammableGain;
		private bool mSupportsChannelListInhibit;
		private bool mSupportsTimestamp;
		private int mNumChannels;
		private bool mSupportsSoftwareResolution;
		private int mNumberOfResolutions;
		/// <summary>
		/// Filled from the driver in SetCapabilitiesAndLimits. SetDefaultConfig uses entry 0 as the
		/// default resolution, and the Resolution setter treats the first and last entries as the
		/// bounds of the allowed range.
		/// </summary>
		private double[] mSupportedResolutions;
		private int mFifoSize;
		/// <summary>
		/// Read from the driver. When set, SetDefaultConfig chooses single wrap and the WrapSetting
		/// setter refuses WrapMode.None.
		/// </summary>
		internal bool supportsWaveformModeOnly;
		internal bool returnsFloats;
		internal bool supportsCurrentOutput;
		internal bool supportsSetSingleValues;
		internal bool supportsInterruptOnChange;
		private bool mSupportsSynchronization;

		/// <summary>
		/// Starts at 1; nothing in this class assigns it afterwards.
		/// </summary>
		protected double mExcitationVoltageValue = 1;

		/// <summary>
		/// One shared error object. Each property setter overwrites its Code, and sometimes its
		/// PrependDetail, before throwing it.
		/// </summary>
		private OlError mErrorEventInfo = new OlError(ErrorCode.NoError);

		private static Logger logger = new Logger("SubsystemBase");

#region constructor
		/// <summary>
		/// Subsystem Base Constructor; never used directly
		/// </summary>
		/// <param name="ADevice">Device object which owns this subsystem</param>
		/// <param name="AType">Subsystem type</param>
		/// <param name="AElement">Subsystem element</param>
		internal SubsystemBase(Device ADevice, SubsystemType AType, int AElement)
		{

			logger.BeginScope(StringTable.ReadString(498));

			ErrorCode ecode = ErrorCode.NoError;
			mSubsystemType = AType;
			mDevice = ADevice;
			mElement = AElement;
			// The element index must be below the count the device reports for this subsystem
			// type. With 2 elements, 0 and 1 pass and 2 throws InvalidElement before any file or
			// session is opened.
			if (AElement >  (GetNumElements() - 1))
			{
				ecode = ErrorCode.InvalidElement;
				throw new OlException(new OlError(ecode));
			}


            // Builds a suffix such as "_3" for element 3. The suffix ends the device file name
            // that is built next from the driver path, a string-table entry and the per-type name
            // in DtIoctl.devStrings.
            String strTemp = String.Format("_{0:D}", AElement);

			string hStr = ADevice.DriverFilePath + StringTable.ReadString(546) + DtIoctl.devStrings[(int)AType] + strTemp;
            
            // Any failure to open the file is reported as SubsystemInUse, whatever the underlying
            // cause.
            try     // does this subsystem already exist?
			{
                mDeviceHandle = NativeDriver.OpenFile(hStr);
			}
			catch (Exception)
			{
				OlError lastError = new OlError(ErrorCode.SubsystemInUse);
				lastError.PrependDetail = ToString();
				throw new OlException(lastError, this);
			}

			// From here on a device file is open. If any later step throws, the outer catch
			// releases the file along with any driver session and stream controller already
			// created.
			try
			{
			try
			{
                // The session name is the driver name with a "_0" suffix. Its table layout is
                // selected by board serial, device name, subsystem type and element, and every
                // capability read below goes through this session.
                driverHandle = new DriverSession(mDevice.DriverName + "_0");

				driverHandle.LoadTableLayout((uint)mDevice.BoardSerial, mDevice.DeviceName, mSubsystemType, mElement);
			}
			catch (Exception)
			{
				ecode = ErrorCode.CannotOpenDriver;
				throw new OlException(new OlError(ecode), this);
			}


			// The trigger, reference trigger, clock and channel list must exist before
			// SetCapabilitiesAndLimits runs, because that method loads their settings from the
			// driver session.
			mTrigger = new Trigger(this);
			mReferenceTrigger = new ReferenceTrigger(this);
			deviceConfig = new DtIoctl.DEVICE_CFG();
			deviceConfigEx = new DtIoctl.DEVICE_CFG_EX();
            mClock = new Clock(this, deviceConfig);
			mChannelList = new ChannelList(mDevice, this);
			eventHub = new DriverEventForwarder();
			// Defaults for the public StopOnError and AsynchronousStop flags.
			// supportsWaveformModeOnly starts false and can be overwritten by the capability read
			// that follows.
			mStopOnError = true;
			mAsynchronousStop = false;
			supportsWaveformModeOnly = false;

			// Capabilities must be loaded first. SupportedChannels is initialized from the same
			// session, and the SupportsContinuous and SupportsBuffering checks below read the
			// flags set here.
			SetCapabilitiesAndLimits();
			mSupportedChannels = new SupportedChannels(mDevice, this);
			mSupportedChannels.Initialize(driverHandle);
			if(SupportsContinuous)
			{
                // A continuous-capable subsystem creates a stream controller, then waits on
                // waitSignal with a timeout argument of 20000. A result equal to WaitTimeout
                // throws CommandTimeout, and that exception goes through the outer cleanup.
                waitSignal = new AutoResetSignal();
				streamController = new StreamController(ADevice, this);
				if (NativeDriver.WaitForSignal(waitSignal.GetHandle(), 20000) == WaitTimeout)
				{
					OlError lastError = new OlError(ErrorCode.CommandTimeout);
					lastError.PrependDetail = ToString() + ", during Waiting for PreStart response";
					waitSignal.Dispose();
					waitSignal = null;
					throw new OlException(lastError, this);
				}
				waitSignal.Dispose();
				waitSignal = null;
			}
           
			// The queue is created only after capabilities are known. When buffering is supported,
			// PrepareStart reads its QueuedCount.
			if(SupportsBuffering)
			{
				mBufferQueue = new BufferQueue(this);
			}
			else
			{
				mBufferQueue = null;
			}

			}
			catch
			{
				// Cleans up a partly built subsystem. Marking it disposed and suppressing
				// finalization keeps Dispose(false) from later removing a subsystem that was never
				// added to the device. The original exception is rethrown.
				if (streamController != null)
					streamController.Dispose();
				if (driverHandle != null)
					driverHandle.Dispose();
				NativeDriver.CloseFile(mDeviceHandle);
				mDeviceHandle = IntPtr.Zero;
				disposed = true;
				GC.SuppressFinalize(this);
				throw;
			}

			// The subsystem is registered with the device only after every earlier step has
			// succeeded, so the RemoveSubsystem call in Dispose has a matching entry.
			mDevice.Subsystems.Add(this);

			// Setting Initialized as the last step is what makes IsInConfigurableRange and
			// IsInitialized return true for this object.
			state = States.Initialized;
			logger.EndScope(StringTable.ReadString(498));
		}
        #endregion constructor

		/// <summary>
		/// Finalizer path. Dispose(false) still removes the subsystem from the device and closes
		/// the file if that has not already happened.
		/// </summary>
		~SubsystemBase() { Dispose(false); }
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The body runs once: it removes this subsystem from the device, closes the device file
		/// through DeviceHandle and clears the handle. Later calls only set disposed again, because
		/// the flag is checked first.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				mDevice.RemoveSubsystem(this);

				// close subsystem driver
				NativeDriver.CloseFile(DeviceHandle);

				mDeviceHandle = IntPtr.Zero;
			}
			disposed = true;
		}
#region simple properties

		public SupportedChannels SupportedChannels
		{
			get {return mSupportedChannels;}
		}

		/// <summary>
		/// Throws NotSupported rather than returning null when the subsystem was built without
		/// buffering support.
		/// </summary>
		public BufferQueue BufferQueue
		{
			get
			{
				if (mBufferQueue == null)
				{
					OlError lastError = new OlError(ErrorCode.NotSupported);
					lastError.PrependDetail = ToString() + ", BufferQueue";
					throw new OlException(lastError, this);
				}
				return mBufferQueue;
			}
		}

		internal DriverEventForwarder Events
		{
			get {return eventHub;}
		}

		public Clock Clock
		{
			get {return mClock;}
		}

		public Trigger Trigger
		{
			get {return mTrigger;}
		}

		public ReferenceTrigger ReferenceTrigger
		{
			get {return mReferenceTrigger;}
		}

		/// <summary>
		/// Reading requires continuous support; assigning requires buffering support. An assigned
		/// list immediately writes its settings into deviceConfig, which the next Config sends to
		/// the driver.
		/// </summary>
		public ChannelList ChannelList
		{
			get
			{
				if(!SupportsContinuous)
				{
					OlError lastError = new OlError(ErrorCode.NotSupported);
					lastError.PrependDetail = ToString() + StringTable.ReadString(34);
					throw new OlException(lastError, this);
				}
				return mChannelList;
			}
			set
			{
				if(!mSupportsBuffering)
				{
					OlError lastError = new OlError(ErrorCode.NotSupported);
					lastError.PrependDetail = ToString() + ", ChannelList";
					throw new OlException(lastError, this);
				}
				mChannelList = value;
				mChannelList.ApplyConfig(ref deviceConfig);
			}
		}

        public Device Device
        {
            get { return mDevice; }
        }

		public virtual int Element
		{
			get {return mElement;}
		}

		internal IntPtr DeviceHandle
		{
			get {return mDeviceHandle;}
		}

		internal OlBuffer FlushBuffer
		{
			get {return mFlushBuffer;}
		}

		internal int NumFlushSamples
		{
			get {return mNumFlushSamples;}
		}

		/// <summary>
		/// True only for an analog input whose IEPE flag is set, either by the capability read or
		/// by SetDefaultConfig. Config sends IEPE settings only when this is true.
		/// </summary>
		internal bool IsIepeInput
		{
			get {
				return( SubsystemType == SubsystemType.AnalogInput && mSupportsIepe );
			}
		}
                       
		public States State
		{
			get {return state;}
		}

		/// <summary>
		/// Given the numbering of States, Initialized, ConfiguredForSingleValue,
		/// ConfiguredForContinuous and PreStarted are configurable; Running, Stopping, Aborting and
		/// IoComplete are not.
		/// </summary>
		internal bool IsConfigurable()
		{
			return state < States.Running;
		}

		internal bool IsInConfigurableRange()
		{
			// Adds a lower bound to IsConfigurable, so the zero state held before the constructor
			// completes also returns false.
			return IsConfigurable() && !(state < States.Initialized);
		}

		internal bool IsInitialized()
		{
			return IsInConfigurableRange();
		}

		internal bool IsConfigured()
		{
			// True only after a successful Config and before any setter resets the state to
			// Initialized.
			return state == States.ConfiguredForContinuous || state == States.ConfiguredForSingleValue;
		}

		internal bool IsRunningState()
		{
			return state == States.Running;
		}

		internal bool IsStopping()
		{
			return state == States.Stopping || state == States.Aborting;
		}

		internal bool IsContinuousFlow()
		{
			// Every continuous variant, including the pre-trigger and pre/post-trigger flows,
			// counts as continuous for Config and PrepareStart.
			if (mDataFlow == DataFlow.Continuous || mDataFlow == DataFlow.ContinuousPreTrigger 
				|| mDataFlow == DataFlow.ContinuousPrePostTrigger)
				return true;
			else
				return false;
		}

		internal bool IsSingleValueFlow()
		{
			return mDataFlow == DataFlow.SingleValue;
		}

#endregion

		/// <summary>
		/// Virtual, so a derived subsystem can report its own element count. The constructor calls
		/// it before any other setup.
		/// </summary>
		internal virtual int GetNumElements()
		{
			return mDevice.GetNumSubsystemElements(mSubsystemType);
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure wins: single-value support,
		/// SingleValue flow, ConfiguredForSingleValue state, then channel range. The gain is
		/// checked only if all of these pass. Failures are returned as a code, not thrown.
		/// </summary>
		internal ErrorCode ValidateSingleValue(OpenLayers.ZenreLia.DtIoctl.SINGLE_VALUE_INFO pSingleValueParams)
		{
			ErrorCode retCode = ErrorCode.NoError;

			if(!mSupportsSingleValue)
			{
				retCode = ErrorCode.NotSupported;
			}
			else if(!IsSingleValueFlow())
			{
				retCode = ErrorCode.DataFlowMismatch;
			}
			else if(state != States.ConfiguredForSingleValue)
			{
				retCode = ErrorCode.NotConfigured;
			}
			else
			{
                // The highest valid channel index depends on the current channel type. For
                // example, with Differential and 8 differential channels the limit is 7: channels
                // 0 to 7 pass, and 8 or any negative channel returns InvalidChannel.
                int chanIndexScale = (ChannelType == OpenLayers.Base.ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels) - 1;
				if(pSingleValueParams.Channel > chanIndexScale || pSingleValueParams.Channel < 0)
				{
					retCode = ErrorCode.InvalidChannel;
				}
			}

			if(retCode == ErrorCode.NoError)
			{
				// Only analog subsystems get a gain check. The cast throws InvalidCastException if
				// an analog-type subsystem is not an AnalogSubsystem.
				if(SubsystemType == SubsystemType.AnalogInput || SubsystemType == SubsystemType.AnalogOutput)
				{
					// validate gain
					double gain = 0;
					// The gain is rebuilt from the request through ValueConverter.CombineDouble,
					// then compared for exact equality with each entry of SupportedGains. A value
					// that differs only by rounding returns InvalidGain.
					ValueConverter.CombineDouble(pSingleValueParams.Gain, ref gain);
					double[] suppGains = ((AnalogSubsystem)this).SupportedGains;
					bool found = false;
					foreach (double dbl in suppGains)
					{
						if (dbl == gain)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						retCode = ErrorCode.InvalidGain;
					}
				}
			}
			return retCode;
		}

		/// <summary>
		/// Same order of checks and the same gain test as ValidateSingleValue, without the channel
		/// range step.
		/// </summary>
		internal ErrorCode ValidateSingleValues(OpenLayers.ZenreLia.DtIoctl.SINGLE_VALUES_INFO pSingleValueParams)
		{
			ErrorCode retCode = ErrorCode.NoError;

			if(!mSupportsSingleValue)
			{
				retCode = ErrorCode.NotSupported;
			}
			else if(!IsSingleValueFlow())
			{
				retCode = ErrorCode.DataFlowMismatch;
			}
			else if(state != States.ConfiguredForSingleValue)
			{
				retCode = ErrorCode.NotConfigured;
			}

			if(retCode == ErrorCode.NoError)
			{
				if(SubsystemType == SubsystemType.AnalogInput || SubsystemType == SubsystemType.AnalogOutput)
				{
					// validate gain
					double gain = 0;
					ValueConverter.CombineDouble(pSingleValueParams.Gain, ref gain);
					double[] suppGains = ((AnalogSubsystem)this).SupportedGains;
					bool found = false;
					foreach (double dbl in suppGains)
					{
						if (dbl == gain)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						retCode = ErrorCode.InvalidGain;
					}
				}
			}
			return retCode;
		}
		/// <summary>
		/// Like ValidateSingleValue, with one extra step after the support check: the subsystem
		/// must report returnsFloats, otherwise NotSupported is returned.
		/// </summary>
		internal ErrorCode ValidateSingleFloat(OpenLayers.ZenreLia.DtIoctl.SINGLE_FLOAT_INFO pSingleValueParams)
	    {
			ErrorCode retCode = ErrorCode.NoError;

			if(!mSupportsSingleValue)
			{
				retCode = ErrorCode.NotSupported;
			}
			else if(!returnsFloats)
			{
				retCode = ErrorCode.NotSupported;
			}
			else if(!IsSingleValueFlow())
			{
				retCode = ErrorCode.DataFlowMismatch;
			}
			else if(state != States.ConfiguredForSingleValue)
			{
				retCode = ErrorCode.NotConfigured;
			}
			else
			{
                int chanIndexScale = (ChannelType == OpenLayers.Base.ChannelType.Differential ? MaxDifferentialChannels : MaxSingleEndedChannels) - 1;
                if ( pSingleValueParams.Channel > chanIndexScale || pSingleValueParams.Channel < 0)
				{
					retCode = ErrorCode.InvalidChannel;
				}
			}

			if(retCode == ErrorCode.NoError)
			{
				if(SubsystemType == SubsystemType.AnalogInput || SubsystemType == SubsystemType.AnalogOutput)
				{
					// validate gain
					double gain = 0;
					ValueConverter.CombineDouble(pSingleValueParams.Gain, ref gain);
					double[] suppGains = ((AnalogSubsystem)this).SupportedGains;
					bool found = false;
					foreach (double dbl in suppGains)
					{
						if (dbl == gain)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						retCode = ErrorCode.InvalidGain;
					}
				}
			}
			return retCode;
	    }

		/// <summary>
		/// Sends one IEPE entry per supported channel whose subsystem type matches this subsystem,
		/// using the IEPECONFIG request. The entries take coupling and excitation current from
		/// SupportedChannels positions 0 to count-1. The driver's code is returned, not thrown.
		/// </summary>
		internal ErrorCode ConfigureIepe()
		{

			logger.BeginScope(StringTable.ReadString(100));

			ErrorCode retCode = ErrorCode.NoError;

			DtIoctl.IepeConfiglist pConfig = new DtIoctl.IepeConfiglist();
			int countChans = 0;
			// This first pass only counts matching channels. For example, 4 matching entries among
			// 6 supported channels produce an array of 4 entries.
			for(int curChan = 0; curChan < this.SupportedChannels.Count; curChan++)
				if (this.SupportedChannels[curChan].SubsystemType == this.SubsystemType)
					countChans += 1;

			pConfig.numEntries = countChans;
			pConfig.iepeConfig = new DtIoctl.IepeConfigEntry[countChans];

			for(int i = 0; i < countChans; i++)
			{
				pConfig.iepeConfig[i] = new DtIoctl.IepeConfigEntry();

				pConfig.iepeConfig[i].CouplingType = this.SupportedChannels[i].Coupling;

				pConfig.iepeConfig[i].CurrentSource = this.SupportedChannels[i].ExcitationCurrentSource;
				pConfig.iepeConfig[i].CurrentVal = this.SupportedChannels[i].ExcitationCurrentValue;
			}

			// These header fields tell the driver which subsystem and element the request is for
			// and the current state; the error status is cleared before the call.
			pConfig.ssType = mSubsystemType;  //Value of subsystem OL_SSXXXXXX
			pConfig.ssElement = mElement; //Subsystem element
			pConfig.ssState = state; //Subsystem state
			pConfig.ssErrStatus = 0; //ERROR_INFO

			DtIoctl.IepeConfigInterop cReq = new DtIoctl.IepeConfigInterop(pConfig);

			retCode = NativeDriver.DeviceIoControl(DeviceHandle,
													DtIoctl.DTOL_IRP_MN_IEPECONFIG,
													cReq);

			return retCode; 
		}

		/// <summary>
		/// Checks run in order: not running, not stopping, and the chosen flow is supported. The
		/// first failure is logged and thrown as OlException. On success the state becomes
		/// ConfiguredForContinuous for any continuous flow and ConfiguredForSingleValue otherwise;
		/// on failure the state is left unchanged.
		/// </summary>
		public virtual void Config()
		{
			ErrorCode retCode = ErrorCode.NoError;
			if(IsRunningState())
			{
				retCode = ErrorCode.AlreadyRunning;
			}
			else if(IsStopping())
			{
				retCode = ErrorCode.SubsystemStopping;
			}
			else if((IsContinuousFlow() && !SupportsContinuous) || (IsSingleValueFlow() && !SupportsSingleValue))
			{
				retCode = ErrorCode.NotSupported;
			}

			// IEPE settings are sent before the configuration itself.
			if(retCode == ErrorCode.NoError && IsIepeInput)
			{
				retCode = ConfigureIepe();
			}
			if(retCode == ErrorCode.NoError)
			{
				// The header fields are refreshed on every call, because element and state are
				// held in this object rather than kept current inside deviceConfig.
				deviceConfig.ssType = mSubsystemType; // Value of acquisition subsystem
				deviceConfig.ssElement = mElement; //Subsystem element
				deviceConfig.ssState = state; //Subsystem state
				deviceConfig.ssErrStatus = 0; //ERROR_INFO
				// Only the channel list entries in use are sent after DEVICE_CFG.
				DtIoctl.DeviceConfigInterop cReq = new DtIoctl.DeviceConfigInterop(deviceConfig, deviceConfigEx, mChannelList, mChannelList.Count);
				// A driver error here is also thrown, so the state below is updated only after the
				// driver has accepted the configuration.
				retCode = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_CONFIG, cReq);
			}
			if(retCode != ErrorCode.NoError)
			{
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Function call error");
				throw new OlException(new OlError(retCode),this);
			}
			state = IsContinuousFlow() ? States.ConfiguredForContinuous : States.ConfiguredForSingleValue;
		}

		/// <summary>
		/// Starts all Subsystems
		/// </summary>

		public virtual void Start()
		{
			OlError lastError = new OlError(ErrorCode.NotSupported);
			throw new OlException(lastError);
		}
		/// <summary>
		/// First step of a continuous start. It requires continuous support and flow, a subsystem
		/// that is neither running nor stopping, a completed Config and, when buffering is
		/// supported, at least one queued buffer. It posts a command to the stream controller,
		/// sends PRESTART, and sets PreStarted only if the driver accepts.
		/// </summary>
		internal virtual void PrepareStart()
		{
			logger.BeginScope(StringTable.ReadString(149));
			DtIoctl.DriverMessageInterop drvMessage = new DtIoctl.DriverMessageInterop();
			drvMessage.ssType = this.SubsystemType; // Value of acquisition subsystem
			drvMessage.ssElement = mElement; //Subsystem element
			// The message carries the state at entry, which is a Configured state, not PreStarted.
			drvMessage.ssState = state; //Subsystem state

			ErrorCode retCode = ErrorCode.NoError;
			if(!SupportsContinuous)
			{
				retCode = ErrorCode.NotSupported;

			} else if(!IsContinuousFlow())
			{
				retCode = ErrorCode.DataFlowMismatch;
			}
			else if(IsRunningState())
			{
				retCode = ErrorCode.AlreadyRunning;
			}
			else if(IsStopping())
			{
				retCode = ErrorCode.SubsystemStopping;
			}
			else if(!IsConfigured())
			{
				retCode = ErrorCode.NotConfigured;
			}
			else if(SupportsBuffering && mBufferQueue.QueuedCount == 0)
			{
				retCode = ErrorCode.NoQueuedBuffers;
			}
			if (retCode != ErrorCode.NoError)
			{
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Function call error");
				throw new OlException(new OlError(retCode),this);
			}

			// The command is posted before the PRESTART request, so the stream controller has
			// received it even if the driver then rejects the request.
			streamController.PostCommand(16495);

			retCode = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_PRESTART, drvMessage);
			if(retCode != ErrorCode.NoError)
			{
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Function call error");
				throw new OlException(new OlError(retCode),this);
			}
			state = States.PreStarted;
			logger.EndScope(StringTable.ReadString(149));
		}
		/// <summary>
		/// Sends SIMULSTART without checking state and leaves the state unchanged. A driver error
		/// code is logged and thrown as OlException.
		/// </summary>
		internal virtual void Prime()
		{
			logger.BeginScope(StringTable.ReadString(189));
			DtIoctl.DriverMessageInterop drvMessage = new DtIoctl.DriverMessageInterop();
			drvMessage.ssType = this.SubsystemType; // Value of acquisition subsystem
			drvMessage.ssElement = mElement; //Subsystem element
			drvMessage.ssState = state; //Subsystem state

			ErrorCode retCode = ErrorCode.NoError;
			retCode = NativeDriver.DeviceIoControl(DeviceHandle, DtIoctl.DTOL_IRP_MN_SIMULSTART, drvMessage);
			if(retCode != ErrorCode.NoError)
			{
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Function call error");
				throw new OlException(new OlError(retCode),this);
			}
			logger.EndScope(StringTable.ReadString(189));
		}
		/// <summary>
		/// Final managed step of a start. It sends nothing to the driver; it only moves the state
		/// from PreStarted to Running after checking flow and state. It throws NotPrestarted when
		/// PrepareStart has not succeeded first.
		/// </summary>
		internal virtual void BeginRun()
		{
			logger.BeginScope(StringTable.ReadString(224));
			DtIoctl.DriverMessageInterop drvMessage = new DtIoctl.DriverMessageInterop();
			drvMessage.ssType = this.SubsystemType; // Value of acquisition subsystem
			drvMessage.ssElement = mElement; //Subsystem element
			drvMessage.ssState = state; //Subsystem state

			ErrorCode retCode = ErrorCode.NoError;
			if(!SupportsContinuous)
			{
				retCode = ErrorCode.NotSupported;
			}
			if(!IsContinuousFlow())
			{
				retCode = ErrorCode.DataFlowMismatch;
			}
			else if(IsStopping())
			{
				retCode = ErrorCode.SubsystemStopping;
			}
			else if(IsRunningState() && state != States.PreStarted)
			{
				retCode = ErrorCode.AlreadyRunning;
			}
			else if(state != States.PreStarted)
			{
				retCode = ErrorCode.NotPrestarted;
			}

			if (retCode != ErrorCode.NoError)
			{
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Function call error");
				throw new OlException(new OlError(retCode),this);
			}
			state = States.Running;
			logger.EndScope(StringTable.ReadString(224));
		}
		/// <summary>
		/// Stops all Subsystems
		/// </summary>
		public virtual void Stop()
		{
			OlError lastError = new OlError(ErrorCode.NotSupported);
			throw new OlException(lastError);
		}
		internal virtual void Resume()
		{
			OlError lastError = new OlError(ErrorCode.NotSupported);
			throw new OlException(lastError);
		}

		internal virtual void Flush()
		{
			OlError lastError = new OlError(ErrorCode.NotSupported);
			throw new OlException(lastError);
		}

		/// <summary>
		/// Reset the subsystem: call Abort the set state to 
		/// </summary>
		public virtual void Reset()
		{
			try
			{
				Abort();
			}
			catch(Exception)
			{
				throw;
			}
			DtIoctl.DriverMessageInterop drvMessage = new DtIoctl.DriverMessageInterop();
			drvMessage.ssType = this.SubsystemType; // Value of acquisition subsystem
			drvMessage.ssElement = mElement; //Subsystem element
			drvMessage.ssState = state; //Subsystem state

			ErrorCode retCode = NativeDriver.DeviceIoControl(DeviceHandle,
															 DtIoctl.DTOL_IRP_MN_RESET,
															 drvMessage);
			if(retCode != ErrorCode.NoError)
			{
				logger.WriteLineIfEnabled(LoggerLevel.Error, "Function call error");
				throw new OlException(new OlError(retCode), this);
			}
			state = States.Initialized;
		}

		/// <summary>
		/// Abort all Subsystems
		/// </summary>
		public virtual void Abort()
		{
			OlError lastError = new OlError(ErrorCode.NotSupported);
			throw new OlException(lastError);
		}

		internal OpenLayers.ZenreLia.DtIoctl.DEVICE_CFG DeviceConfig
		{
			get{ return this.deviceConfig; }
		}

		internal OpenLayers.ZenreLia.DtIoctl.DEVICE_CFG_EX DeviceConfigEx
		{
			get{ return this.deviceConfigEx; }
		}

		/// <summary>
		/// Resets every configuration field to its default. The channel list, clock limits, trigger
		/// range and reference trigger defaults come first, then the flat deviceConfig fields, each
		/// mirrored in its private field so getters and the structure agree. It reads capability
		/// fields, so it needs SetCapabilitiesAndLimits to have run, and it does not change the
		/// state.
		/// </summary>
		protected internal virtual void SetDefaultConfig() 
		{
			deviceConfigEx.supportLevel = 0xCAFE0001;
			mChannelList.ApplyConfig(ref deviceConfig);

			mClock.InitializeLimits();

			mTrigger.UpdateRange();

			mReferenceTrigger.ApplyDefaults();

			deviceConfig.bUseDma=false;
			deviceConfig.bGapFree=false;
			deviceConfig.bSpecialVpiConfigMode=false;
			deviceConfig.hMfWndNotify=IntPtr.Zero;
			deviceConfig.bTrigScan=false;
			deviceConfig.bSynchDio=false;
			// Waveform-only subsystems default to single wrap, because the WrapSetting setter
			// would refuse None for them.
			if (supportsWaveformModeOnly)
			{
				deviceConfig.usWrap=(UInt16)WrapMode.Single;
				wrapMode=WrapMode.Single;
			}
			else
			{
				deviceConfig.usWrap=(UInt16)WrapMode.None;
				wrapMode=WrapMode.None;
			}
			// A subsystem reporting any differential channels defaults to Differential. For
			// example, 0 differential channels gives SingleEnded.
			if (mMaxDifferentialChannels != 0)
			{
				deviceConfig.usChannelType=(UInt16)ChannelType.Differential;
				mChannelType=ChannelType.Differential ;
			}
			else
			{
				deviceConfig.usChannelType=(UInt16)ChannelType.SingleEnded ;
				mChannelType=ChannelType.SingleEnded;
			}
			deviceConfig.usNumChannels=(System.UInt16)mNumChannels;
			// Two's complement is the default whenever it is supported; otherwise binary.
			mEncoding = mSupportsTwosCompEncoding? Encoding.TwosComplement : Encoding.Binary ;
			deviceConfig.usEncoding= (UInt16) mEncoding;
			deviceConfig.usTrigger=(UInt16)TriggerType.Software;
			// The first supported resolution becomes the default. An empty resolution array makes
			// this index throw.
			mResolution = (short) mSupportedResolutions[0];
			deviceConfig.usResolution=(UInt16)mResolution;
			deviceConfig.usClockSource= (UInt16) ClockSource.Internal;
			deviceConfig.ulBase = (uint)mClock.BaseClockFrequency;
			deviceConfig.usClockFreqMode = Clock.InternalSource;
			deviceConfig.ulExternClockDivider = (uint)mClock.MinExtClockDivider;
            // Continuous is the default flow when supported; otherwise SingleValue.
            mDataFlow = mSupportsContinuous ? DataFlow.Continuous : DataFlow.SingleValue;
			deviceConfig.usDataFlow=(System.UInt16) mDataFlow;
			deviceConfig.usPreTrigger=(UInt16)TriggerType.Software;
			deviceConfig.usRetrigger=(UInt16)TriggerType.Software;
			deviceConfig.usRetriggerMode=(UInt16)OpenLayers.ZenreLia.DtIoctl.RETRIG_MODE.RETRIG_IMMEDIATE;
			deviceConfig.dfCount_Duration=0;
			deviceConfig.uiResolution=0;

			mSyncType =  SynchronizationModes.None ;

			// IEPE support is forced on for drivers whose names contain either of these two
			// strings, whatever the capability read returned. This changes IsIepeInput and
			// therefore what Config sends.
			if( (this.Device.DriverName.Contains("CI2032")) ||
				(this.Device.DriverName.Contains("CI2004")) )
                mSupportsIepe = true;
			// Temperature settings are applied last, after all the fields above have been set.
			this.SupportedChannels.ApplyTemperatureConfig();
		}

#region Event Wait Handling
		/// <summary>
		/// Subscriptions go straight to eventHub's events; this class keeps no handler list of its
		/// own. The same holds for the five events that follow.
		/// </summary>
		public event GeneralFailureHandler GeneralFailureEvent
		{
			add { eventHub.GeneralFailure += value; }
			remove { eventHub.GeneralFailure -= value; }
		}

		public event DeviceRemovedHandler DeviceRemovedEvent
		{
			add { eventHub.DeviceRemoved += value; }
			remove { eventHub.DeviceRemoved -= value; }
		}

		public event QueueDoneHandler QueueDoneEvent
		{
			add { eventHub.QueueDone += value; }
			remove { eventHub.QueueDone -= value; }
		}

		public event QueueStoppedHandler QueueStoppedEvent
		{
			add { eventHub.QueueStopped += value; }
			remove { eventHub.QueueStopped -= value; }
		}

		public event BufferDoneHandler BufferDoneEvent
		{
			add { eventHub.BufferDone += value; }
			remove { eventHub.BufferDone -= value; }
		}

		public event BufferReusedHandler BufferReusedEvent
		{
			add { eventHub.BufferReused += value; }
			remove { eventHub.BufferReused -= value; }
		}
#endregion
        
		public virtual SubsystemType SubsystemType
		{
			get {return mSubsystemType;}
		}

		public bool StopOnError
		{
			get {return mStopOnError;}
			set {mStopOnError = value;}
		}

		public bool AsynchronousStop
		{
			get {return mAsynchronousStop;}
			set {mAsynchronousStop = value;}
		}

		/// <summary>
		/// Rejected while running or stopping, when no continuous flow is supported, for Single
		/// without single-wrap support, and for None on waveform-only subsystems. An accepted value
		/// updates usWrap and resets the state to Initialized, so Config must run again.
		/// </summary>
		internal WrapMode WrapSetting
		{
			get {return wrapMode;}
			set
			{
				if(!IsConfigurable())
				{
                    mErrorEventInfo.Code = ErrorCode.AlreadyRunning;
					throw new OlException(mErrorEventInfo, this);
				}
				if(!(SupportsContinuous || SupportsContinuousPreTrigger || 
					SupportsContinuousPrePostTrigger))
				{
                    mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Wrap mode " + value;
					throw new OlException(mErrorEventInfo, this);
				}

				if(value.CompareTo(WrapMode.Single) == 0 && !SupportsSingleWrap)
				{
                    mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Wrap mode " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				if(value.CompareTo(WrapMode.None) == 0 && supportsWaveformModeOnly)
				{
                    mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Wrap mode " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				wrapMode = value;
				deviceConfig.usWrap = (UInt16) wrapMode;
				state = States.Initialized;
			}
		}

		/// <summary>
		/// Example: after Config, setting SingleEnded on a subsystem that supports it resets the
		/// state to Initialized. PrepareStart then throws NotConfigured until Config runs again.
		/// </summary>
		public ChannelType ChannelType
		{
			get {return mChannelType;}
			set
			{
				if(!IsConfigurable())
				{
                    mErrorEventInfo.Code = ErrorCode.AlreadyRunning;
					throw new OlException(mErrorEventInfo, this);
				}
				if((value.CompareTo(ChannelType.Differential) == 0 && !SupportsDifferential) ||
					(value.CompareTo(ChannelType.SingleEnded) == 0 && !SupportsSingleEnded))
				{
                    mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Channel Type " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				mChannelType = value;
				state = States.Initialized;
				deviceConfig.usChannelType = (UInt16) mChannelType;
			}
		}

		/// <summary>
		/// Each flow can be chosen only if its support flag is set. The chosen flow later decides
		/// which Configured state Config sets and whether the single-value validators accept
		/// requests.
		/// </summary>
		public DataFlow DataFlow
		{
			get {return mDataFlow;}
			set
			{
				if(!IsConfigurable())
				{
                    mErrorEventInfo.Code = ErrorCode.AlreadyRunning;
					throw new OlException(mErrorEventInfo, this);
				}
				if((value.CompareTo(DataFlow.Continuous) == 0 && !SupportsContinuous) ||
					(value.CompareTo(DataFlow.ContinuousPreTrigger) == 0 && !SupportsContinuousPreTrigger) ||
					(value.CompareTo(DataFlow.ContinuousPrePostTrigger) == 0 && !SupportsContinuousPrePostTrigger) ||
					(value.CompareTo(DataFlow.SingleValue) == 0 && !SupportsSingleValue))
				{
					mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Data Flow " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				mDataFlow = value;
				deviceConfig.usDataFlow = (UInt16) mDataFlow;
				state = States.Initialized;
			}
		}

		/// <summary>
		/// Accepted only while configurable and only for a supported encoding. A change updates
		/// usEncoding and sends the state back to Initialized.
		/// </summary>
		public Encoding Encoding
		{
			get {return mEncoding;}
			set
			{
				if(!IsConfigurable())
				{
					mErrorEventInfo.Code = ErrorCode.AlreadyRunning;
					throw new OlException(mErrorEventInfo, this);
				}
				if((value.CompareTo(Encoding.Binary) == 0 && !SupportsBinaryEncoding) ||
					(value.CompareTo(Encoding.TwosComplement) == 0 && !SupportsTwosCompEncoding))
				{
					mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Encoding " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				mEncoding = value;
				deviceConfig.usEncoding = (UInt16) mEncoding;
				state = States.Initialized;
			}
		}

		/// <summary>
		/// Accepts any value between the first and last supported entries, inclusive. For example,
		/// with supported values {12, 16} and a count of 2, 14 also passes, while 11 and 17 throw
		/// InvalidResolution.
		/// </summary>
		public virtual short Resolution
		{
			get {return mResolution;}
			set
			{
				if(!IsConfigurable())
				{
					mErrorEventInfo.Code = ErrorCode.AlreadyRunning;
					throw new OlException(mErrorEventInfo, this);
				}
				if(!SupportsSoftwareResolution)
				{
					mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Bits " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				if(value < mSupportedResolutions[0] || value > mSupportedResolutions[mNumberOfResolutions - 1])
				{
					mErrorEventInfo.Code = ErrorCode.InvalidResolution;
					mErrorEventInfo.PrependDetail = "Bits " + value;
					throw new OlException(mErrorEventInfo, this);
                }

                mResolution = value;
				deviceConfig.usResolution = (UInt16)mResolution;
				state = States.Initialized;
			}
		}

		/// <summary>
		/// Checks only synchronization support: there is no state check and no state reset. The
		/// value goes to deviceConfigEx rather than deviceConfig.
		/// </summary>
		public SynchronizationModes SynchronizationMode
		{
			get {return mSyncType;}
			set
			{
				if(!SupportsSynchronization)
				{
					mErrorEventInfo.Code = ErrorCode.NotSupported;
					mErrorEventInfo.PrependDetail = "Mode: " + value;
					throw new OlException(mErrorEventInfo, this);
				}
				mSyncType = value;
				deviceConfigEx.SynchronizationMode = (int) mSyncType;
			}
		}

		/// <summary>
		/// Loads capabilities from the driver session into fields. The clock, trigger and reference
		/// trigger load their own parts first, and the channel list receives its channel limits at
		/// the end.
		/// </summary>
		private void SetCapabilitiesAndLimits()
		{
			// Getting subsystem capabilities list
			mClock.LoadSettings(driverHandle);

			mTrigger.LoadCapabilities(driverHandle);

			mReferenceTrigger.LoadCapabilities(driverHandle);

			// Getting max resolution and supported resolutions
			driverHandle.ReadIndexValue(RegisterAddress.Register10, ref mNumberOfResolutions);
			mSupportedResolutions = new double[mNumberOfResolutions];
			driverHandle.CopyTertiaryValues(ref mSupportedResolutions, mNumberOfResolutions);

			// Getting Encoding
			driverHandle.ReadIndexFlag(RegisterAddress.Register14, ref mSupportsBinaryEncoding);
			driverHandle.ReadIndexFlag(RegisterAddress.Register15, ref mSupportsTwosCompEncoding);

			driverHandle.ReadIndexFlag(RegisterAddress.Register51, ref mSupportsSimultaneousStart);
			driverHandle.ReadIndexFlag(RegisterAddress.Register79, ref mSupportsBuffering);
			driverHandle.ReadIndexFlag(RegisterAddress.Register35, ref mSupportsContinuous);
			driverHandle.ReadIndexFlag(RegisterAddress.Register36, ref mSupportsSingleValue);
			driverHandle.ReadIndexFlag(RegisterAddress.Register77, ref mSupportsContinuousPreTrigger);
			driverHandle.ReadIndexFlag(RegisterAddress.Register78, ref mSupportsContinuousPrePostTrigger);
			driverHandle.ReadIndexValue(RegisterAddress.Register7, ref mNumChannels);
			driverHandle.ReadIndexFlag(RegisterAddress.Register34, ref mSupportsSoftwareResolution);
			driverHandle.ReadIndexValue(RegisterAddress.Register86, ref mFifoSize);
			driverHandle.ReadIndexFlag(RegisterAddress.Register11, ref mSupportsTimestamp);
			driverHandle.ReadIndexFlag(RegisterAddress.Register12, ref mSupportsSingleEnded);
			driverHandle.ReadIndexFlag(RegisterAddress.Register13, ref mSupportsDifferential);
			driverHandle.ReadIndexValue(RegisterAddress.Register0, ref mMaxSingleEndedChannels);
			driverHandle.ReadIndexValue(RegisterAddress.Register1, ref mMaxDifferentialChannels);
			driverHandle.ReadIndexFlag(RegisterAddress.Register39, ref mSupportsSingleWrap);
			driverHandle.ReadIndexFlag(RegisterAddress.Register38, ref mSupportsMultipleWrap);
			driverHandle.ReadIndexFlag(RegisterAddress.Register32, ref mSupportsProgrammableGain);
			driverHandle.ReadIndexFlag(RegisterAddress.Register49, ref mSupportsChannelListInhibit);

			bool bOut;	
			// Getting if AC coupling is supported
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel0, out this.mSupportsACCoupling);
	
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel52, out this.mSupportsIepe);


			// Unless device specifically says no, it should be able to do these
			this.mSupportsDCCoupling = true;

			// Getting if external current source is supported
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel3, out this.mSupportsExternalCurrentSrc);

			// Getting if internal current source is supported
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel2, out this.mSupportsInternalCurrentSrc);
			
			// Getting if ADC Waveform mode is supported
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel11, out this.supportsWaveformModeOnly);

			// Getting if ADC Returns floats is supported
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel13, out this.returnsFloats);

			// Getting if AO allows outputting current
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel14, out this.supportsCurrentOutput);

			// Getting if AO allows setting single values
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel15, out this.supportsSetSingleValues);

			// Getting if AO can mute (keep outputting the last value)
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel23, out this.mSetLastValueSupported);

			// Getting if the subsystem can interrupt (DI on change, CT on its events)
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel24, out this.supportsInterruptOnChange);
			
			// Getting Sync support
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel21, out this.mSupportsSynchronization);

			// Getting strain gage information
			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel36, out this.mSupportsStrainGage);
			// Excitation, shunt calibration and remote sense entries are read only when strain
			// gage support is reported. Minimum and maximum excitation voltage are read only when
			// an internal excitation source is also reported; otherwise those fields keep their
			// default of zero.
			if(mSupportsStrainGage)
			{
				bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType, 
					mElement, ChannelIndex.Channel37, out this.mSupportsInternalExcitationVoltageSrc);
				bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
					mElement, ChannelIndex.Channel38, out this.mSupportsExternalExcitationVoltageSrc);
				if(mSupportsInternalExcitationVoltageSrc)
				{
					bOut = driverHandle.TryReadDouble((uint) mDevice.BoardSerial, this.SubsystemType,
						mElement, ChannelIndex.Channel39, out this.mMinExcitationVoltageValue);
					bOut = driverHandle.TryReadDouble((uint) mDevice.BoardSerial, this.SubsystemType,
						mElement, ChannelIndex.Channel40, out this.mMaxExcitationVoltageValue);
				}
				bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
					mElement, ChannelIndex.Channel41, out this.mSupportsShuntCalibration);
				bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
					mElement, ChannelIndex.Channel42, out this.mSupportsRemoteSense);
			}

			bOut = driverHandle.TryReadBool((uint) mDevice.BoardSerial, this.SubsystemType,
											mElement, ChannelIndex.Channel44, out this.mSupportsExternalRange);
			mChannelList.WriteMaxChannels(driverHandle);
		}

		public bool SupportsSingleEnded
		{
			get {return mSupportsSingleEnded;}
		}

		public bool SupportsDifferential
		{
			get {return mSupportsDifferential;}
		}

		public bool SupportsBinaryEncoding
		{
			get {return mSupportsBinaryEncoding;}
		}


		public int MaxSingleEndedChannels
		{
			get {return mMaxSingleEndedChannels;}
		}

        public int MaxDifferentialChannels
        {
            get { return mMaxDifferentialChannels; }
        }

		internal bool SupportsExternalRange
		{
			get {return mSupportsExternalRange;}
		}

		internal bool SupportsSingleWrap
		{
			get {return mSupportsSingleWrap;}
		}

		public bool SupportsTwosCompEncoding
		{
			get {return mSupportsTwosCompEncoding;}
		}

		public bool SupportsSimultaneousStart
		{
			get {return mSupportsSimultaneousStart;}
		}

		public bool SupportsBuffering
		{
			get {return mSupportsBuffering;}
		}

		public bool SupportsContinuous
		{
			get {return mSupportsContinuous;}
		}


		public bool SupportsSingleValue
		{
			get {return mSupportsSingleValue;}
		}

		public bool SupportsContinuousPreTrigger
		{
			get {return mSupportsContinuousPreTrigger;}
		}

		public bool SupportsContinuousPrePostTrigger
		{
			get {return mSupportsContinuousPrePostTrigger;}
		}

		public bool SupportsProgrammableGain
		{
			get {return mSupportsProgrammableGain;}
		}

		public bool SupportsChannelListInhibit
		{
			get {return mSupportsChannelListInhibit;}
		}

		internal bool SupportsTimestamp
		{
			get {return mSupportsTimestamp;}
		}

		public int NumberOfChannels
		{
			get { return mNumChannels; }
		}

		public bool SupportsSoftwareResolution
		{
			get {return mSupportsSoftwareResolution;}
		}

		public int NumberOfResolutions
		{
			get {return mNumberOfResolutions;}
		}

		/// <summary>
		/// Returns the internal array itself, so changes made by a caller alter the bounds the
		/// Resolution setter checks.
		/// </summary>
		public double[] SupportedResolutions
		{
			get {return mSupportedResolutions;}
		}

		public int FifoSize
		{
			get {return mFifoSize;}
		}

		public bool SupportsWaveformModeOnly
		{
			get {return supportsWaveformModeOnly;}
		}

		public bool ReturnsFloats
		{
			get {return returnsFloats;}
		}

		public bool SupportsCurrentOutput
		{
			get {return supportsCurrentOutput;}
		}

		public bool SupportsSetSingleValues
		{
			get {return supportsSetSingleValues;}
		}

		public bool SupportsSynchronization
		{
			get {return mSupportsSynchronization;}
		}

		/// <summary>
		/// Running, Stopping and Aborting count as running without asking the driver. In any other
		/// state the hardware state is read, and any value above Ready counts, for example Armed,
		/// Done or Error. Any exception during that read is swallowed and the result is false.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				bool running = false;
				if (IsRunningState() || IsStopping())
				{
					running = true;
				}
				else
				{
					try
					{
						#region get from driver state
						HardwareState hwState = (HardwareState)(int)mDevice.ReadHardwareParam(this, DtIoctl.HW_PARAM_TYPE.HW_STATE);

						if (hwState > HardwareState.Ready)
						{
							running = true;
						}
						#endregion
					}
					catch { }
				}
				return running;
			}
		}
	}
}
