using System;
using Acquisition;
using OpenLayers.Base;

namespace OpenLayers.DeviceCollection
{
    /// <summary>
    /// Class providing access to the analog output subsystem methods and properties.
    /// </summary>
    public class AnalogOutputSubsystem : AnalogSubsystem
    {
        private bool disposed = false;

        private static Logger logger = new Logger(StringTable.ReadString(1722));

        /// <summary>
        /// Constructs an analog output subsystem object.
        /// </summary>
        /// <param name="device">The device object creating this object.</param>
        /// <param name="element">The logical element of this subsystem.</param>
        public AnalogOutputSubsystem(Device device, int element)
            : base(device, SubsystemType.AnalogOutput, element)
        {
            logger.BeginScope("AnalogOutputSubsystem constructor");
            // The default configuration is applied as soon as the base class has set up the device
            // and element.
            SetDefaultConfig();
            logger.EndScope("AnalogOutputSubsystem constructor");
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    // Each device subsystem is disposed before the base class is. The base
                    // disposal still runs in the finally block even if one of the devices throws.
                    foreach (OpenLayers.Base.SubsystemBase ao in mDevSubsystems)
                    {
                        ao.Dispose();
                    }
                    disposed = true;
                }
                finally { base.Dispose(disposing); }
            }
        }

        /// <summary>
        /// For the sake of correctness
        /// </summary>
        ~AnalogOutputSubsystem()
        {
            // The finalizer calls the public Dispose overload, so disposal also happens here if
            // the object was never disposed on purpose.
            Dispose();
        }

        /// <summary>
        /// Gets/Sets whether to wrap a single buffer.
        /// Check SupportsWrapSingle prior to using this property.
        /// </summary>
        public bool WrapSingleBuffer
        {
            // Extended wave mode is the only mode treated as wrapping a single buffer. Setting the
            // property to false always selects Standard, even if another mode was set before.
            get { return (this.WrapMode == WaveType.Extended); }
            set { WrapMode = (value ? WaveType.Extended : WaveType.Standard); }
        }

        /// <summary>
        /// Create a string containing some information about this object.
        /// </summary>
        public override string ToString()
        {
            return (String.Format("Analog Output Subsystem: {0}", mElement));
        }

        /// <summary>
        /// Start the Analog Output Subsystem.
        /// All subsystems bundled on the same device will be
        /// started in a synchronized fashion.
        /// </summary>
        public override void Start()
        {
            logger.BeginScope("AnalogOutputSubsystem.Start");
            // The tracker is reset, prepared and armed before any device starts. This way a
            // buffer-done event that arrives as soon as a device starts is still counted.
            subsystemForwarder.ResetIoCompletion();
            subsystemForwarder.ClearChannelFlags();
            subsystemForwarder.StartWorkers();

            try
            {
                // Every device other than the master is started first, and only if its entry in
                // ChannelList.SubsystemChannelCounts is above zero. The master is started last, after the loop,
                // whatever its count is.
                for (int i = 0; i < mDevice.NumberOfDevices; i++)
                {
                    if (i != mDevice.MasterIndex)
                    {
                        if (ChannelList.SubsystemChannelCounts[i] > 0)
                        {
                            ((OpenLayers.Base.AnalogOutputSubsystem)mDevSubsystems[i]).Start();
                        }
                    }
                }
                ((OpenLayers.Base.AnalogOutputSubsystem)mDevSubsystems[mDevice.MasterIndex]).Start();
            }
            catch (OpenLayers.Base.OlException olex)
            {
                // If any start fails, the buffer tracker is aborted and every device subsystem is
                // aborted, including the ones that were never started. This is so no device is
                // left running on its own.
                subsystemForwarder.AbortWorkers();
                foreach (OpenLayers.Base.AnalogOutputSubsystem subsys in mDevSubsystems)
                {
                    // Each abort is wrapped by itself, so a device that refuses to abort does not
                    // stop the others from being aborted, and does not replace the original start
                    // error.
                    try
                    {
                        subsys.Abort();
                    }
                    catch (Exception)
                    {
                        // ignore
                        ;
                    }
                }
                // The device error code is wrapped again with this collection subsystem as the
                // source. The caller only sees the error code, not the device that failed.
                throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
            }
            logger.EndScope("AnalogOutputSubsystem.Start");
        }

        /// <summary>
        /// Stop the Analog Output Subsystem.
        /// All subsystems bundled on the same device will be
        /// stopped in a synchronized fashion.
        /// </summary>
        public override void Stop()
        {
            logger.BeginScope(StringTable.ReadString(1006));
            // The stop request is flagged before any device is stopped. The tracker can then tell
            // the buffer completions caused by this stop apart from normal ones.
            subsystemForwarder.Active = true;
            foreach (OpenLayers.Base.AnalogOutputSubsystem ao in mDevSubsystems)
            {
                try
                {
                    // Devices with no channels in their own channel list are skipped. A failure on
                    // one device throws at once, and any devices after it are not stopped.
                    if (ao.ChannelList.Count > 0)
                    {
                        ao.Stop();
                    }
                }
                catch (OpenLayers.Base.OlException olex)
                {
                    throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
                }
            }
            // In synchronous mode this blocks until the tracker reports that the stop has
            // finished. With AsynchronousStop set, it returns right after the stop requests are
            // issued.
            if (!AsynchronousStop)
            {
                bufferDoneSignal.WaitOne();
            }
            logger.EndScope(StringTable.ReadString(1006));
        }

        /// <summary>
        /// Forceably abort the operation of the Analog Output Subsystem.
        /// All subsystems bundled on the same device will be
        /// aborted in a synchronized fashion.
        /// </summary>
        public override void Abort()
        {
            logger.BeginScope(StringTable.ReadString(1015));
            // Abort flags the stop request in the same way Stop does, but it never waits on the
            // tracker, whatever AsynchronousStop is set to.
            subsystemForwarder.Active = true;
            foreach (OpenLayers.Base.AnalogOutputSubsystem ao in mDevSubsystems)
            {
                try
                {
                    if (ao.ChannelList.Count > 0)
                    {
                        ao.Abort();
                    }
                }
                catch (OpenLayers.Base.OlException olex)
                {
                    throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
                }
            }
            logger.EndScope(StringTable.ReadString(1015));
        }

        /// <summary>
        /// Mutes the output from the analog output system. Unmuting resumes 
        /// output. This method is only supported if the driver exposes the 
        /// AO_IS_MUTE capability. See SupportsMute.
        /// </summary>
        public void Mute()
        {
            logger.BeginScope("AnalogOutputSubsystem.Mute");

            // SupportsMute is checked once for the whole collection before any device is touched.
            // So an unsupported request throws without muting any device.
            ErrorCode err = ErrorCode.NoError;

            if (!SupportsMute) err = ErrorCode.NotSupported;

            if (err != ErrorCode.NoError)
            {
                logger.WriteLineIfEnabled(ZenreLia.LoggerLevel.Error, "Error: " + err.ToString());
                throw (new OlException(new OlError(err), this));
            }

            // Every device subsystem is muted, whether or not it has channels. A failure part way
            // through leaves the earlier devices muted.
            foreach (OpenLayers.Base.AnalogOutputSubsystem ao in mDevSubsystems)
            {
                try
                {
                    ao.Mute();
                }
                catch (OpenLayers.Base.OlException olex)
                {
                    throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
                }
            }
            logger.EndScope("AnalogOutputSubsystem.Mute");
        }

        /// <summary>
        /// Unmute output from the analog output system. This method is only 
        /// supported if the driver exposes the AO_IS_MUTE capability. See 
        /// SupportsMute.
        /// </summary>
        public void UnMute()
        {
            logger.BeginScope("AnalogOutputSubsystem.UnMute");

            ErrorCode err = ErrorCode.NoError;

            if (!SupportsMute) err = ErrorCode.NotSupported;

            if (err != ErrorCode.NoError)
            {
                logger.WriteLineIfEnabled(ZenreLia.LoggerLevel.Error, "Error: " + err.ToString());
                throw (new OlException(new OlError(err), this));
            }

            // Every device subsystem is unmuted in order. A failure part way through leaves the
            // earlier devices unmuted and the later ones still muted.
            foreach (OpenLayers.Base.AnalogOutputSubsystem ao in mDevSubsystems)
            {
                try
                {
                    ao.UnMute();
                }
                catch (OpenLayers.Base.OlException olex)
                {
                    throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
                }
            }
            logger.EndScope("AnalogOutputSubsystem.UnMute");
        }

        /// <summary>
        /// Method to set a single analog output value 
        /// without going through a buffer.  This function is useful 
        /// for immediately changing the output on an analog output. 
        /// If wait states are asserted (such as during pacer controlled 
        /// operations),the voltage is not changed until the trigger 
        /// attributes permit. Only works in non-scan mode.
        /// </summary>
        /// <param name="channel">The channel number to set the voltage on.</param>
        /// <param name="inValue">The voltage to set.</param>
        public void SetSingleValueAsVolts(int channel, double inValue)
        {
            // The collection-wide channel number is mapped through ChannelList to the device that
            // owns it and to that device's own channel number. For example, collection channel 5
            // might be channel 1 on device 2.
            int devHandle = ChannelList[channel].DeviceIndex;
            int ch = ChannelList[channel].SubsystemChannel;
            try
            {
                ((OpenLayers.Base.AnalogOutputSubsystem)mDevSubsystems[devHandle]).SetSingleValueAsVolts(ch,inValue);
            }
            catch (OpenLayers.Base.OlException olex)
            {
                throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
            }
        }

        /// <summary>
        /// Method to set a single analog output value 
        /// to a raw value without going through a buffer.
        /// This function is useful 
        /// for immediately changing the output on an analog output. 
        /// If wait states are asserted (such as during pacer controlled 
        /// operations),the voltage is not changed until the trigger 
        /// attributes permit. Only works in non-scan mode.
        /// </summary>
        /// <param name="channel">The channel to set the value on.</param>
        /// <param name="inRawValue">The raw value to set.</param>
        public void SetSingleValueAsRaw(int channel, int inRawValue)
        {
            int devHandle = ChannelList[channel].DeviceIndex;
            int ch = ChannelList[channel].SubsystemChannel;
            try
            {
                ((OpenLayers.Base.AnalogOutputSubsystem)mDevSubsystems[devHandle]).SetSingleValueAsRaw(ch, inRawValue);
            }
            catch (OpenLayers.Base.OlException olex)
            {
                throw (new OlException(new OlError((ErrorCode)olex.ErrorCode), this));
            }
        }

        /// <summary>
        /// Sets a set of values.  SupportsSetSingleValues shoudl be  
        /// checked prior to using this method.  
        /// </summary>
        /// <param name="singleValuesInfo">An array of single value info structures to be queued.</param>
        public void SetSingleValuesAsRaw(SingleValuesInfoRaw[] singleValuesInfo)
        {
            // Only the first failing check sets the error: first support, then duplicates, then
            // channel range. For example, an array with both a duplicate and an out-of-range
            // channel reports DuplicateChannelSpecified.
            ErrorCode err = ErrorCode.NoError;
            if (!SupportsSetSingleValues)
            {
                err = ErrorCode.SetSingleValuesNotSupported;
            }
            else if (AreThereDuplicateChannelsRaw(singleValuesInfo))
            {
                err = ErrorCode.DuplicateChannelSpecified;
            }
            else if (AreThereInvalidChannelsRaw(singleValuesInfo))
            {
                err = ErrorCode.InvalidChannel;
            }

            if (err != ErrorCode.NoError)
            {
                throw (new OlException(new OlError(err), this));
            }

            // All checks run before any value is written, so a rejected array writes nothing. A
            // device error during the loop still leaves the earlier values already written.
            foreach (SingleValuesInfoRaw svi in singleValuesInfo)
            {
                try
                {
                    SetSingleValueAsRaw(svi.PhysicalChannel, svi.RawValue);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Sets a set of values.  SupportsSetSingleValues should be  
        /// checked prior to using this method.  
        /// </summary>
        /// <param name="singleValuesInfo">An array of single value info structures to be queued.</param>
        public void SetSingleValuesAsVolts(SingleValuesInfoVolts[] singleValuesInfo)
        {
            // The same order of checks is used as for raw values. An empty array passes every
            // check and writes nothing.
            ErrorCode err = ErrorCode.NoError;
            if (!SupportsSetSingleValues)
            {
                err = ErrorCode.SetSingleValuesNotSupported;
            }
            else if (AreThereDuplicateChannelsVolts(singleValuesInfo))
            {
                err = ErrorCode.DuplicateChannelSpecified;
            }
            else if (AreThereInvalidChannelsVolts(singleValuesInfo))
            {
                err = ErrorCode.InvalidChannel;
            }

            if (err != ErrorCode.NoError)
            {
                throw (new OlException(new OlError(err), this));
            }

            // Each PhysicalChannel is passed to SetSingleValueAsVolts as a collection channel. It
            // is then mapped through ChannelList to its device.
            foreach (SingleValuesInfoVolts svi in singleValuesInfo)
            {
                try
                {
                    SetSingleValueAsVolts(svi.PhysicalChannel, svi.Voltage);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Checks for duplicate channels in volts info.
        /// </summary>
        /// <param name="singleValuesInfo">Structure with info to check.</param>
        private bool AreThereDuplicateChannelsVolts(SingleValuesInfoVolts[] singleValuesInfo)
        {
            bool duplicatesFound = false;
            // This compares every pair once, so the cost grows with the square of the array
            // length. Arrays of zero or one entries always return false.
            for (int i = 0; i < singleValuesInfo.Length; i++)
            {
                int curVal = singleValuesInfo[i].PhysicalChannel;

                for (int j = i + 1; (i < singleValuesInfo.Length) && (j < singleValuesInfo.Length); j++)
                {
                    if (singleValuesInfo[j].PhysicalChannel == curVal)
                    {
                        // There is a duplicate since they both contain the same 
                        // value...
                        duplicatesFound = true;
                        // The break only leaves the inner loop. The outer loop keeps scanning, but
                        // the result cannot go back to false.
                        break;
                    }
                }
            }
            return duplicatesFound;
        }

        /// <summary>
        /// Checks for invalid channels in volts info.
        /// </summary>
        /// <param name="singleValuesInfo">Structure with info to check.</param>
        private bool AreThereInvalidChannelsVolts(SingleValuesInfoVolts[] singleValuesInfo)
        {
            bool invalidFound = false;
            for (int i = 0; i < singleValuesInfo.Length; i++)
            {
                int ch = singleValuesInfo[i].PhysicalChannel;

                // Valid channels run from 0 to NumberOfChannels - 1 of this collection subsystem.
                // For example, with 8 channels, 8 and -1 are rejected and 0 to 7 are accepted.
                if (ch > (this.NumberOfChannels - 1) ||
                    ch < 0)
                {
                    invalidFound = true;
                    break;
                }
            }
            return invalidFound;
        }

        /// <summary>
        /// Checks for invalid channels in raw info.
        /// </summary>
        /// <param name="singleValuesInfo">Structure with info to check.</param>
        private bool AreThereInvalidChannelsRaw(SingleValuesInfoRaw[] singleValuesInfo)
        {
            bool invalidFound = false;
            for (int i = 0; i < singleValuesInfo.Length; i++)
            {
                int ch = singleValuesInfo[i].PhysicalChannel;

                // This uses the same range rule as the volts check. It stops at the first channel
                // that is out of range.
                if (ch > (this.NumberOfChannels - 1) ||
                    ch < 0)
                {
                    invalidFound = true;
                    break;
                }
            }
            return invalidFound;
        }

        /// <summary>
        /// Checks for duplicate channels in raw info.
        /// </summary>
        /// <param name="singleValuesInfo">Structure with info to check.</param>
        private bool AreThereDuplicateChannelsRaw(SingleValuesInfoRaw[] singleValuesInfo)
        {
            bool duplicatesFound = false;
            // This is the same pairwise comparison as the volts version, applied to raw entries.
            for (int i = 0; i < singleValuesInfo.Length; i++)
            {
                int curVal = singleValuesInfo[i].PhysicalChannel;

                for (int j = i + 1; (i < singleValuesInfo.Length) && (j < singleValuesInfo.Length); j++)
                {
                    if (singleValuesInfo[j].PhysicalChannel == curVal)
                    {
                        // There is a duplicate since they both contain the same 
                        // value...
                        duplicatesFound = true;
                        break;
                    }
                }
            }
            return duplicatesFound;
        }
        
        /// <summary>
        /// Returns whether the driver supports wrapping a single buffer.
        /// </summary>
        public bool SupportsWrapSingle
        {
            get { return base.SupportsWrapSingle; }
        }

        /// <summary>
        /// Returns whether the driver supports muting the output.
        /// </summary>
        public bool SupportsMute
        {
            get { return base.SupportsMute; }
        }
    }
}
