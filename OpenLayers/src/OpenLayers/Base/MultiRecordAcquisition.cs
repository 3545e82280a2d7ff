using System;
using System.Runtime.InteropServices;
using static OpenLayers.ZenreLia.DtIoctl;
using Acquisition;

namespace OpenLayers.Base {
    /// <summary>
    /// A record(also seen in documentation as a block) is defined as the amount of trigger events specified
    /// primary by the AnalogInputSubsystem.TriggeredScanCount and also affected by the 
    /// MultiRecordAcquisition.RecordSize if also enabled.To have multiple records acquired on one start
    /// call, an external trigger needs to be assigned to the Trigger.TriggerType property on the subsystem.
    /// In addition, the MultiRecordAcquisition.Enabled
    /// property needs to be set to true and the MultiRecordAcquisition.NumRecordsToAcquire is set to the
    /// number of records to be acquired. If a DataList is assigned to the AnalogInputSubsystem and each
    /// buffer in the list has been filled, then the next 'record' will be stored using the first buffer until
    /// the MultiRecordAcquisition.NumRecordsToAcquire has been reached.
    /// </summary>
    public sealed class MultiRecordAcquisition {

        /// <summary>
        /// The record limit is 65536 (1024 * 64). The record count and NumRecordsToAcquire both
        /// share this inclusive upper limit.
        /// </summary>
        internal const int MaxRecordCount = 1024 * 64;


        private AnalogInputSubsystem owner;
        private bool enabled;
        private int numBlocksToAcquire;
        private int triggerDelayInSamples;
        private int retriggerDelayInSamples;
        private OlError error = new OlError(ErrorCode.NoError);

        /// <summary>
        /// Multi-record acquisition starts disabled, so a plain start call acquires a single
        /// record.
        /// </summary>
        internal MultiRecordAcquisition(AnalogInputSubsystem SSB) {
            owner = SSB;
            enabled = false;
        }

        /// <summary>
        /// Gets the trigger time means(seconds) for the last scan for the specified record.
        /// </summary>
        /// <remarks>
        /// The samples are converted to seconds using the frequency of the Clock assigned
        /// to the AnalogInputSubsystem.
        /// </remarks>
        /// <param name="recordIndex">The first record/block number that will be read.</param>
        /// <param name="recordCount">How many records to read.</param>
        /// <param name="actualRecordIndex">The actual record index that is read.(It will be
        /// lower than the 'recordIndex' passed in if the scan has not yet reached that record).</param>
        public double[] GetTimeStampsAsSeconds(int recordIndex, int recordCount, out int actualRecordIndex) {
            // An empty array is returned when the driver reports no timestamps.
            double[] timeStamps = new double[0];
            actualRecordIndex = 0;
            ulong[] samples = GetTimeStampsAsSamples(recordIndex, recordCount, out actualRecordIndex);
            if (samples.Length != 0) {
                timeStamps = new double[samples.Length];
                for (int i = 0; i < timeStamps.Length; i++) {
                    // The ulong sample count is divided by the clock frequency as floating point.
                    // For example, 1000 samples at 1000 Hz gives 1.0 second.
                    timeStamps[i] = samples[i] / owner.Clock.Frequency;
                }
            }
            return timeStamps;
        }


