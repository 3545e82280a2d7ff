using System;
using System.Collections;
using System.Security.Permissions;

namespace OpenLayers.DeviceCollection
{
    /// <summary>
    /// An abstract base class for all subsystems.
    /// </summary>	
    public abstract class SubsystemBase:IDisposable
    {	
        /// <summary>
        /// Constructs a new SubsystemBase object.
        /// </summary>
        /// <param name="device">The parent device.</param>
        /// <param name="subsystemType">The subsystem type to construct.</param>
        /// <param name="element">The subsystem element number.</param>
        internal SubsystemBase(Device device, SubsystemType subsystemType, int element)
        {
            // The scope is ended only on the normal path; a throw anywhere below leaves it open.
            logger.BeginScope(Acquisition.StringTable.ReadString(498));

            ErrorCode error = ErrorCode.NoError;
            	
            // Type and device must be set before GetElementCount below, which reads both.
            mSubsystemType = subsystemType;
            
            mDevice = device;
             
            mElement = element;
            
            // Valid elements run from 0 to count - 1, so with two elements only 0 and 1 pass.
            // GetElementCount is virtual and is called from this constructor, so an override runs
            // before the derived constructor body.
            if (element > (GetElementCount() - 1))
            {
                error = ErrorCode.InvalidElement;
                throw new OlException(new OlError(error));
            }
            
            switch (subsystemType)
            {	
                case OpenLayers.DeviceCollection.SubsystemType.AnalogInput:
                    for (int i = 0; i < device.NumberOfDevices; i++)
                    {
                        OpenLayers.Base.AnalogInputSubsystem analogInputSubsystem = device.CollectionDevices[i].AnalogInputSubsystem(element);
                        // Exactly one board, the one at MasterIndex, becomes master; all others
                        // become slaves.
                        if (i != mDevice.MasterIndex)
                        {
                            analogInputSubsystem.SynchronizationMode = OpenLayers.Base.SynchronizationModes.Slave;
                        }
                        else
                        {
                            analogInputSubsystem.SynchronizationMode = OpenLayers.Base.SynchronizationModes.Master;
                        }
                        // Every board stops asynchronously. The wrapper's own AsynchronousStop
                        // flag, set false below, is not passed down to the boards.
                        analogInputSubsystem.AsynchronousStop = true;

                        // Boards are appended in CollectionDevices order, so index i here is the
                        // board index used by MasterIndex, SubsystemChannelCounts and every master
                        // lookup. The list must stay in this order, with nothing inserted.
                        mDevSubsystems.Add(analogInputSubsystem);
                    }
                    break;

                case OpenLayers.DeviceCollection.SubsystemType.AnalogOutput:
                    for (int i = 0; i < device.NumberOfDevices; i++)
                    {
                        OpenLayers.Base.AnalogOutputSubsystem analogOutputSubsystem = device.CollectionDevices[i].AnalogOutputSubsystem(element);
                        // Output boards are grouped only when each one supports synchronization.
                        // The board subsystem just obtained is disposed before the throw; boards
                        // added in earlier passes stay in the list.
                        if (!analogOutputSubsystem.SupportsSynchronization)
                        { 
                            analogOutputSubsystem.Dispose();
                            throw new OlException(new OlError(ErrorCode.NotSupported));
                        }
                        if (i != mDevice.MasterIndex)
                        {
                            analogOutputSubsystem.SynchronizationMode = OpenLayers.Base.SynchronizationModes.Slave;
                        }
                        else
                        {
                            analogOutputSubsystem.SynchronizationMode = OpenLayers.Base.SynchronizationModes.Master;
                        }    
                        analogOutputSubsystem.AsynchronousStop = true;
                    
                        mDevSubsystems.Add(analogOutputSubsystem);
                    }
                    break;
            }

            // This must follow the board loop. It reads the master entry and every board, and it
            // decides whether a BufferQueue exists.
            ConstructDefaultVariables();

            mChannelList = new ChannelList(mDevice, this);

            mSupportedChannels = new SupportedChannels(mDevice, this);
            // The supported channel set is built from all boards in list order.
            mSupportedChannels.BuildChannels(mDevSubsystems);

            mTrigger = new Trigger(this);

            mReferenceTrigger = new ReferenceTrigger(this);

            mClock = new Clock(this);

            eventRelay = new Acquisition.DeviceEventHub();

            // The wrapper flag starts false, unlike the boards, which were set true above.
            mAsynchronousStop = false;

            // This overwrites the value merged in ConstructDefaultVariables, so
            // SupportsWaveformModeOnly reads false after construction whatever the boards report.
            supportsWaveformModeOnly = false;

            // The subsystem is registered with the device before the forwarder exists; Dispose
            // undoes this through RemoveSubsystem.
            mDevice.Subsystems.Add(this);

            // The forwarder is created only after all boards are collected, because the handlers
            // hooked below are bound to it.
            subsystemForwarder = new Acquisition.AnalogBufferPump(this);
        
            // Hook-up all the event handlers between
            // master and slaves  
            foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
            {
                subsystemBase.BufferDoneEvent += new OpenLayers.Base.BufferDoneHandler(subsystemForwarder.HandleBufferDone);
                subsystemBase.QueueDoneEvent += new OpenLayers.Base.QueueDoneHandler(subsystemForwarder.HandleChannelDone);
                subsystemBase.QueueStoppedEvent += new OpenLayers.Base.QueueStoppedHandler(subsystemForwarder.HandleChannelHalted);
                subsystemBase.GeneralFailureEvent += new OpenLayers.Base.GeneralFailureHandler(subsystemForwarder.HandleSubsystemStopped);
                subsystemBase.DeviceRemovedEvent += new OpenLayers.Base.DeviceRemovedHandler(subsystemForwarder.HandleSubsystemAborted);
                ((OpenLayers.Base.AnalogSubsystem)subsystemBase).SynchronousBufferDone =true;

                // Every entry was added by the switch above as analog input or output, so this
                // branch runs for each board.
                if (subsystemBase.SubsystemType == OpenLayers.Base.SubsystemType.AnalogInput || subsystemBase.SubsystemType == OpenLayers.Base.SubsystemType.AnalogOutput)
                {
                    ((OpenLayers.Base.AnalogSubsystem)subsystemBase).DriverRunTimeErrorEvent += new OpenLayers.Base.DriverRunTimeErrorEventHandler(subsystemForwarder.HandleDriverError);
                    ((OpenLayers.Base.AnalogSubsystem)subsystemBase).IOCompleteEvent += new OpenLayers.Base.IOCompleteHandler(subsystemForwarder.HandleIoComplete);
                }

                // Only input boards raise pre-trigger buffer-done notices, and these go to the
                // forwarder's worker handler.
                if (subsystemBase.SubsystemType == OpenLayers.Base.SubsystemType.AnalogInput)
                {
                    ((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).PreTriggerBufferDoneEvent += new OpenLayers.Base.PreTriggerBufferDoneHandler(subsystemForwarder.HandleBufferDoneForWorkers);
                    ((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SynchronousBufferDone = false;
                }
           }

            logger.EndScope(Acquisition.StringTable.ReadString(498));
        }
        /// <summary>
        /// One logger is shared by all instances.
        /// </summary>
        private static Acquisition.Logger logger = new Acquisition.Logger(Acquisition.StringTable.ReadString(631));
        ~SubsystemBase()
        { 
            this.Dispose(false);
        }   
        #region IDisposable members
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // Dispose and the finalizer run the same cleanup without consulting the disposing
            // argument; a second call does nothing.
            if (!this.disposed)
            {
                // The forwarder is null when the constructor threw before creating it. The
                // finalizer still runs for such an object, so the check is needed there.
                if(subsystemForwarder != null)
                {
                    subsystemForwarder.AbortWorkers();
                }
                mDevice.RemoveSubsystem(this);
            }
            disposed = true;
        }
        
        #endregion IDisposable members
        
        #region Public Properties
        
        /// <summary>
        /// Access the supported channels collection.
        /// </summary>
        /// <value>
        /// Supported channels.
        /// </value>
        public SupportedChannels SupportedChannels
        {
            get
            {
                return mSupportedChannels;
            }
        }
         
        /// <summary>
        /// Access the buffer queue for the subsystem. A buffer 
        /// queue is used to store multiple buffers, 
        /// which may be installed with StartAsync(). 
        /// </summary>
        /// <value>
        /// Buffer queue.
        /// </value>
        public BufferQueue BufferQueue
        {
            get
            {
                // This is null when any board lacks buffering, as decided in
                // ConstructDefaultVariables.
                if (mBufferQueue == null)
                { 
                    OlError error = new OlError(ErrorCode.NotSupported);
                    error.PrependMessage = ToString() + "Does not support buffering.";
                    throw new OlException(error, this);
                }
                return mBufferQueue;
            }
        }
        
        internal Acquisition.DeviceEventHub EventRelay
        {
            get
            {
                return eventRelay;
            }
        }
        
        /// <summary>
        /// Access the Clock.
        /// </summary>
        /// <value>
        /// Clock.
        /// </value>
        public Clock Clock
        {
            get
            {
                return mClock;
            }
        }
       
        /// <summary>
        /// Access the Trigger. Before any trigger is configured, 
        /// check the properties to determine which trigger sources and 
        /// trigger types are supported. Then set the Trigger Source 
        /// and Trigger Type.
        /// </summary>
        /// <value>
        /// Trigger.
        /// </value>
        public Trigger Trigger
        {
            get
            {
                return mTrigger;
            }
        }

        /// <summary>
        /// Access the Reference Trigger. Before any reference trigger is configured, 
        /// check the properties to determine if a reference trigger is supported.
        /// </summary>
        /// <value>
        /// Reference Trigger.
        /// </value>
        public ReferenceTrigger ReferenceTrigger
        {
            get
            {
                return mReferenceTrigger;
            }
        }
              
        /// <summary>
        /// Access the channel list. A channel list is a set of all channel(s)
        /// and range(s) that will be used in a multiple channel conversion. 
        /// Only the single value operation doesn't use the channel list. For 
        /// more information, see the subsystem overview in the OpenLayers User Manual.         
        /// This property is not supported unless the subsystem supports 
        /// continuous operation.
        /// </summary>
        /// <value>
        /// Channel list.
        /// </value>
        public ChannelList ChannelList
        {
            get
            {
                    // The getter requires continuous support on every board, while the setter
                    // below checks buffering support instead.
                    if (!SupportsContinuous)
                    {
                        OlError error = new OlError(ErrorCode.NotSupported);
                        error.PrependMessage = ToString() + "Does not support Continuous operation mode.";
                        throw new OlException(error, this);
                    }

                    return mChannelList;
            }
            set
            {
                if (!mSupportsBuffering)
                {
                    OlError error = new OlError(ErrorCode.NotSupported);
                    error.PrependMessage = ToString() + "channel list not supported";
                    throw new OlException(error, this);
                }
                this.mChannelList = value;
            }
        }
      
        /// <summary>
        /// Get the device object associated with the subsystem.
        /// </summary>
        /// <value>
        /// Device.
        /// </value>
        public Device Device
        {
            get
            {
               return mDevice;
            }
        }
    
        /// <summary>
        /// The subsystem's element number.
        /// </summary>
        /// <value>
        /// Element number.
        /// </value>
        public virtual int Element
        {
            get
            {
                return mElement;
            }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        internal OlBuffer FlushBuffer
        {
            get
            {
                    return mFlushBuffer;
            }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        internal int FlushSampleCount
        {
            get
            {
                return mNumFlushSamples;
            }
        }

        internal bool SupportsIepeInput
        {
            get
            {
                // This is always false for analog output. For input it holds the value from
                // construction or from the last SetDefaultConfig.
                if (this.SubsystemType == SubsystemType.AnalogInput)
                {
                    return mSupportsIepe;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the current state of the master subsystem.
        /// </summary>
        /// <value>
        /// Subsystem state.
        /// </value>
        public States State
        {
            get
            {
                // The master board's state is cast by its number, so the States values must keep
                // the numbering of the board-level states.
                return (States)((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).State;
            }
        }
        #endregion
        
        #region Public Methods
        /// <summary>
        /// Get the number of subsystem elements that scales with device type.
        /// </summary>
        /// <returns>
        /// Number of Elements. The number of subsystem elements associated with the device type.
        /// </returns>
        internal virtual int GetElementCount()
        { 
            return mDevice.GetNumSubsystemElements(mSubsystemType);
        }
     
        /// <summary>
        /// Begins a data I/O operation by activating IsRunning and invokes the appropriate background collection/generation depending 
        /// on the operation type specified (single or multiple).
        /// </summary>
        public virtual void Start()
        {
            // Start is not supported at this level; derived subsystems override Start, Stop and
            // Abort.
            OlError error = new OlError(ErrorCode.NotSupported);
            throw new OlException(error);
        }

        /// <summary>
        /// Stops the data I/O operation.
        /// </summary>
        public virtual void Stop()
        {
            OlError error = new OlError(ErrorCode.NotSupported);
            throw new OlException(error);
        }
      
        /// <summary>
        /// Resets the subsystem to its initial state and restores its default configuration.
        /// </summary>
        public virtual void Reset()
        {
            try
            {
                // Boards are reset in list order. The first failure stops the loop, so later
                // boards are not reset.
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    subsystemBase.Reset();
                } 
            }
            catch (OpenLayers.Base.OlException exception)
            {
                throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
            }
        }
       
        /// <summary>
        /// Immediately stop a function by making Subsystem.IsRunning False.
        /// </summary>
        public virtual void Abort()
        {
            OlError error = new OlError(ErrorCode.NotSupported);
            throw new OlException(error);
        }

        /// <summary>
        /// Configures the subsystem with the current subsystem settings for DAQ synchronized 
        /// or non-synchronized with multiple subsystem instances.       
        /// </summary>
        public virtual void Config()
        {
            logger.BeginScope(Acquisition.StringTable.ReadString(269));

            // first thing is to check to see if the channel lists are empty.
            if (this.ChannelList.ListCount == 0)
            {
                OlError error = new OlError(ErrorCode.EmptyChannelList);
                error.PrependMessage = Acquisition.StringTable.ReadString(295);
                throw new OlException(error, this);
            }

            // The master board's own channel list must hold at least one channel, even when the
            // merged list is not empty; otherwise the call fails with InvalidChannelList.
            if (((OpenLayers.Base.SubsystemBase)mDevSubsystems[this.Device.MasterIndex]).ChannelList.Count == 0)
            {
                OlError error = new OlError(ErrorCode.InvalidChannelList);
                error.PrependMessage = Acquisition.StringTable.ReadString(295);
                throw new OlException(error, this);
            }

            // Physical channel numbers must not decrease along the list, though equal neighbours
            // pass. For example, 0, 2, 2, 5 is accepted, while 0, 3, 1 fails at the third entry
            // with InvalidChannel.
            for (int i = 1; i < this.ChannelList.Count; i++)
            {
                if (this.ChannelList[i].PhysicalChannelNumber < this.ChannelList[i - 1].PhysicalChannelNumber)
                {
                    OlError error = new OlError(ErrorCode.InvalidChannel);
                    error.PrependMessage = Acquisition.StringTable.ReadString(295);
                    throw new OlException(error, this);                    
                }
            }

            // Slaves are configured first, in board order, and the master last; keep this order. A
            // board failure ends the loop, so slaves configured before it stay configured and the
            // master is not configured at all.
            try
            {
                //Config all slaves

                for (int i = 0; i < mDevice.NumberOfDevices; i++)  //this includes the master
                {
                    // A slave with no channels in the merged list is skipped.
                    // SubsystemChannelCounts uses the same board index as mDevSubsystems.
                    if(this.ChannelList.SubsystemChannelCounts[i] > 0) //this guy has channels
                    {
                        // The master is left out here even when it has channels, because it is
                        // configured once, after every slave.
                        if (i != this.Device.MasterIndex)
                        {
                            switch (this.SubsystemType)
                            {
                                case OpenLayers.DeviceCollection.SubsystemType.AnalogInput:
                                    ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[i]).Config();
                                    break;
                                case OpenLayers.DeviceCollection.SubsystemType.AnalogOutput:
                                    ((OpenLayers.Base.AnalogOutputSubsystem)mDevSubsystems[i]).Config();
                                    break;
                            }
                        }
                    }
                }

                //Config Master
                switch (this.SubsystemType)
                {
                    case OpenLayers.DeviceCollection.SubsystemType.AnalogInput:
                        ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[this.Device.MasterIndex]).Config();
                        break;
                    case OpenLayers.DeviceCollection.SubsystemType.AnalogOutput:
                        ((OpenLayers.Base.AnalogOutputSubsystem)mDevSubsystems[this.Device.MasterIndex]).Config();
                        break;
                }
            }
            catch (OpenLayers.Base.OlException exception)
            {
                // Only the numeric error code of the board exception crosses into this layer's
                // OlException; its message is not carried over.
                throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
            }

            logger.EndScope(Acquisition.StringTable.ReadString(269));
        }
        
        /// <summary>
        /// Restores the subsystem to its default settings. Call is on all devSubsytems
        /// since this is a subsystem component.
        /// </summary>
        protected internal virtual void SetDefaultConfig()
        {
            try
            {
                // Boards get defaults in list order. A failure skips the later boards and the IEPE
                // refresh below.
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    subsystemBase.SetDefaultConfig();
                }
            }
            catch (OpenLayers.Base.OlException exception)
            {
                throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
            }

            if (mSubsystemType == SubsystemType.AnalogInput)
            {
                // IEPE support is taken from the master board alone here, replacing the value
                // merged across all boards at construction.
                mSupportsIepe = ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[mDevice.MasterIndex]).SupportsIepe;
            }
            else
            {
                mSupportsIepe = false;
            }
        }
        #endregion

        #region Public events

        /// <summary>
        /// Occurs when an exception occurs during an wrapped asynchronous operation.
        /// </summary>
        public event GeneralFailureHandler GeneralFailureEvent
        {	 
            // Handlers attach to the event hub, not to the boards. Board events reach the
            // forwarder through the handlers hooked in the constructor.
            add 
            {
                this.eventRelay.GeneralFailure += value;
            }
            remove
            {
                 this.eventRelay.GeneralFailure -= value;
            }
        }
        
        /// <summary>
        /// Occurs when a device is removed.
        /// </summary>
        public event DeviceRemovedHandler DeviceRemovedEvent
        {	 
            add 
            {
                this.eventRelay.DeviceRemoved += value;
            }
            remove
            {
                 this.eventRelay.DeviceRemoved -= value;
            }
        }

         /// <summary>
        /// Occurs when all buffers in the buffer queue have been consumed, namely 
        /// transferred to or from the device.
        /// </summary>
        public event QueueDoneHandler QueueDoneEvent
        {	 
            add 
            {
                this.eventRelay.QueueDone += value;
            }
            remove
            {
                 this.eventRelay.QueueDone -= value;
            }
        }
        
        /// <summary>
        /// Occurs when a queue is stopped by a call to Stop().
        /// </summary>
        public event QueueStoppedHandler QueueStoppedEvent
        {	 
            add 
            {
                this.eventRelay.QueueStopped += value;
            }
            remove
            {
                 this.eventRelay.QueueStopped -= value;
            }
        }

        /// <summary>
        /// Occurs when a buffer used in asynchronous operations is done.
        /// </summary>
        public event BufferDoneHandler BufferDoneEvent
        {	 
            add 
            {
                this.eventRelay.BufferDone += value;
            }
            remove
            {
                 this.eventRelay.BufferDone -= value;
            }
        }
        #endregion
        
        #region Set/Get Properties
       
        /// <summary>
        /// Return a subsystem type of either AnalogInput or AnalogOutput for this subsystem.
        /// </summary>
        /// <value>
        /// Subsystem type.
        /// </value> 
        public virtual SubsystemType SubsystemType
        {
            get
            {
                return mSubsystemType;
            }
        }

        /// <summary>
        /// Set or Get the StopOnError property.
        /// </summary>
        /// <remarks>
        /// When StopOnError is True (the default), operations using multiple buffers are immediately 
        /// terminated when a data transfer error occurs. When False, operations continue.
        /// </remarks>
        /// <value>
        /// Stop on error.
        /// </value>
        public bool StopOnError
        {
            get
            {
                // This is read from the master board only, while the setter writes every board.
                return ((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).StopOnError;
            }
            set
            {
                // The new value goes to every board in list order. A board exception here is not
                // converted, and it leaves earlier boards changed and later ones unchanged.
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    subsystemBase.StopOnError = value;
                } 
            }
        }

        /// <summary>
        /// Gets or sets the AsynchronousStop property, which is set True for asynchronous operation 
        /// and set False when synchronous operation is required. Default is False.
        /// </summary>
        /// <remarks>
        /// When running an asynchronous operation using multiple buffers, the AsynchronousStop 
        /// property controls what happens when Stop is called. When this property is False, Stop 
        /// will not return until all the buffers in the queue have been consumed, namely transfered to the device. 
        /// If AsynchronousStop is True, Stop returns immediately. One way to check that all buffers have been 
        /// consumed is to monitor the QueueDoneEvent.
        /// </remarks>
        /// <value>
        /// Asynchronous stop.
        /// </value>
        public bool AsynchronousStop
        {
            get
            {
                return this.mAsynchronousStop;
            }
            // The value is only stored here; the boards keep the AsynchronousStop value of true
            // set in the constructor.
            set
            {   
                this.mAsynchronousStop = value;
            }
        }
       
        /// <summary>
        /// Set or Get the wrap mode.
        /// </summary>
        /// <value>
        /// Buffer wrap mode.
        /// </value>
        internal Acquisition.WaveType WrapMode
        {
            get
            {
                return (Acquisition.WaveType)((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).WrapSetting;
            }
            set
            {
                // A failing board stops the loop, leaving earlier boards with the new setting and
                // later ones with the old; its code is then rethrown as this layer's exception.
                // The same holds for the setters below.
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    try
                    {
                        subsystemBase.WrapSetting = (OpenLayers.Base.WrapMode)value;
                    }
                    catch (OpenLayers.Base.OlException exception)
                    {
                        throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
                    }
                } 
            }
        }
         
        /// <summary>
        /// Set or Get the channel type
        /// </summary>
        /// <value>
        /// ChannelType.
        /// </value>
        public ChannelType ChannelType
        {
            get
            {
               return (ChannelType)((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).ChannelType;
            }
            set
            {
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    try
                    {
                        subsystemBase.ChannelType = (OpenLayers.Base.ChannelType)value;
                    }
                    catch (OpenLayers.Base.OlException exception)
                    {
                        throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the data direction of the subsystem as either input or output.
        /// </summary>
        /// <value>
        /// DataFlow of the subsystem.
        /// </value>
        public DataFlow DataFlow
        {
            get
            {
                return (DataFlow)((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).DataFlow;
            }
             set
             {
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    try
                    {
                        subsystemBase.DataFlow = (OpenLayers.Base.DataFlow)value;
                    }
                    catch (OpenLayers.Base.OlException exception)
                    {
                        throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
                    }
                } 
             }
        }
        
        /// <summary>
        /// Gets or sets the encoding type of the subsystem.<br></br>
        /// 
        /// </summary>
        /// <value>
        /// Encoding of the subsystem.
        /// </value>
        public Encoding Encoding
        {
            get
            {
                return (Encoding)((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).Encoding;
            }
            set
            {
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {	
                    try
                    {
                        subsystemBase.Encoding = (OpenLayers.Base.Encoding)value;
                    }
                    catch (OpenLayers.Base.OlException exception)
                    {
                        throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
                    }
                } 
            }
        }
        
        /// <summary>
        /// Gets or sets the data resolution used by the subsystem. The closest 
        /// supported resolution to the one requested is configured.
        /// Refer to the SupportedResolutions property to determine the supported
        /// resolutions of the subsystem.
        /// </summary>
        /// <value>
        /// Data resolution in bits.
        /// </value>
        public virtual short Resolution
        {
            get
            {
                return ((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).Resolution;
            }
            set
            {
                foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                {
                    try
                    {
                        subsystemBase.Resolution = value;
                    }
                    catch (OpenLayers.Base.OlException exception)
                    {
                        throw new OlException(new OlError((ErrorCode)exception.ErrorCode), this);
                    }
                } 
            }
        }
   
        private void ConstructDefaultVariables()
        {
            // Resolutions and FIFO size come from the master alone; they are not merged across
            // boards.
            mNumResolutions = ((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).NumberOfResolutions;

            mSupResolutions = new double[mNumResolutions];

            mSupResolutions = ((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).SupportedResolutions;

            mFifoSize = ((OpenLayers.Base.SubsystemBase)mDevSubsystems[mDevice.MasterIndex]).FifoSize;

            // Each flag starts true and is cleared by any board that lacks the feature, so the
            // unit claims a feature only when every board has it. For example, if one of three
            // boards lacks buffering, SupportsBuffering is false and no BufferQueue is created.
            mSupportsBinaryEncoding = mSupportsTwosCompEncoding = mSupportsSimultaneousStart = mSupportsBuffering =
                    mSupportsContinuous = mSupportsSingleValue = mSupportsContinuousPreTrigger =
                    mSupportsContinousPrePostTrigger = mSupportsSoftwareResolution = mSupportsGroupedChannels = mSupportsSingleEnded = mSupportsDifferential =
                    mSupportsProgrammableGain = mSupportsChannelListInhibit = supportsWaveformModeOnly = returnsFloats = 
                    supportsCurrentOutput = supportsSetSingleValues =true;     

            if (this.SubsystemType == OpenLayers.DeviceCollection.SubsystemType.AnalogInput)
            {
                // Input-only flags start true for analog input and are narrowed in the loop. For
                // output they stay false, because the loop touches them only for input.
                mSupportsACCoupling = mSupportsIepe = mSupportsExternalCurrentSrc = mSupportsInternalCurrentSrc  =
                     mSupportsInternalExcitationVoltageSrc = mSupportsExternalExcitationVoltageSrc = true;
            }

            else
            {
                mSupportsACCoupling = mSupportsIepe = mSupportsExternalCurrentSrc = mSupportsInternalCurrentSrc  =
                    mSupportsInternalExcitationVoltageSrc = mSupportsExternalExcitationVoltageSrc = false;
            }

            // Wrap-single and mute start true only for analog output and are narrowed in the loop;
            // for input they stay false.
            if (this.SubsystemType == OpenLayers.DeviceCollection.SubsystemType.AnalogOutput)
            {
                mSupportsWrapSingle = mSupportsMute = true;
            }
            else
            {
                mSupportsWrapSingle = mSupportsMute = false;
            }

            if (this.SubsystemType == OpenLayers.DeviceCollection.SubsystemType.AnalogInput)
            {
                mMinExcitationVoltageValue = ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[mDevice.MasterIndex]).MinExcitationVoltageValue;
                mMaxExcitationVoltageValue = ((OpenLayers.Base.AnalogInputSubsystem)mDevSubsystems[mDevice.MasterIndex]).MaxExcitationVoltageValue;
            }
            
            mNumberOfChannels =  0;
            mMaxSingleEndedChannels = 0;
            mMaxDifferentialChannels = 0;

            foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
            {
                if (subsystemBase.SupportsBinaryEncoding == false)
                {
                    mSupportsBinaryEncoding = false;
                }

                if (subsystemBase.SupportsTwosCompEncoding == false)
                {
                    mSupportsTwosCompEncoding = false;
                }

                if (subsystemBase.SupportsSimultaneousStart == false)
                {
                     mSupportsSimultaneousStart = false;
                }

                if (subsystemBase.SupportsBuffering == false)
                {
                    mSupportsBuffering = false;
                }

                if (subsystemBase.SupportsContinuous == false)
                {
                    mSupportsContinuous = false;
                }

                if (subsystemBase.SupportsSingleValue == false)
                {
                     mSupportsSingleValue = false;
                }
                if (subsystemBase.SupportsContinuousPreTrigger == false)
                {
                    mSupportsContinuousPreTrigger = false;
                }

                if (subsystemBase.SupportsContinuousPrePostTrigger == false)
                {
                    mSupportsContinousPrePostTrigger = false;
                }
                if (subsystemBase.SupportsSoftwareResolution == false)
                {
                    mSupportsSoftwareResolution = false;
                }

                if (subsystemBase.SupportsTimestamp == false)
                {
                    mSupportsGroupedChannels = false;
                }

                if (subsystemBase.SupportsSingleEnded == false)
                {
                    mSupportsSingleEnded = false;
                }

                if (subsystemBase.SupportsDifferential == false)
                {
                    mSupportsDifferential = false;
                }

                if (subsystemBase.SupportsProgrammableGain == false)
                {
                    mSupportsProgrammableGain = false;
                }

                if (subsystemBase.SupportsChannelListInhibit == false)
                {
                    mSupportsChannelListInhibit = false;
                }
                if (subsystemBase.SupportsWaveformModeOnly == false)
                {
                    supportsWaveformModeOnly = false;
                }

                if (subsystemBase.ReturnsFloats == false)
                {
                    returnsFloats = false;
                }

                if (subsystemBase.SupportsCurrentOutput == false)
                {
                    supportsCurrentOutput = false;
                }

                if (subsystemBase.SupportsSetSingleValues == false)
                {
                    supportsSetSingleValues = false;
                }
                 
                if (this.SubsystemType == OpenLayers.DeviceCollection.SubsystemType.AnalogOutput)
                {
                    if (((OpenLayers.Base.AnalogOutputSubsystem)subsystemBase).SupportsWrapSingle == false)
                    {
                        mSupportsWrapSingle = false;
                    }

                    if (((OpenLayers.Base.AnalogOutputSubsystem)subsystemBase).SupportsMute == false)
                    {
                        mSupportsMute = false;
                    }
                }

                if (this.SubsystemType == OpenLayers.DeviceCollection.SubsystemType.AnalogInput)
                {
                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SupportsACCoupling == false)
                    {
                        mSupportsACCoupling = false;
                    }

                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SupportsIepe == false)
                    {
                        mSupportsIepe = false;
                    }

                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SupportsExternalExcitationCurrentSrc == false)
                    {
                        mSupportsExternalCurrentSrc = false;
                    }

                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SupportsInternalExcitationCurrentSrc == false)
                    {
                        mSupportsInternalCurrentSrc = false;
                    }

                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SupportsInternalExcitationVoltageSrc == false)
                    {
                        mSupportsInternalExcitationVoltageSrc = false;
                    }

                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).SupportsExternalExcitationVoltageSrc == false)
                    {
                        mSupportsExternalExcitationVoltageSrc = false;
                    }
                    // Excitation limits start from the master and narrow to the range all boards
                    // share, the largest minimum and the smallest maximum. Boards rated 0 to 10 V
                    // and 2 to 8 V give 2 to 8 V.
                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).MinExcitationVoltageValue > mMinExcitationVoltageValue)
                    {
                        mMinExcitationVoltageValue = ((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).MinExcitationVoltageValue;
                    }

                    if (((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).MaxExcitationVoltageValue < mMaxExcitationVoltageValue)
                    {
                        mMaxExcitationVoltageValue = ((OpenLayers.Base.AnalogInputSubsystem)subsystemBase).MaxExcitationVoltageValue;
                    }
                }

                // Channel counts add up across boards, so boards with 16, 16 and 8 channels give
                // 40.
                mMaxSingleEndedChannels += subsystemBase.MaxSingleEndedChannels;

                mMaxDifferentialChannels += subsystemBase.MaxDifferentialChannels;

                mNumberOfChannels += subsystemBase.NumberOfChannels;
            }

            // DC coupling is always reported, without asking the boards.
            mSupportsDCCoupling = true;

            // The queue exists only when every board supports buffering; otherwise the BufferQueue
            // property throws NotSupported.
            if (this.SupportsBuffering)
            {
                mBufferQueue = new BufferQueue(this);
            }
            
            else 
            {
                mBufferQueue = null;
            }
        }

        /// <summary>
        /// Get the single ended support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsSingleEnded
        {
            get
            {
                return mSupportsSingleEnded;
            }
        }

        /// <summary>
        /// Get the differential support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsDifferential
        {
            get
            {
                return mSupportsDifferential;
            }
        }

        /// <summary>
        /// Get the binary encoding support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsBinaryEncoding
        {
            get
            {
                return mSupportsBinaryEncoding;
            }
        }
   
        /// <summary>
        /// Get the maximum number of single ended channels.
        /// </summary>
        /// <returns>
        /// int.
        /// </returns>
        public int MaxSingleEndedChannels
        {
            get
            {
                return mMaxSingleEndedChannels;
            }
        }
   
       /// <summary>
        /// Get the maximum number of differential channels.
        /// </summary>
        /// <returns>
        /// int.
        /// </returns>
        public int MaxDifferentialChannels
        {
            get
            {
                return mMaxDifferentialChannels;
            }
        }

        internal bool SupportsMute
        {
            get
            {
                return mSupportsMute;
            }
        }

        internal bool SupportsWrapSingle
        {
            get
            {
                return mSupportsWrapSingle;
            }
        }

        /// <summary>
        /// Get the twos complement encoding support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsTwosCompEncoding
        {
            get
            {
                return mSupportsTwosCompEncoding;
            }
        }

        /// <summary>
        /// Get the simultaneous start support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsSimultaneousStart
        {
            get
            {
                return mSupportsSimultaneousStart;
            }
        }
  
        /// <summary>
        /// Get the buffering support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsBuffering
        {
            get
            {
                return mSupportsBuffering;
            }
        }
        
        /// <summary>
        /// Get the continuous support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsContinuous
        {
            get
            {
                return mSupportsContinuous;
            }
        }
   
        /// <summary>
        /// Get the single value support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsSingleValue
        {
            get
            {
                return mSupportsSingleValue;
            }
        }
   
        /// <summary>
        /// Get the continuous pretrigger support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsContinuousPreTrigger
        {
            get
            {
                return mSupportsContinuousPreTrigger;
            }
        }
 
        /// <summary>
        /// Get the continuous prepostrigger support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsContinuousPrePostTrigger
        {
            get
            {
                return mSupportsContinousPrePostTrigger;
            }
        }
   
        /// <summary>
        /// Get the programmable gain support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsProgrammableGain
        {
            get
            {
                return mSupportsProgrammableGain;
            }
        }
 
        /// <summary>
        /// Get the channel list inhibit support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsChannelListInhibit
        {
            get
            {
                return mSupportsChannelListInhibit;
            }
        }

        internal bool SupportsGroupedChannels
        {
            get
            {
                return mSupportsGroupedChannels;
            }
        }

        /// <summary>
        /// Get the current output support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsCurrentOutput
        {
            get
            {
                return supportsCurrentOutput;
            }
        }

        /// <summary>
        /// Get the waveform mode only support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsWaveformModeOnly
        {
            get
            {
                return supportsWaveformModeOnly;
            }
        }

        /// <summary>
        /// Get the single values support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsSetSingleValues
        {
            get
            {
                return supportsSetSingleValues;
            }
        }

        /// <summary>
        /// Get the boolean that tells whether the subsystem returns floating-point values.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool ReturnsFloats
        {
            get
            {
                return returnsFloats;
            }
        }
        
        /// <summary>
        /// Get the number of the operations subsystem's channels.
        /// </summary>
        /// <returns>
        /// int.
        /// </returns>
        public int NumberOfChannels
        {
            get
            {
                return mNumberOfChannels;
            }
        }
 
        /// <summary>
        /// Get the software resolution support boolean.
        /// </summary>
        /// <returns>
        /// boolean.
        /// </returns>
        public bool SupportsSoftwareResolution
        {
            get
            {
                return mSupportsSoftwareResolution;
            }
        }
 
        /// <summary>
        /// Get the number of supported resolutions.
        /// </summary>
        /// <returns>
        /// Number of resolutions.
        /// </returns>
        public int NumberOfResolutions
        {
            get
            {
                return mNumResolutions;
            }
        }

        /// <summary>
        /// Get the supported resolutions list.
        /// The entries in this list will be rounded up to the next integral value that the device can generate.
        /// </summary>
        /// <returns>
        /// double[].
        /// </returns>
        public double[] SupportedResolutions
        {
            get
            {
                return mSupResolutions;
            }
        }
   
        /// <summary>
        /// Get the supported fifo size.
        /// </summary>
        /// <returns>
        /// int.
        /// </returns>
        public int FifoSize
        {
            get
            {
                return mFifoSize;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device is currently performing a data I/O operation.
        /// </summary>
        /// <value>
        /// IsRunning boolean — A boolean value that determines if the operation is running. IsRunning is True to indicate that the operation has started and False to indicate
        /// that the operation has stopped. IsRunning is False when a Single Value operation starts since the operation is completed after starting. By the time the return value
        /// for a Single Value operation can be read, the operation has completed and IsRunning is False.
        /// </value>
        public bool IsRunning
        {
            get
            {
                 // The unit counts as running if any board runs, and the loop stops at the first
                 // running board. With no boards the result is false.
                 bool isRunning = false;

                 foreach (OpenLayers.Base.SubsystemBase subsystemBase in mDevSubsystems)
                 {
                     if (subsystemBase.IsRunning)
                     {
                         isRunning = true;
                         break;
                     }
                 } 
                 return isRunning;
            }
          
        }
        #endregion

        #region Enumeration
        /// <summary>
        /// Enumerates the possible internal subsystem states for the OpenLayers layer.
        /// </summary>
        public enum States
        {			 
            /// <summary>
            /// The subsystem has been initialized.
            /// </summary>
            Initialized = 1000,
			
            /// <summary>
            /// The subsystem has been configured for single value operation.
            /// </summary>
            ConfiguredForSingleValue = 1001,
			
            /// <summary>
            /// The subsystem has been configured for continuous operation.
            /// </summary>
            ConfiguredForContinuous = 1002,
				
            /// <summary>
            /// The subsystem has started, but it has not started acquiring or updating data.
            /// </summary>
            PreStarted = 1003,
			
            /// <summary>
            /// The subsystem has started and is moving data.
            /// </summary>
            Running = 1004,	
			
            /// <summary>
            /// The subsystem is stopping data.
            /// </summary>
            Stopping = 1005,
			
            /// <summary>
            /// The subsystem is aborting data.
            /// </summary>
            Aborting = 1006,

            /// <summary>
            /// The subsystem's I/O is complete.
            /// </summary>
            IoComplete = 1007,
        }      

        internal struct ChannelSubsystemChannel
        {
            internal int mSubsystem;
            internal int mSubsystemChannel;
        }

        internal enum StepKind
        {
            Idle = 0,
            Opening = 1,
            Ready = 2,
            Armed = 3,
            Started = 4,
            Paused = 5,
            Finishing = 6,
            Closed = 7,
            Faulted = 8,
            Recovering = 9,
            Retired = 10,
        }
        #endregion
        
        #region Private members variables

        //Members referenced in a subclass - DO NOT RENAME OR RECAPITALIZE
        protected internal System.Collections.ArrayList mDevSubsystems = new ArrayList();

        protected bool disposed = false;

        protected Device mDevice;
      
        protected OlBuffer mFlushBuffer;

        protected int mNumFlushSamples;

        protected int mElement;

        private OlError lastError = new OlError(ErrorCode.NoError);
      
        private SupportedChannels mSupportedChannels;

        protected BufferQueue mBufferQueue;

        internal Acquisition.AnalogBufferPump subsystemForwarder;

        internal Acquisition.DeviceEventHub eventRelay;

        internal ChannelSubsystemChannel[] mChannelSubsystemChannel;

        protected Clock mClock;

        protected Trigger mTrigger;

        protected ReferenceTrigger mReferenceTrigger;

        private SubsystemType mSubsystemType;

        protected bool mSupportsACCoupling, mSupportsDCCoupling, mSupportsInternalCurrentSrc, mSupportsExternalCurrentSrc,
            mSupportsPerChannelExcitationVoltageSource, mSupportsInternalExcitationVoltageSrc,
            mSupportsExternalExcitationVoltageSrc;

        protected double mMinExcitationVoltageValue;

        protected double mMaxExcitationVoltageValue;

        protected bool mSupportsShuntCalibration, mSupportsIepe, mSupportsRemoteSense;
               
        protected ChannelList mChannelList;
      
        private bool mSupportsSingleEnded, mSupportsDifferential, mSupportsBinaryEncoding,
                    mSupportsTwosCompEncoding, mSupportsSimultaneousStart,
                    mSupportsBuffering,
                    mSupportsContinuous, mSupportsSingleValue, mSupportsContinuousPreTrigger,
                    mSupportsContinousPrePostTrigger,
                    mSupportsProgrammableGain, mSupportsChannelListInhibit,
                    mSupportsSoftwareResolution, mSupportsGroupedChannels,
                    mSupportsWrapSingle, mSupportsMute;

        internal bool supportsWaveformModeOnly, returnsFloats, supportsCurrentOutput, supportsSetSingleValues;

        private int mMaxSingleEndedChannels, mMaxDifferentialChannels, mNumberOfChannels;

        private int mNumResolutions;
        
        private double[] mSupResolutions;

        private int mFifoSize;
        
        private bool mAsynchronousStop;
        #endregion
    }
}