        /// <summary>
        /// Gets the trigger time means(samples) for the last scan for the specified record.
        /// </summary>
        /// <remarks>
        /// The time base used is in samples(e.g. if 1000 was returned, it was 1000 
        /// events later from when the scan started).
        /// </remarks>
        /// <param name="recordIndex">The first record/block number that will be read.</param>
        /// <param name="recordCount">How many records to read.</param>
        /// <param name="actualRecordIndex">The actual record index that is read.(It will be
        /// lower than the 'recordIndex' passed in if the scan has not yet reached that record).</param>
        public ulong[] GetTimeStampsAsSamples(int recordIndex, int recordCount, out int actualRecordIndex) {
            int bytesReceived = 0;
            int actualRecordIndexReceived;
            int samplesReceived;
            ulong[] sampleCount = new ulong[0];
            OlError error;

            // Timestamps are read only in multi-record mode. The arguments are checked before any
            // buffer is allocated or the driver is called.
            if (!Enabled) {
                error = new OlError(ErrorCode.InvalidValue);
                error.PrependDetail = "The MultiRecord property must be enabled before calling GetTimeStampsAsSamples.";
                throw new OlException(error, owner);
            }
            if (recordCount < 0) {
                error = new OlError(ErrorCode.InvalidValue);
                error.PrependDetail = "RecordCount must be non-negative.";
                throw new OlException(error, owner);
            }
            if (recordIndex < 0) {
                error = new OlError(ErrorCode.InvalidValue);
                error.PrependDetail = "recordIndex must be non-negative.";
                throw new OlException(error, owner);
            }
            if (recordCount > MaxRecordCount) {
                error = new OlError(ErrorCode.InvalidValue);
                error.PrependDetail = "Requested number of blocks was greater than" +
                    "DevCapsInfo.MultiRecordMaxCount.";
                throw new OlException(error, owner);
            }

            // The byte buffer is both the request and the reply. It holds two ints of header
            // followed by one FrequencyValue slot per record. For example, if a FrequencyValue is
            // 8 bytes, 4 records need 4 * 8 + 8 = 40 bytes.
            int infoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(HW_PARAM_INFO));
            //Size of the buffer to recieve back the actual sampleCount, actualRecordIndex...
            int requiredSize = (System.Runtime.InteropServices.Marshal.SizeOf(
                typeof(ValueConverter.FrequencyValue)) * recordCount)
                + (System.Runtime.InteropServices.Marshal.SizeOf(typeof(int)) * 2);
            byte[] samples = new byte[requiredSize];
            //draw out bits and setup bytes for marshalling
            samples[0] = (byte)recordIndex;
            samples[1] = (byte)(recordIndex >> 8);
            samples[2] = (byte)(recordIndex >> 16);
            samples[3] = (byte)(recordIndex >> 24);
            samples[4] = (byte)recordCount;
            samples[5] = (byte)(recordCount >> 8);
            samples[6] = (byte)(recordCount >> 16);
            samples[7] = (byte)(recordCount >> 24);
            HardwareParamInterop cmd = new HardwareParamInterop(HW_PARAM_TYPE.HW_TIMESTAMPS,
                ref samples, samples.Length, owner.SubsystemType, owner.Element);
            // The driver fills the same array that was passed by reference in cmd, so the buffer
            // is read only after this call returns NoError.
            ErrorCode errCode = NativeDriver.DeviceIoControl(
                owner.Device.DriverHandle, DTOL_IRP_MN_READ_HW_PARAM, cmd, ref bytesReceived);
            if (errCode != ErrorCode.NoError) {
                throw new OlException(new OlError(errCode), owner);
            }
            bytesReceived -= infoSize;
            int index = 0;
            // The reply header holds the record index actually reached and then the number of
            // timestamps. Each timestamp follows as an 8-byte value.
            actualRecordIndexReceived = BitConverter.ToInt32(samples, index);
            index += Marshal.SizeOf(typeof(int));
            samplesReceived = BitConverter.ToInt32(samples, index);
            index += Marshal.SizeOf(typeof(int));
            actualRecordIndex = actualRecordIndexReceived;
            sampleCount = new ulong[samplesReceived];
            for (int i = 0; i < sampleCount.Length; i++)
            {
                // Timestamp i starts at byte 8 + i * 8, so the third timestamp (i = 2) is read
                // from bytes 24 to 31.
                sampleCount[i] = BitConverter.ToUInt64(samples, index + i * 8);
            }
            return sampleCount;
        }

        /// <summary>
        /// Gets or sets a bool indicator to enable Multi-Record acquisition.
        /// </summary>
        public bool Enabled { 
            get { return enabled; }
            set {
                // Support is checked only when enabling. Disabling is allowed on any device, but
                // like enabling it is refused while running.
                if (value == true) {
                    if (!owner.SupportsMultiRecordAcquisition) {
                        error.Code = ErrorCode.NotSupported;
                        error.PrependDetail = "Set " + value.ToString();
                        throw new OlException(error, owner);
                    }
                }
                if (!owner.IsConfigurable()) {
                    error.Code = ErrorCode.AlreadyRunning;
                    throw new OlException(error, owner);
                }
                enabled = value;
                // The flag is mirrored into the extended trigger info, which is what the driver
                // receives.
                owner.deviceConfigEx.multiRecordAcquisitionEnabled = enabled;
            }
        }

        /// <summary>
        /// Gets or sets number of records/blocks to acquire in one start call.
        /// </summary>
        public int NumRecordsToAcquire {
            get { return numBlocksToAcquire; }
            set {
                // Both 0 and MaxRecordCount are accepted values.
                if (value < 0 || value > MaxRecordCount) {
                    error.Code = ErrorCode.InvalidValue;
                    error.PrependDetail = "RecordsToAcquire can not be negative" +
                        " or greater than DevCapsMultiRecordMaxCount. Provided: " + value.ToString();
                    throw new OlException(error, owner);
                }
                numBlocksToAcquire = value;
                owner.deviceConfigEx.numRecordsToAcquire = numBlocksToAcquire;
            }
        }

        /// <summary>
        /// Gets or sets the number of scan clock cycles to wait after the first trigger before acquiring the first record.
        /// </summary>
        public int TriggerDelayInSamples {
            get { return triggerDelayInSamples; }
            set {
                // The delay is accepted without a range check, but only on devices that support
                // multi-record acquisition.
                if (!owner.SupportsMultiRecordAcquisition) {
                    OlError error = new OlError(ErrorCode.NotSupported);
                    throw new OlException(error, owner);
                }
                triggerDelayInSamples = value;
                owner.deviceConfigEx.triggerDelayInSamples = triggerDelayInSamples;
            }
        }

        /// <summary>
        /// Gets or sets the number of scan clock cycles to wait after a trigger before accepting another trigger.
        /// </summary>
        public int RetriggerDelayInSamples {
            get { return retriggerDelayInSamples; }
            set {
                // The same support rule as TriggerDelayInSamples applies here. The value goes
                // straight into the extended trigger info.
                if (!owner.SupportsMultiRecordAcquisition) {
                    OlError error = new OlError(ErrorCode.NotSupported);
                    throw new OlException(error, owner);
                }
                retriggerDelayInSamples = value;
                owner.deviceConfigEx.retriggerDelayInSamples = retriggerDelayInSamples;
            }
        }


        internal void Configure(DriverSession dmi) {
        }
    }
}
