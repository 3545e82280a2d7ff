/*
 * Holds one block of unmanaged sample memory sized for an analog subsystem and converts its
 * interleaved contents to and from raw integers, volts, sensor units, temperature, strain, bridge
 * output, current, resistance and RPM. Construction copies range, encoding and resolution from the
 * subsystem, picks 2- or 4-byte samples, then Reallocate obtains zero-filled memory and moves the
 * state to Idle. Samples sit scan by scan in channel-list order, and listOffset names the list
 * position of the first stored sample, so per-channel readers and writers step through the block
 * one scan at a time. The data accessors reject an InProcess buffer and report errors by filling
 * the shared m_lastError before each throw.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using OpenLayers.ZenreLia;
using Acquisition;

namespace OpenLayers.Base
{
    /// <summary>
    /// Owns the memory at m_dataBuffer from Reallocate until Free, which Dispose, the finalizer and
    /// the next Reallocate all call; every typed pointer taken in the accessors is only meaningful
    /// inside that span.
    /// </summary>
    public class OlBuffer : IDisposable
    {
        /// <summary>
        /// Dispose(bool) does its work only while this is false; Reallocate sets it back to false
        /// after allocating.
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// Two when the resolution is 16 bits or fewer, four otherwise; every pointer cast, byte
        /// count and width check below is chosen from this value.
        /// </summary>
        private int m_sampleSizeInBytes;
        /// <summary>
        /// Number of leading samples that hold data. Free and Reallocate zero it, Reallocate sets
        /// it to the full sample count for an analog output subsystem, and SampleCount writes it
        /// otherwise; readers size their results from it, and zero makes them throw NoValidSamples.
        /// </summary>
        private int m_validSamples = 0;
        /// <summary>
        /// Start of the AllocHGlobal block, or IntPtr.Zero when nothing is allocated; the accessors
        /// test for zero before casting it to a typed pointer.
        /// </summary>
        private IntPtr m_dataBuffer = IntPtr.Zero;

        /// <summary>
        /// Allocated size, the requested sample count times m_sampleSizeInBytes;
        /// BufferSizeInSamples divides it back, and GetDataAsRawByte() copies exactly this many
        /// bytes.
        /// </summary>
        private int m_bufferSizeInBytes;
        private BufferState m_state;
        /// <summary>
        /// Uint16 for binary encoding at up to 16 bits, Int16 for any other encoding at up to 16
        /// bits, Int32 above 16 bits; only Initialize assigns it.
        /// </summary>
        private ChannelDataType m_rawDataFormat;
        private int m_tag;

        /// <summary>
        /// Encoding, range and resolution are snapshots taken at construction or in
        /// UpdateSubsystem; IsCompatible compares against them, while the conversion routines read
        /// the live values from m_subsystem instead.
        /// </summary>
        private Encoding m_encoding;

        private double m_rangeLow;
        private double m_rangeHigh;

        private int m_resolution;
        private AnalogSubsystem m_subsystem;
        
        /// <summary>
        /// One error object reused by every failing check: its Code is overwritten and it is then
        /// wrapped in a new OlException, so the object always carries the code of the most recent
        /// failure.
        /// </summary>
        private OlError m_lastError = new OlError(ErrorCode.NoError);

        //list offset
        internal int listOffset;

        /// <summary>
        /// Channel list shared with the subsystem; its Count is the number of samples per scan and
        /// its entry order fixes where each channel's samples sit. Readers take remainders by
        /// Count, so an empty list raises DivideByZeroException there, while the whole-buffer
        /// writers reject it first with EmptyChannelList.
        /// </summary>
        internal ChannelList channelList;

        /// <summary>
        /// Rejects a zero or negative count with ArgumentException before the subsystem is read;
        /// all other setup happens in Initialize.
        /// </summary>
        public OlBuffer(int inNumSamples, AnalogSubsystem inSubsystem)
        {
            if (inNumSamples <= 0)
            {
                throw new ArgumentException("Buffer cannot be allocated", "inNumSamples");
            }

            Initialize(inNumSamples, inSubsystem);
        }
        /// <summary>
        /// One logger shared by every instance; the accessors open and close a named scope around
        /// their work.
        /// </summary>
        private static Logger logger = new Logger("OlBuffer");

        #region Initialize
        /// <summary>
        /// Order matters here: subsystem, encoding and resolution must be stored and
        /// m_sampleSizeInBytes computed before Reallocate runs, because Reallocate multiplies by
        /// the sample size and reads the subsystem type. Setting the state to Released first lets
        /// Reallocate's in-use check pass on a new object.
        /// </summary>
        private void Initialize(int inNumSamples, AnalogSubsystem inSubsystem)
        {
            m_subsystem = inSubsystem;
            m_rangeLow = inSubsystem.MinVoltage;
            m_rangeHigh = inSubsystem.MaxVoltage;
            channelList = inSubsystem.ChannelList;

            m_encoding = inSubsystem.Encoding;
            m_resolution = inSubsystem.Resolution;
            // Example: a 16-bit binary subsystem gets Uint16 and 2-byte samples, a 16-bit
            // subsystem with another encoding gets Int16, and a 24-bit subsystem gets Int32 and
            // 4-byte samples.
            if (m_resolution <= 16)
            {
                if ( m_encoding == Encoding.Binary)
                {
                    m_rawDataFormat = ChannelDataType.Uint16;
                }
                else
                {
                    m_rawDataFormat = ChannelDataType.Int16;
                }                   
            }
            else
            {
                m_rawDataFormat = ChannelDataType.Int32;
            }

            m_sampleSizeInBytes = (m_resolution <= 16) ? 2 : 4;

            m_state = BufferState.Released;
            listOffset = 0;
            

            // Reallocate either returns true or throws, so the result carries no information and
            // is not examined.
            bool ret = Reallocate(inNumSamples);
        }
        /// <summary>
        /// Returns false as soon as minimum voltage, maximum voltage, encoding or resolution
        /// differs from the stored snapshot. Voltages are compared with exact equality, and neither
        /// the channel list nor the subsystem type takes part in the test.
        /// </summary>
        internal bool IsCompatible(AnalogSubsystem inSubsystem)
        {
            if (((inSubsystem.MinVoltage != m_rangeLow)
                || (inSubsystem.MaxVoltage != m_rangeHigh)
                || (inSubsystem.Encoding != m_encoding)
                || (inSubsystem.Resolution != m_resolution)) == true)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebinds to another subsystem without touching memory: settings and sample size are
        /// refreshed, but m_bufferSizeInBytes and m_rawDataFormat keep their old values. If the
        /// sample size changes, BufferSizeInSamples follows it, so 2000 bytes read as 1000 two-byte
        /// samples become 500 four-byte ones.
        /// </summary>
        internal void UpdateSubsystem(AnalogSubsystem inSubsystem)
        {
            logger.BeginScope("OlBuffer: ReAllocateBufferForSubsystem");
            m_subsystem = inSubsystem;
            m_rangeLow = m_subsystem.MinVoltage;
            m_rangeHigh = m_subsystem.MaxVoltage;
            channelList = m_subsystem.ChannelList;

            m_encoding = m_subsystem.Encoding;
            m_resolution = m_subsystem.Resolution;

            m_sampleSizeInBytes = (m_resolution <= 16) ? 2 : 4;

            logger.EndScope("OlBuffer: ReAllocateBufferForSubsystem Exit");
        }
        #endregion
        
        /// <summary>
        /// Finalizer path: Dispose(false) skips the in-use test and frees the memory whatever the
        /// state.
        /// </summary>
        ~OlBuffer()
        {
            Dispose(false);
        }

        #region Free and allocate
        /// <summary>
        /// Does nothing when no block is held; otherwise frees it, zeroes the pointer so later
        /// calls and accessors see an unallocated buffer, and drops the valid-sample count to zero.
        /// </summary>
        private void Free()
        {
            if (m_dataBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_dataBuffer);
                m_dataBuffer = IntPtr.Zero;
                m_validSamples = 0;
            }
        }

        /// <summary>
        /// Any exception from either step is replaced by an OlException carrying
        /// CannotAllocateBuffer, built on a local error object rather than m_lastError; the state
        /// becomes Idle only when both steps succeed.
        /// </summary>
        private void Allocate(int inBufferSizeInBytes)
        {
            OlError error = new OlError(ErrorCode.NoError);
            try
            {
                m_dataBuffer = Marshal.AllocHGlobal(inBufferSizeInBytes);

                // AllocHGlobal returns uninitialised memory, so a zeroed managed array of the same
                // length is copied in to start every sample at zero.
                Byte[] rawData = new Byte[inBufferSizeInBytes];
                Marshal.Copy(rawData, 0, m_dataBuffer, inBufferSizeInBytes);
           }
            catch (Exception )
            {
                error.Code = ErrorCode.CannotAllocateBuffer;
                throw new OlException(error);
            }
            m_state = BufferState.Idle;
        }
        #endregion

        #region Public member functions
        /// <summary>
        /// Throws BufferInUse while Queued or InProcess; otherwise frees the old block and
        /// allocates inNumSamples times the sample size, e.g. 1000 samples at 4 bytes give 4000
        /// bytes. Input buffers start with zero valid samples, while output buffers are marked full
        /// at once, which is what lets PutDataAsRaw(data) pass its valid-count check straight after
        /// allocation.
        /// </summary>
        public bool Reallocate( int inNumSamples)
        {
            if (m_state == BufferState.Queued || m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInUse;
                m_lastError.PrependDetail = "Buffer is on the queue or in use";
                throw new OlException(m_lastError);
            }

            Free();

            m_bufferSizeInBytes = inNumSamples * m_sampleSizeInBytes;
            m_validSamples = 0;
            m_dataBuffer = IntPtr.Zero;
            // The state stays Released until Allocate succeeds, so if Allocate throws the buffer
            // is left without memory and in the Released state.
            m_state = BufferState.Released;

            Allocate(m_bufferSizeInBytes);

            // Only analog output buffers count as full on allocation; input buffers keep zero
            // until SampleCount is written.
            if (m_subsystem.SubsystemType == SubsystemType.AnalogOutput)
            {
                m_validSamples = inNumSamples;
            }

            disposed = false;
            return true;
        }
        
        /// <summary>
        /// Runs the in-use check through Dispose(true); the finalizer can still run afterwards, and
        /// then Free finds a zero pointer and does nothing.
        /// </summary>
        public void Dispose()            // Implement IDisposable
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing true, a Queued or InProcess buffer throws BufferInUse and keeps its
        /// memory; with disposing false the memory is freed regardless. When the guard passes, the
        /// state ends as Released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            logger.BeginScope("OlBuffer: Dispose");
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (m_state == BufferState.Queued || m_state == BufferState.InProcess)
                    {
                        m_lastError.Code = ErrorCode.BufferInUse;
                        m_lastError.PrependDetail = "OlBuffer: Buffer is on the queue or in use";
                        throw new OlException(m_lastError);
                    }
                }
                Free();
                m_state = BufferState.Released;
            }
            logger.EndScope("OlBuffer: Dispose");
        }

        /// <summary>
        /// Returns the requested channel's stored floats, without conversion. First it needs
        /// allocated memory, valid samples, a state other than InProcess, a subsystem that returns
        /// floats and supports resistance, and a matching channel type. The direct cast to
        /// AnalogInputSubsystem throws InvalidCastException for any other kind of subsystem.
        /// </summary>
        public double[] GetDataAsResistance(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: GetDataAsResistance");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples ;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
 
            AnalogInputSubsystem sub = (AnalogInputSubsystem)m_subsystem;

            if (sub.ReturnsFloats == false)
            {
                m_lastError.Code = ErrorCode.NotSupported;
                throw new OlException(m_lastError);
            }
            if (sub.SupportsResistance == false)
            {
                m_lastError.Code = ErrorCode.ReturnsOhmsNotSupported;
                throw new OlException(m_lastError);
            }

            SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber);
            // Either the channel's own IO type or its multi-sensor type being Resistance is
            // enough; only when both differ is ReturnsOhmsNotSupported thrown.
            if (chanInfo.IOType != IOType.Resistance)
            {
                if (chanInfo.MultiSensorType != IOType.Resistance)
                {
                    m_lastError.Code = ErrorCode.ReturnsOhmsNotSupported;
                    throw new OlException(m_lastError);
                }
            }

            double[] dblBuff = null;

            dblBuff = ReadFloatChannelData(channel);

            logger.EndScope("OlBuffer: GetDataAsResistance");
            return dblBuff;
        }

        /// <summary>
        /// Produces temperatures for one channel along two paths: when the subsystem does not put
        /// temperatures in the stream, voltages are read and cold-junction compensation is done
        /// here through the thermocouple tables; otherwise the stored floats already hold
        /// temperatures and only the unit conversion is applied. Results stay in Celsius unless
        /// Fahrenheit or Kelvin is requested.
        /// </summary>
        public double[] GetDataAsTemperatureDouble(ChannelListEntry channel, TemperatureUnit tempUnit)
        {
            logger.BeginScope("OlBuffer: GetDataAsTemperature");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            AnalogInputSubsystem sub = (AnalogInputSubsystem)m_subsystem;

            // At least one of thermocouple, RTD or thermistor support must be present, otherwise
            // NotSupported is thrown.
            if (sub.SupportsThermocouple == false &&
                sub.SupportsRTD == false &&
                sub.SupportsThermistor == false)
            {
                m_lastError.Code = ErrorCode.NotSupported;
                throw new OlException(m_lastError);
            }

            double[] temperatureBuff = null;

            if (sub.temperatureDataInStreamSupported == false)
            {
                ChannelListEntry cjcChannel = null;
                bool found = false;
                // Finds the channel-list entry whose physical channel equals the cold-junction
                // channel that CjcChannels maps to the requested channel; the first match is used,
                // and no match throws NoCjcChannel.
                foreach (ChannelListEntry lChannel in sub.ChannelList)
                {
                    if (lChannel.PhysicalChannelNumber ==
                        sub.CjcChannels[channel.PhysicalChannelNumber])
                    {
                        found = true;
                        cjcChannel = lChannel;
                        break;
                    }
                }
                if (found == false)
                {
                    m_lastError.Code = ErrorCode.NoCjcChannel;
                    throw new OlException(m_lastError);
                }

                double[] cjcTemperatureBuff = null;
                // The CJC channel's volts are divided by CjcResistorValue / 1000 and then passed
                // through TemperatureToVoltage for this channel's thermocouple type. Example:
                // 0.025 V with CjcResistorValue 10 gives 0.025 / 0.01 = 2.5 before the table
                // lookup.
                cjcTemperatureBuff = GetDataAsVolts(cjcChannel);
                for (int i = 0; i < cjcTemperatureBuff.Length; i++)
                {
                    cjcTemperatureBuff[i] = cjcTemperatureBuff[i] / (sub.CjcResistorValue / 1000.0);
                    cjcTemperatureBuff[i] = ThermocoupleTables.TemperatureToVoltage(channel.ThermocoupleType, cjcTemperatureBuff[i]);
                }
                
                // The CJC-equivalent voltage is added sample by sample to the channel's voltage
                // and the sum converted back to temperature; samples are paired by index, so the
                // CJC array needs at least as many entries as the channel's.
                temperatureBuff = GetDataAsVolts(channel);
                for (int i = 0; i < temperatureBuff.Length; i++)
                {
                    temperatureBuff[i] += cjcTemperatureBuff[i];
                    temperatureBuff[i] = ThermocoupleTables.VoltageToTemperature(channel.ThermocoupleType, temperatureBuff[i]);
                }

                // Table output is treated as Celsius: 25 becomes 25 × 9 / 5 + 32 = 77 in
                // Fahrenheit or 25 + 273.15 = 298.15 in Kelvin; any other unit leaves the values
                // unchanged.
                if (tempUnit == TemperatureUnit.Fahrenheit)
                {
                    for (int i = 0; i < temperatureBuff.Length; i++)
                    {
                        temperatureBuff[i] = ((temperatureBuff[i] * 9 / 5) + 32);
                    }
                }
                else if (tempUnit == TemperatureUnit.Kelvin)
                {
                    for (int i = 0; i < temperatureBuff.Length; i++)
                    {
                        temperatureBuff[i] = temperatureBuff[i] + 273.15;
                    }
                }
            }
            else
            {
                // With in-stream temperatures, a thermocouple-capable subsystem needs a
                // thermocouple type set for the channel, and a multi-sensor subsystem needs the
                // channel configured as RTD, thermistor or thermocouple; the two checks run
                // independently, so a subsystem with both capabilities must pass both.
                if (sub.SupportsThermocouple == true)
                {
                    if (m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber).ThermocoupleType == ThermocoupleType.None)
                    {
                        m_lastError.Code = ErrorCode.NoThermocoupleTypeSpecified;
                        throw new OlException(m_lastError);
                    }
                }
                if (sub.SupportsMultiSensor == true)
                {
                    if (m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber).MultiSensorType != IOType.Rtd &&
                        m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber).MultiSensorType != IOType.Thermistor &&
                        m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber).MultiSensorType != IOType.Thermocouple)       
                    {
                        m_lastError.Code = ErrorCode.InvalidChannel;
                        throw new OlException(m_lastError);
                    }
                }

                temperatureBuff = ReadFloatChannelData(channel);
                if (tempUnit == TemperatureUnit.Fahrenheit)
                {
                    for (int i = 0; i < temperatureBuff.Length; i++)
                    {
                        // Samples equal to 99999, 88888 or -88888 are left as they are and all
                        // others converted. These integers are exactly representable as floats, so
                        // the exact comparison on values widened from float matches them.
                        if (temperatureBuff[i] != 99999 &&
                            temperatureBuff[i] != 88888 && 
                            temperatureBuff[i] != -88888)

                        {
                            temperatureBuff[i] = ((temperatureBuff[i] * 9 / 5) + 32);
                        }
                    }
                }
                else if (tempUnit == TemperatureUnit.Kelvin)
                {
                    for (int i = 0; i < temperatureBuff.Length; i++)
                    {
                        if (temperatureBuff[i] != 99999 &&
                            temperatureBuff[i] != 88888 &&
                            temperatureBuff[i] != -88888)
                        {
                            temperatureBuff[i] = temperatureBuff[i] + 273.15;
                        }
                    }
                }
            }
            logger.EndScope("OlBuffer: GetDataAsTemperature");
            return temperatureBuff;
        }

        /// <summary>
        /// Gathers one channel's values from a buffer of 32-bit floats, widening each to double; it
        /// needs 4-byte samples and a float-returning subsystem. When CJC temperatures come in the
        /// stream, each list position occupies two floats and both the reading and the float after
        /// it are copied, so the result alternates the two.
        /// </summary>
        internal unsafe double[] ReadFloatChannelData(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: DriverGetDataAsTemperature");
            double[] m_dblBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes < 4)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            if (m_subsystem.returnsFloats == false)
            {
                m_lastError.Code = ErrorCode.NotSupported;
                throw new OlException(m_lastError, m_subsystem);
            }

            AnalogInputSubsystem sub = (AnalogInputSubsystem)m_subsystem;
            // Floats per list position: 2 when CJC temperatures are interleaved in the stream,
            // otherwise 1.
            int stride;

            if (sub != null)
            {
                if (sub.ReturnCjcTemperaturesInStream == true)
                {
                    stride = 2;
                }
                else
                {
                    stride = 1;
                }
            }
            else
            {
                stride = 1;
            }          

            // Collects every list position holding the requested physical channel, scaled by the
            // stride; a channel listed twice yields two references. Example: list [0, 3, 0] at
            // stride 1 gives references {0, 2}.
            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;
 
            //get all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i * stride);
                }
            }

            // Output size is whole scans times occurrences, plus matches among the leftover
            // samples of a final partial scan, checked from listOffset onward. Example: 10 valid
            // samples, list [0, 3, 0], channel 0, listOffset 0: 3 whole scans × 2 = 6, the one
            // leftover checks entry 0 and matches, so 7. The double only ever holds whole numbers
            // and is cast back to int.
            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
           
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            m_dblBuff = new double[(int)totalSamples];

            logger.WriteLineIfEnabled(LoggerLevel.Info, "TotalSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "ScanIndex = " + listOffset);
            // The message string is built before the logger decides anything, so refs[0] is read
            // every time; when the channel is absent from the list, refs is empty and
            // ArgumentOutOfRangeException is thrown here.
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int dataBuffIndex = 0, lastIndex = 0;
            // Each pass of the outer loop covers one scan. A reference's position is scan start +
            // reference − listOffset, and negative positions, which belong to list entries before
            // the first stored sample, are skipped. Example: list of 3, listOffset 1, reference 0:
            // the first scan gives −1 and is skipped, the next gives 2.
            int ii = 0, stopIndex = m_validSamples, index = 0;
            dataBuffIndex = lastIndex;
            try
            {
                float* dataBuff = (float*)m_dataBuffer.ToPointer();
                while (dataBuffIndex < stopIndex)
                {
                    // The ii < totalSamples bound ends filling once the output array is full, so
                    // slots in a trailing partial scan beyond the counted samples are not copied.
                    for (int i = 0; i < refs.Count && ii < totalSamples; i++)
                    {
                        index = dataBuffIndex + (int)refs[i] - listOffset;
                        if (index >= 0)
                        {
                            m_dblBuff[ii++] = (double)dataBuff[index];
                            // With stride 2 the float right after the reading is copied too,
                            // provided room remains in the output.
                            if (stride == 2 && ii < totalSamples)
                            {
                                m_dblBuff[ii++] = *(dataBuff + index + 1);
                            }
                        }
                    }

                    dataBuffIndex += (numChannels * stride);
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: DriverGetDataAsTemperature");
            return m_dblBuff;
        }

        /// <summary>
        /// Multiplies each temperature by scale, truncates toward zero, and returns the int array's
        /// memory byte by byte, so the order follows the machine's byte order. Example on a
        /// little-endian machine: 23.456 with scale 100 gives 2345 = 0x0929, returned as 29 09 00
        /// 00. The three pass-through marker values are scaled like any other.
        /// </summary>
        public byte[] GetDataAsTemperatureByte(ChannelListEntry channel,  TemperatureUnit tempUnit, int scale)
        {
            double [] m_dblBuff = GetDataAsTemperatureDouble(channel, tempUnit);
            int[] dataBuff = new int [m_dblBuff.Length];

            for (int i = 0; i < dataBuff.Length; i++)
            {
                dataBuff[i] = (int)(m_dblBuff[i] * scale);
            }
            byte[] retVal = new byte[(dataBuff.Length) * 4];
            unsafe
            {
                // Pinning keeps the garbage collector from moving the int array while it is read
                // through a raw pointer; the handle is freed once all 4 × Length bytes are copied.
                GCHandle handle = GCHandle.Alloc(dataBuff, GCHandleType.Pinned);
                byte* p = (byte*)(void*)handle.AddrOfPinnedObject();

                for (int i = 0; i < retVal.Length; i++)
                {
                    retVal[i] = *(p + i);
                }
                handle.Free();
            }
            return retVal;
        }

        /// <summary>
        /// Same packing as GetDataAsTemperatureByte, applied to the channel's volts from
        /// GetDataAsVolts(channel): 1.25 V with scale 1000 becomes the int 1250 and its four bytes.
        /// </summary>
        public byte[] GetDataAsVoltsByte(ChannelListEntry channel, int scale)
        {
            double[] m_dblBuff = GetDataAsVolts(channel);
            int[] dataBuff = new int[m_dblBuff.Length];

            for (int i = 0; i < dataBuff.Length; i++)
            {
                dataBuff[i] = (int)(m_dblBuff[i] * scale);
            }
            byte[] retVal = new byte[(dataBuff.Length) * 4];
            unsafe
            {
                GCHandle handle = GCHandle.Alloc(dataBuff, GCHandleType.Pinned);
                byte* p = (byte*)(void*)handle.AddrOfPinnedObject();

                for (int i = 0; i < retVal.Length; i++)
                {
                    retVal[i] = *(p + i);
                }
                handle.Free();
            }
            return retVal;
        }
    
        /// <summary>
        /// Copies the whole allocated block, BufferSizeInBytes long, not just the valid samples, so
        /// bytes past the valid region come back too (zeros on a fresh allocation).
        /// </summary>
        public byte[] GetDataAsRawByte()
        {
            logger.BeginScope("OlBuffer: GetDataAsRaw");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            byte[] retVal = new byte[this.BufferSizeInBytes];
            Marshal.Copy(m_dataBuffer, retVal, 0, this.BufferSizeInBytes);
            logger.EndScope("OlBuffer: GetDataAsRaw");
            return retVal;
        }

        /// <summary>
        /// Returns one channel's samples as raw bytes, each sample's bytes kept in memory order.
        /// The output length and the copy cursor are both in bytes: the sample count from the usual
        /// whole-scan and leftover rule is multiplied by m_sampleSizeInBytes, so 7 two-byte samples
        /// give 14 bytes.
        /// </summary>
        public unsafe byte[] GetDataAsRawByte(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: DriverGetDataAsRaw2");
            byte[] pBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                }
            }

            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
            totalSamples *= m_sampleSizeInBytes; 
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples += m_sampleSizeInBytes;
                }
            }

            pBuff = new byte [(int)totalSamples];
            
            logger.WriteLineIfEnabled(LoggerLevel.Info, "TotalSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            // Positions are byte offsets: stopIndex is the valid byte count and a reference maps
            // to scan start + (reference − listOffset) × sample size, so with 2-byte samples,
            // reference 2 and listOffset 0 the first copy starts at byte 4.
            int pIndex = 0, lastIndex = 0, stopIndex = m_validSamples * m_sampleSizeInBytes, index = 0;
            // pIndex is still zero here, so the output cursor starts at 0.
            int pcpIndex = pIndex / numChannels;

            pIndex = lastIndex;
            try
            {
                byte* p = (byte*)m_dataBuffer.ToPointer();

                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pcpIndex < totalSamples; i++)
                    {
                        index = pIndex + ((int)refs[i] - listOffset) * m_sampleSizeInBytes;
                        if (index >= 0)
                        {
                            for (int bytesPerSample = 0; bytesPerSample < m_sampleSizeInBytes; bytesPerSample++)
                            {
                                pBuff[pcpIndex++] = (*(p + index + bytesPerSample));
                            }
                        }
                    }
                    pIndex += numChannels * m_sampleSizeInBytes;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: DriverGetDataAsRaw2");
            return pBuff;
        }
        /// <summary>
        /// Copies the first m_validSamples 16-bit words as unsigned values whatever the encoding;
        /// only 2-byte buffers are accepted.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe UInt16[] GetDataAsRawUInt16()
        {
            logger.BeginScope("OlBuffer: GetDataAsRaw");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes > 2)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            UInt16[] retVal = new UInt16[m_validSamples];

            UInt16* data = (UInt16*)m_dataBuffer.ToPointer();
            int index = 0;
            while (index < m_validSamples)
            {
                retVal[index] = data[index];
                index++;
            }

            logger.EndScope("OlBuffer: GetDataAsRaw");
            return  retVal;
        }
        /// <summary>
        /// Same copy as GetDataAsRawUInt16 but read as signed, so the word 0xFFFF comes back as −1
        /// instead of 65535.
        /// </summary>
        public unsafe Int16[] GetDataAsRawInt16()
        {
            logger.BeginScope("OlBuffer: GetDataAsRaw");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes > 2)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            Int16[] retVal = new Int16[m_validSamples];

            Int16* data = (Int16*)m_dataBuffer.ToPointer();

            for (int index = 0; index < m_validSamples; index++)
            {
                retVal[index] = data[index];
            }

            logger.EndScope("OlBuffer: GetDataAsRaw");
            return retVal;
        }
        /// <summary>
        /// Copies the first m_validSamples 32-bit words of a 4-byte buffer; a float buffer comes
        /// back as its bit patterns, not converted values.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe UInt32[] GetDataAsRawUInt32()
        {
            logger.BeginScope("OlBuffer: GetDataAsRaw");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes < 4)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            UInt32[] retVal = new UInt32[m_validSamples];

            UInt32* data = (UInt32*)m_dataBuffer.ToPointer();
            int index = 0;
            while (index < m_validSamples)
            {
                retVal[index] = data[index];
                index++;
            }

            logger.EndScope("OlBuffer: GetDataAsRaw");
            return retVal;
        }
        /// <summary>
        /// Per-channel gather of 32-bit words with the same counting and scan walk as
        /// ReadFloatChannelData at stride 1. GetDataAsRpm reads tachometer counts through it, and
        /// the whole-buffer strain and bridge methods use it for channels they do not convert.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe UInt32[] GetDataAsRawUInt32(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: GetDataAsRaw2");
            UInt32[] pBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes < 4)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                }
            }

            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            pBuff = new uint [(int)totalSamples];

            logger.WriteLineIfEnabled(LoggerLevel.Info, "TotalSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, lastIndex = 0, stopIndex = m_validSamples, index = 0;
            int pcpIndex = pIndex / numChannels;

            pIndex = lastIndex;
            try
            {
                uint* p = (uint*)m_dataBuffer.ToPointer();

                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pcpIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;
                        if (index >= 0)
                        {
                            pBuff[pcpIndex++] = p[index];
                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: GetDataAsRaw2");
            return pBuff;
        }

        /// <summary>
        /// 16-bit per-channel gather: reference positions, output count and scan walk as in
        /// GetDataAsRawUInt32(channel), with values read as unsigned words.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe UInt16[] GetDataAsRawUInt16(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: DriverGetDataAsRaw2");
            UInt16[] pBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes > 2)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                }
            }

            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            pBuff = new UInt16[(int)totalSamples];

            logger.WriteLineIfEnabled(LoggerLevel.Info, "TotalSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, lastIndex = 0, stopIndex = m_validSamples, index = 0;
            int pcpIndex = pIndex / numChannels;

            pIndex = lastIndex;
            try
            {
                UInt16* p = (UInt16*)m_dataBuffer.ToPointer();
                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pcpIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;
                        if (index >= 0)
                        {
                            pBuff[pcpIndex++] = p[index];
                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: DriverGetDataAsRaw2");
            return pBuff;
        }

        /// <summary>
        /// Signed counterpart of GetDataAsRawUInt16(channel); the walk is identical and words are
        /// read as Int16.
        /// </summary>
        public unsafe Int16[] GetDataAsRawInt16(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: DriverGetDataAsRaw2");
            Int16[] pBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes > 2)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }


            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                }
            }

            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            pBuff = new Int16[(int)totalSamples];

            logger.WriteLineIfEnabled(LoggerLevel.Info, "TotalSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, lastIndex = 0, stopIndex = m_validSamples, index = 0;
            int pcpIndex = pIndex / numChannels;

            pIndex = lastIndex;
            try
            {
                Int16* p = (Int16*)m_dataBuffer.ToPointer();
                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pcpIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;
                        if (index >= 0)
                        {
                            pBuff[pcpIndex++] = p[index];
                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: GetDataAsRaw2");
            return pBuff;
        }
        /// <summary>
        /// Copies m_validSamples words from data into the block. It needs a nonzero valid count,
        /// 2-byte samples, a source at least BufferSizeInSamples long and a non-empty channel list;
        /// for analog output buffers Reallocate has already made the valid count equal to the
        /// buffer size.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe void PutDataAsRaw(UInt16[] data)
        {
            logger.BeginScope("OlBuffer: PutIOAsRaw");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes > 2)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            // The source must cover the whole allocated buffer even though only the valid samples
            // are copied.
            if (data.Length < this.BufferSizeInSamples)
            {
                m_lastError.Code = ErrorCode.SourceBufferTooSmall;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            // Checked last, after the width and length tests; the copy itself never reads the
            // list.
            if (channelList.Count == 0)
            {
                m_lastError.Code = ErrorCode.EmptyChannelList;
                throw new OlException(m_lastError);
            }

            UInt16* dataBuff = (UInt16*)m_dataBuffer.ToPointer();

            int index = 0;
            while (index < m_validSamples)
            {
                dataBuff[index] = data[index];
                index++;
            }

            logger.EndScope("OlBuffer: PutIOAsRaw");
        }
        /// <summary>
        /// 32-bit form of the raw write; it refuses buffers whose samples are 2 bytes or fewer, the
        /// mirror of the 16-bit overload's width check.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe void PutDataAsRaw(UInt32[] data)
        {
            logger.BeginScope("OlBuffer: PutIOAsRaw");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_sampleSizeInBytes <= 2)
            {
                m_lastError.Code = ErrorCode.DataWidthMismatch;
                throw new OlException(m_lastError);
            }
            if (data.Length < this.BufferSizeInSamples)
            {
                m_lastError.Code = ErrorCode.SourceBufferTooSmall;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            if (channelList.Count == 0)
            {
                m_lastError.Code = ErrorCode.EmptyChannelList;
                throw new OlException(m_lastError);
            }

            UInt32* dataBuff = (UInt32*)m_dataBuffer.ToPointer();

            int index = 0;
            while (index < m_validSamples)
            {
                dataBuff[index] = data[index];
                index++;
            }

            logger.EndScope("OlBuffer: PutIOAsRaw");
        }
        /// <summary>
        /// Scatters data into every slot of one channel across the whole allocated buffer,
        /// consuming data in order. Example: list [1, 2, 1], channel 1, 6 samples, listOffset 0:
        /// references {0, 2}, and four values go to slots 0, 2, 3 and 5. A channel absent from the
        /// list throws ChannelNotInChannelList; unlike the readers, no nonzero valid count is
        /// required.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe void PutDataAsRaw(ChannelListEntry channel, UInt16[] data)
        {
            logger.BeginScope("OlBuffer: PutIOAsRaw");
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;
            bool foundChannel = false;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                    foundChannel = true;
                }
            }

            if (foundChannel == false)
            {
                m_lastError.Code = ErrorCode.ChannelNotInChannelList;
                throw new OlException(m_lastError);
            }

            // Counted from BufferSizeInSamples rather than the valid count, with leftover slots
            // checked from list entry 0.
            int partialSamples = this.BufferSizeInSamples % numChannels;
            double totalSamples = (this.BufferSizeInSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            if (data.Length < totalSamples / numChannels)
            {
                m_lastError.Code = ErrorCode.SourceBufferTooSmall;
                throw new OlException(m_lastError);                
            }

            logger.WriteLineIfEnabled(LoggerLevel.Info, "BufferSizeInSamples = " + this.BufferSizeInSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, lastIndex = 0, stopIndex = this.BufferSizeInSamples, index = 0;
            int pcpIndex = pIndex / numChannels;

            pIndex = lastIndex;
            try
            {
                UInt16* p = (UInt16*)m_dataBuffer.ToPointer();
                while (pIndex < stopIndex)
                {
                    // Writing stops once totalSamples values are placed, and slots whose computed
                    // position is negative because of listOffset are skipped without consuming
                    // data.
                    for (int i = 0; i < refs.Count && pcpIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;
                        if (index >= 0)
                        {
                            p[index] = data[pcpIndex++];
                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: PutIOAsRaw");
        }
        /// <summary>
        /// 32-bit form of the per-channel raw write, with the same reference search, count and scan
        /// walk.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe void PutDataAsRaw(ChannelListEntry channel, UInt32[] data)
        {
            logger.BeginScope("OlBuffer: PutIOAsRaw");
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;
            bool foundChannel = false;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                    foundChannel = true;
                }
            }

            if (foundChannel == false)
            {
                m_lastError.Code = ErrorCode.ChannelNotInChannelList;
                throw new OlException(m_lastError);
            }

            int partialSamples = this.BufferSizeInSamples % numChannels;
            double totalSamples = (this.BufferSizeInSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            if (data.Length < totalSamples / numChannels)
            {
                m_lastError.Code = ErrorCode.SourceBufferTooSmall;
                throw new OlException(m_lastError);
            }

            logger.WriteLineIfEnabled(LoggerLevel.Info, "BufferSizeInSamples = " + this.BufferSizeInSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, lastIndex = 0, stopIndex = this.BufferSizeInSamples, index = 0;
            int pcpIndex = pIndex / numChannels;

            pIndex = lastIndex;
            try
            {
                UInt32* p = (UInt32*)m_dataBuffer.ToPointer();
                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pcpIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;
                        if (index >= 0)
                        {
                            p[index] = data[pcpIndex++];
                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: PutIOAsRaw");
        }

        /// <summary>
        /// Converts a full buffer of volts to raw codes with the subsystem's VoltsToRawValue and
        /// writes them in place, truncating each to the sample width. Sample k uses the gain of
        /// list entry k mod Count, so the data is taken to start at entry 0: with two entries, five
        /// samples use gains 0, 1, 0, 1, 0. The source needs at least BufferSizeInSamples values.
        /// </summary>
        public unsafe void PutDataAsVolts(Double[] data)
        {
            logger.BeginScope("OlBuffer: PutIOAsVolts");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (data.Length < this.BufferSizeInSamples)
            {
                m_lastError.Code = ErrorCode.SourceBufferTooSmall;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            if (channelList.Count == 0)
            {
                m_lastError.Code = ErrorCode.EmptyChannelList;
                throw new OlException(m_lastError);
            }

            int sampleIndex = 0;
            int samples = 0;

            //add numChannels to add the right set of samples
            unsafe
            {
                // Two-byte buffers are written as UInt16 and all wider ones as UInt32.
                if (m_sampleSizeInBytes == 2)
                {
                    UInt16* pData = (UInt16*)m_dataBuffer.ToPointer();
                    try
                    {
                        while (samples < this.BufferSizeInSamples)
                        {
                            // sampleIndex keeps running across scans while i restarts at 0 each
                            // scan, which ties each value to its list entry's gain; the bound
                            // stops a partial final scan at the buffer end.
                            for (int i = 0; i < channelList.Count && sampleIndex < this.BufferSizeInSamples; i++)
                            {
                                pData[sampleIndex] = (UInt16)m_subsystem.VoltsToRawValue(data[sampleIndex], channelList.Gains[i]);
                                sampleIndex++;
                            }
                            samples += channelList.Count; 
                        }
                    }
                    catch (Exception )
                    {
                        throw;
                    }
                }
                else
                {
                    UInt32* pData = (UInt32*)m_dataBuffer.ToPointer();
                    try
                    {
                        while (samples < this.BufferSizeInSamples)
                        {
                            for (int i = 0; i < channelList.Count && sampleIndex < this.BufferSizeInSamples; i++)
                            {
                                pData[sampleIndex] = (UInt32)m_subsystem.VoltsToRawValue(data[sampleIndex], channelList.Gains[i]);
                                sampleIndex++;
                            }
                            samples += channelList.Count; 
                        }
                    }
                    catch (Exception )
                    {
                        throw;
                    }
                }
            }
            logger.EndScope("OlBuffer: PutIOAsVolts");
        }

        /// <summary>
        /// Volts counterpart of the per-channel raw write: each value is converted with the gain of
        /// the list entry whose slot it fills, then stored at that slot's width. Example: list [1,
        /// 2, 1] with gains {1, 10, 2}: channel 1's values alternate between gain 1 and gain 2.
        /// </summary>
        public unsafe void PutDataAsVolts(ChannelListEntry channel, Double[] data)
        {
            logger.BeginScope("OlBuffer: PutIOAsVolts");
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;
            bool foundChannel = false;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                    foundChannel = true;
                }
            }

            if (foundChannel == false)
            {
                m_lastError.Code = ErrorCode.ChannelNotInChannelList;
                throw new OlException(m_lastError);
            }

            int partialSamples = this.BufferSizeInSamples % numChannels;
            double totalSamples = (this.BufferSizeInSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            if (data.Length < totalSamples / numChannels)
            {
                m_lastError.Code = ErrorCode.SourceBufferTooSmall;
                throw new OlException(m_lastError);
            }

            logger.WriteLineIfEnabled(LoggerLevel.Info, "BufferSizeInSamples = " + this.BufferSizeInSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, lastIndex = 0, stopIndex = this.BufferSizeInSamples, index = 0;
            int pRefIndex = pIndex / numChannels;

            pIndex = lastIndex;
            unsafe
            {
                try
                {
                    if (m_sampleSizeInBytes <= 2)
                    {
                        UInt16* p = (UInt16*)m_dataBuffer.ToPointer();
                        while (pIndex < stopIndex)
                        {
                            for (int i = 0; i < refs.Count && pRefIndex < totalSamples; i++)
                            {
                                index = pIndex + (int)refs[i] - listOffset;
                                if (index >= 0)
                                {
                                    p[index] = (UInt16)m_subsystem.VoltsToRawValue(data[pRefIndex++], channelList.Gains[(int)refs[i]]);
                                }
                            }
                            pIndex += numChannels;
                        }
                    }
                    else
                    {
                        UInt32* p = (UInt32*)m_dataBuffer.ToPointer();
                        while (pIndex < stopIndex)
                        {
                            for (int i = 0; i < refs.Count && pRefIndex < totalSamples; i++)
                            {
                                index = pIndex + (int)refs[i] - listOffset;
                                if (index >= 0)
                                {
                                    p[index] = (UInt32)m_subsystem.VoltsToRawValue(data[pRefIndex++], channelList.Gains[(int)refs[i]]);
                                }
                            }
                            pIndex += numChannels;
                        }
                    }
                }
                catch (Exception )
                {
                    throw;
                }
            }

            logger.EndScope("OlBuffer: PutIOAsVolts");
        }

        /// <summary>
        /// Sensor values for one channel over the whole valid region, filling the output from index
        /// 0.
        /// </summary>
        public double[] GetDataAsSensor(ChannelListEntry channel)
        {
            return GetDataAsSensorRange(channel, 0, this.m_validSamples);
        }

        /// <summary>
        /// Turns each raw sample into volts from the subsystem range and encoding, multiplies by
        /// the entry's SensorGain, divides by its Gain, and adds its SensorOffset. startPos only
        /// sets where filling begins (startPos / Count), the walk always starts at buffer position
        /// 0, validSamples is where it stops, and the output length still comes from
        /// m_validSamples.
        /// </summary>
        internal double[] GetDataAsSensorRange(ChannelListEntry channel, int startPos, int validSamples)
        {
            logger.BeginScope("OlBuffer: GetDataAsSensor");
            double[] dblBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;
            logger.WriteLineIfEnabled(LoggerLevel.Info, "Channel = " + lPhysicalChannelNumber);

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;

            //Get all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                }
            }

            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
            //Check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            dblBuff = new double[(int)totalSamples];

            logger.WriteLineIfEnabled(LoggerLevel.Info, "BufferSizeInSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, stopIndex = validSamples, index = 0;
            int pRefIndex = startPos / numChannels;

            // Conversion constants for an n-bit range: the span MaxVoltage − MinVoltage, 2^n for
            // binary codes, and 2^(n−1), the sign-bit mask for other encodings. Example: ±10 V at
            // 16 bits gives 20, 65536 and 32768.
            double _value1 = (m_subsystem.MaxVoltage - m_subsystem.MinVoltage);
            Encoding _encoding = m_subsystem.Encoding;
            double _div = (double)(1 << m_subsystem.Resolution);
            int _intdiv = 1 << (m_subsystem.Resolution - 1);
            try
            {
                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pRefIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;

                        if (index >= 0)
                        {
                            #region Sensor Calculation based on computation

                            // Binary codes map linearly from MinVoltage: volts = code / 2^n × span
                            // + MinVoltage. Example ±10 V, 16 bits, code 49152: 0.75 × 20 − 10 = 5
                            // V; with SensorGain 2, Gain 1 and SensorOffset 0.5 the result is
                            // 10.5.
                            if (_encoding == Encoding.Binary)
                            {
                                double _value = GetRawSample(index) / _div;
                                dblBuff[pRefIndex++] = ((_value * _value1 + m_subsystem.MinVoltage) * channelList[(int)refs[i]].SensorGain / channelList[(int)refs[i]].Gain) +
                                    channelList[(int)refs[i]].SensorOffset;

                            }
                            else
                            {
                                // Other encodings: a set sign bit (2^(n−1)) makes MinVoltage the
                                // base, a clear one makes it 0, and the remaining bits count up in
                                // steps of span / 2^n. Example ±10 V, 16 bits: 0x8000 gives −10 V,
                                // 0xFFFF gives −10 + 32767 × 0.000305 ≈ −0.0003 V, and 0x7FFF
                                // about 9.9997 V.
                                int _rawv = GetRawSample(index);
                                float _s = (_rawv & _intdiv) == 0 ? 0f : (float)m_subsystem.MinVoltage;
                                _rawv = _rawv & (_intdiv - 1);
                                double _valueFactor = _value1 / _intdiv / 2.0;
                                dblBuff[pRefIndex++] = ((_rawv * _valueFactor + _s) * channelList[(int)refs[i]].SensorGain / channelList[(int)refs[i]].Gain) +
                                    channelList[(int)refs[i]].SensorOffset;

                            }

                            #endregion

                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: GetDataAsSensor");
            return dblBuff;
        }

        /// <summary>
        /// Whole-buffer sensor values: sample k is taken to belong to list entry k mod Count,
        /// counting from entry 0 whatever listOffset is. SensorGain / Gain is worked out once per
        /// entry, and each sample uses the same volts formulas as GetDataAsSensorRange before that
        /// factor and the entry's SensorOffset are applied.
        /// </summary>
        public double[] GetDataAsSensor()
        {
            logger.BeginScope("OlBuffer: GetDataAsSensor");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            double[] buffer;

            int _numChannels = channelList.Count;

            buffer = new double[this.m_validSamples ];

            double _value1 = (m_subsystem.MaxVoltage - m_subsystem.MinVoltage);
            Encoding _encoding = m_subsystem.Encoding;
            double _div = (double)(1 << m_subsystem.Resolution);
            int _intdiv = 1 << (m_subsystem.Resolution - 1);
            int chanIndex = 0;
            double _valueFactor = _value1 / _intdiv / 2.0;
            // Folds 1 / 2^n and the span into one multiplier, e.g. 20 / 65536 ≈ 0.000305 V per
            // code for ±10 V at 16 bits.
            double _div1 = (1.0 / _div) * _value1;
            int channel = 0;

            double[] _unitConstant = new double[_numChannels];

            for (int i = 0; i < _numChannels; i++)
            {
                // One factor per list entry, e.g. SensorGain 100 over gain 10 gives 10.
                _unitConstant[i] = (channelList[i].SensorGain / channelList.Gains[i]);
            }
            
            if (_encoding == Encoding.Binary)
            {
                for (int ii = 0; ii < this.m_validSamples; ii++)
                {
                    // channel cycles 0 to Count − 1 alongside ii, so sample ii uses entry ii mod
                    // Count.
                    buffer[ii] = ( GetRawSample(ii) * _div1 + m_subsystem.MinVoltage) * _unitConstant[channel]+channelList[channel].SensorOffset;
                    channel++;
                    if (channel == _numChannels)
                    {
                        channel = 0;
                    }
                }
            }
            else
            {
                int _intdiv1 = _intdiv - 1;
                for (int ii = 0; ii < this.m_validSamples  ; ii++)
                {
                    // chanIndex holds a raw code here, not a channel position; its sign bit picks
                    // MinVoltage or 0 as the base exactly as in GetDataAsSensorRange.
                    chanIndex = GetRawSample(ii);
                    float _s = (chanIndex & _intdiv) == 0 ? 0f : (float)m_subsystem.MinVoltage;
                    chanIndex = chanIndex & _intdiv1;
                    buffer[ii] = ( chanIndex * _valueFactor + _s) * _unitConstant[channel]+channelList[channel].SensorOffset;
                    channel++;
                    if (channel == _numChannels)
                    {
                        channel = 0;
                    }
                }
            }


            logger.EndScope("OlBuffer: GetDataAsSensor");
            return buffer;
        }

        /// <summary>
        /// Chooses the source format: for an input subsystem that streams temperatures or returns
        /// floats, the stored floats come back as they are; otherwise integer codes are converted
        /// by GetDataAsVoltsRange over all valid samples. The direct cast throws
        /// InvalidCastException when the subsystem is not an AnalogInputSubsystem.
        /// </summary>
        public double[] GetDataAsVolts(ChannelListEntry channel)
        {
            AnalogInputSubsystem subsystem = (AnalogInputSubsystem)m_subsystem;

            if (subsystem != null)
            {
                if (subsystem.SupportsTemperatureDataInStream == true ||
                    subsystem.ReturnsFloats == true)
                {
                    return ReadFloatChannelData(channel);
                }
            }
            return GetDataAsVoltsRange(channel, 0, this.m_validSamples);
        }

        /// <summary>
        /// Per-channel volts from integer codes: the same reference search, sample count and scan
        /// walk as the other per-channel readers, and the same code-to-volts formulas as
        /// GetDataAsSensorRange, with the result divided by the entry's gain. startPos and
        /// validSamples act as they do in GetDataAsSensorRange.
        /// </summary>
        internal double[] GetDataAsVoltsRange(ChannelListEntry channel, int startPos, int validSamples)
        {
            logger.BeginScope("OlBuffer: GetDataAsVolts2"); 
            double[] dblBuff;
            short lPhysicalChannelNumber = (short)channel.PhysicalChannelNumber;
            logger.WriteLineIfEnabled(LoggerLevel.Info, "Channel = " + lPhysicalChannelNumber);

            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            ArrayList refs = new ArrayList();
            int numChannels = channelList.Count;

            //find all references for requested channel
            for (int i = 0; i < numChannels; i++)
            {
                if (channelList.Entries[i].usChannelNumber == lPhysicalChannelNumber)
                {
                    refs.Add(i);
                }
            }

            int partialSamples = m_validSamples % numChannels;
            double totalSamples = (m_validSamples / numChannels) * refs.Count;
            //check extra samples if any
            for (int i = 0; i < partialSamples; i++)
            {
                if (channelList.Entries[(listOffset + i) % numChannels].usChannelNumber == lPhysicalChannelNumber)
                {
                    totalSamples++;
                }
            }

            dblBuff = new double[(int)totalSamples];

            logger.WriteLineIfEnabled(LoggerLevel.Info, "BufferSizeInSamples = " + m_validSamples);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "m_scanIndex = " + listOffset);
            logger.WriteLineIfEnabled(LoggerLevel.Info, "First Index = " + refs[0]);

            int pIndex = 0, stopIndex = validSamples, index = 0;
            int pRefIndex = startPos / numChannels;
            int i2 = 0;
            // The gains are copied once and indexed by list position, so a channel listed twice is
            // scaled by the gain of whichever position each sample came from.
            double[] scaleArray = new double[channelList.Gains.Length];
            channelList.Gains.CopyTo(scaleArray, 0);
            double _value1 = (m_subsystem.MaxVoltage - m_subsystem.MinVoltage);
            Encoding _encoding = m_subsystem.Encoding;
            double _div = (double)(1 << m_subsystem.Resolution);
            int _intdiv = 1 << (m_subsystem.Resolution - 1);

            try
            {
                while (pIndex < stopIndex)
                {
                    for (int i = 0; i < refs.Count && pRefIndex < totalSamples; i++)
                    {
                        index = pIndex + (int)refs[i] - listOffset;

                        if (index >= 0)
                        {
                            #region Volts Calculation based on computation

                            if (_encoding == Encoding.Binary)
                            {
                                double _value = GetRawSample(index) / _div;
                                // Example ±10 V, 16 bits, code 49152, entry gain 2: (0.75 × 20 −
                                // 10) / 2 = 2.5 V.
                                dblBuff[pRefIndex++] = (_value * _value1 + m_subsystem.MinVoltage) / scaleArray[(int)refs[i]];
                            }
                            else
                            {
                                i2 = GetRawSample(index);
                                float _s = (i2 & _intdiv) == 0 ? 0f : (float)m_subsystem.MinVoltage;
                                i2 = i2 & (_intdiv - 1);
                                double _valueFactor = _value1 / _intdiv / 2.0;
                                dblBuff[pRefIndex++] = (i2 * _valueFactor + _s) / scaleArray[(int)refs[i]];
                            }

                            #endregion

                        }
                    }
                    pIndex += numChannels;
                }
            }
            catch (Exception )
            {
                throw;
            }
            logger.EndScope("OlBuffer: GetDataAsVolts2");
            return dblBuff;
        }

        /// <summary>
        /// Whole-buffer volts in stored order. Float-returning subsystems get each float widened;
        /// integer buffers are converted with sample k assigned to list entry k mod Count from
        /// entry 0, using gain reciprocals computed once so the loop multiplies instead of divides.
        /// </summary>
        public unsafe double[] GetDataAsVolts()
        {
            logger.BeginScope("OlBuffer: GetDataAsVolts");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            double[] dblBuff;

            if (m_subsystem.ReturnsFloats == true)
            {
                dblBuff = new double[m_validSamples];
                float* pFULLBuff = (float*)m_dataBuffer.ToPointer();
                for (int i = 0; i < m_validSamples; i++)
                {
                    dblBuff[i] = pFULLBuff[i]; 
                }
            }
            else
            {
                int numChannels = channelList.Count;

                dblBuff = new double[this.m_validSamples]; 
                
                double[] scaleArray = new double[channelList.Gains.Length];
                channelList.Gains.CopyTo(scaleArray, 0);
                double _value1 = (m_subsystem.MaxVoltage - m_subsystem.MinVoltage);
                Encoding _encoding = m_subsystem.Encoding;
                double _div = (double)(1 << m_subsystem.Resolution);
                int _intdiv = 1 << (m_subsystem.Resolution - 1);
                int i2;
                double _valueFactor = _value1 / _intdiv / 2.0;
                double _div1 = (1.0 / _div) * _value1;
                int channel = 0;

                double[] _scaleFactors = new double[numChannels];

                for (int i = 0; i < numChannels; i++)
                {
                    // A gain of zero yields an infinite factor, and every sample of that entry
                    // comes out infinite or NaN.
                    _scaleFactors[i] = 1.0 / scaleArray[i];
                }
                if (_encoding == Encoding.Binary)
                {
                    for (int ii = 0; ii < this.m_validSamples; ii++)
                    {
                        dblBuff[ii] = (GetRawSample(ii) * _div1 + m_subsystem.MinVoltage) * _scaleFactors[channel];
                        channel++;
                        if (channel == numChannels)
                        {
                            channel = 0;
                        }
                    }
                }
                else
                {
                    int _intdiv1 = _intdiv - 1;
                    for (int ii = 0; ii < this.m_validSamples; ii++)
                    {
                        i2 = GetRawSample(ii);
                        float _s = (i2 & _intdiv) == 0 ? 0f : (float)m_subsystem.MinVoltage;
                        i2 = i2 & _intdiv1;
                        dblBuff[ii] = (i2 * _valueFactor + _s) * _scaleFactors[channel];
                        channel++;
                        if (channel == numChannels)
                        {
                            channel = 0;
                        }
                    }
                }
            }
            logger.EndScope("OlBuffer: GetDataAsVolts");
            return dblBuff;
        }

        /// <summary>
        /// Raw code at a sample position, not a byte position; valid positions run from 0 to
        /// BufferSizeInSamples − 1.
        /// </summary>
        public unsafe int this[int index]
        {
            get
            {
                return GetRawSample(index);
            }
        }

        /// <summary>
        /// Reads one sample at the width chosen at allocation: 2-byte samples as UInt16,
        /// zero-extended so 0xFFFF gives 65535, and 4-byte samples as signed Int32. The state check
        /// comes first, so an InProcess buffer throws BufferInProcess even when unallocated.
        /// </summary>
        internal unsafe int GetRawSample(int indexNo)
        {
            int retVal = 0;

            if (m_state == BufferState.InProcess)
            {
                logger.WriteLineIfEnabled(LoggerLevel.Error, "Buffer in process");
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }

            if (m_sampleSizeInBytes == 2)
            {
                UInt16* bufferOffset = (UInt16*)m_dataBuffer.ToPointer() + indexNo;
                retVal = (int)((*bufferOffset));
            }
            else
            {
                Int32* bufferOffset = (Int32*)m_dataBuffer.ToPointer() + indexNo;
                retVal = *bufferOffset;
            }

            return retVal;
        }

        /// <summary>
        /// Turns tachometer period counts into revolutions per minute: seconds per revolution are
        /// pulsesPerRevolution × count / channel clock frequency, and the result is 60 divided by
        /// that. Example: clock 1,000,000 Hz, count 10,000, one pulse per revolution: 0.01 s, so
        /// 6000 RPM. A count of zero gives positive infinity.
        /// </summary>
        public double[] GetDataAsRpm(ChannelListEntry channel, int pulsesPerRevolution)
        {
            logger.BeginScope("OlBuffer: GetDataAsPps");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            if (pulsesPerRevolution <= 0)
            {
                m_lastError.Code = ErrorCode.InvalidValue;
                m_lastError.PrependDetail = "RPM(Count) cannot be Zero";
                throw new OlException(m_lastError);
            }
            // Only channels whose supported-channel info reports the Tachometer subsystem type are
            // accepted.
            if (m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber).SubsystemType != SubsystemType.Tachometer)
            {
                m_lastError.Code = ErrorCode.InvalidChannelType;
                throw new OlException(m_lastError);
            }

            double[] dblBuff = null;
            
            // Counts come from the 32-bit per-channel reader, so the buffer must hold 4-byte
            // samples or DataWidthMismatch is thrown.
            UInt32[] dataBuff = GetDataAsRawUInt32(channel);

                double countClockRate = m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber).ClockFrequency;
                dblBuff = new double[dataBuff.Length];
                {
                    UInt32 unsignedValue;
                    for (int i = 0; i < dataBuff.Length; i++)
                    {
                        // Bit 31 is masked off so only the low 31 bits count; the product with
                        // pulsesPerRevolution mixes int and uint and is therefore evaluated as
                        // long, so it cannot overflow before the division.
                        unsignedValue = dataBuff[i] & 0x7FFFFFFF;
                        double delSeconds = (pulsesPerRevolution*unsignedValue) / countClockRate;
                        dblBuff[i] = 60.0 / delSeconds;
                    }
                }
                logger.EndScope("OlBuffer: GetDataAsPps");
                return dblBuff;
        }

        public int SampleSizeInBytes
        {
            get
            {
                return m_sampleSizeInBytes;
            }
        }

        public int ValidSamples
        {
            get
            {
                return m_validSamples;
            }
        }

        /// <summary>
        /// Internal read-write view of m_validSamples; the value written here becomes the count
        /// every reader sizes its output from.
        /// </summary>
        internal int SampleCount
        {
            get
            {
                return m_validSamples;
            }
            set
            {
                m_validSamples = value;
            }
        }
            
        
        internal IntPtr BufferPointer
        {
            get
            {
                return m_dataBuffer;
            }
        }

        public int BufferSizeInBytes
        {
            get
            {
                return m_bufferSizeInBytes;
            }
        }

        /// <summary>
        /// Derived from the byte size, e.g. 4000 bytes of 4-byte samples are 1000 samples; it
        /// follows any sample-size change made by UpdateSubsystem.
        /// </summary>
        public int BufferSizeInSamples
        {
            get
            {
                return (m_bufferSizeInBytes / m_sampleSizeInBytes );
            }
        }

        public BufferState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// Internal setter for the state read by the in-use guards in Reallocate and Dispose and by
        /// the InProcess checks in the accessors.
        /// </summary>
        internal BufferState CurrentState
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }

        public ChannelDataType RawDataFormat
        {
            get
            {
                return m_rawDataFormat;
            }
        }

        /// <summary>
        /// Caller-defined value, stored and returned without interpretation.
        /// </summary>
        public int Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        public Encoding Encoding
        {
            get
            {
                return m_encoding;
            }
        }
        /// <summary>
        /// Builds a new Range from the stored snapshot on every call.
        /// </summary>
        public Range VoltageRange
        {
            get
            {
                return new Range(m_rangeLow,m_rangeHigh);
            }
        }

        public int Resolution
        {
            get
            {
                return m_resolution;
            }
        }

        /// <summary>
        /// List position of the first stored sample; the per-channel accessors subtract it when
        /// locating a channel's slots.
        /// </summary>
        public int ChannelListOffset
        {
            get
            {
                return listOffset;
            }
        }

        /// <summary>
        /// Converts one strain-gage channel to strain. Volts from GetDataAsVolts(channel) become Vr
        /// = (volts − offset nulling) / excitation and go through the formula for the channel's
        /// bridge configuration, with the shunt calibration value scaled into Ks and lead-wire
        /// resistance entering through nominalGain. A configuration not handled by the switch
        /// leaves the output all zeros.
        /// </summary>
        public double[] GetDataAsStrain(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: GetDataAsStrain");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            AnalogInputSubsystem subsystem = (AnalogInputSubsystem)m_subsystem;
            SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber);

            // The channel passes if either its IO type or its multi-sensor type is StrainGage.
            if (chanInfo.IOType != IOType.StrainGage)
            {
                if (chanInfo.MultiSensorType != IOType.StrainGage)
                {
                    m_lastError.Code = ErrorCode.NotSupported;
                    throw new OlException(m_lastError);    
                }                
            }
            // Zero excitation is rejected because every formula below divides by it.
            if (subsystem.ExcitationVoltageValue == 0)
            {
                m_lastError.Code = ErrorCode.InvalidValue;
                m_lastError.PrependDetail = "Excitation Voltage: " + subsystem.ExcitationVoltageValue.ToString();
                throw new OlException(m_lastError, m_subsystem);
            }

            double[] dblBuff = null;

            // Volts come through GetDataAsVolts(channel), so float-returning subsystems supply
            // stored values and others are converted from codes.
            dblBuff = GetDataAsVolts(channel);

            double[] outBuff = new double[dblBuff.Length];
            double nominalGain = 0;
            double _offset = 0;

            double leadwireResistance = chanInfo.StrainGageLeadWireResistance;
            double nominalResistance = chanInfo.StrainGageNominalResistance;
            double gageFactor = chanInfo.StrainGageGageFactor;
            double offsetNulling = chanInfo.StrainGageOffsetNullingValueInVolts;
            double exValue = subsystem.ExcitationVoltageValue;
            double poissonRatio = chanInfo.StrainGagePoissonRatio;
            // Each configuration multiplies by this shunt calibration value times 1,000,000.
            double Ks = chanInfo.StrainGageShuntCalibrationValue * 1000000;

            switch (chanInfo.StrainGageBridgeConfiguration)
            {
                // Quarter bridge: strain = Ks × Vr / (1 + 2Vr) × −(4 / GF) × (1 + Rlead /
                // Rnominal). Example GF 2, no lead resistance, Ks 1,000,000, Vr 0.001: 0.001 /
                // 1.002 × 1,000,000 × −2 ≈ −1996.
                case StrainGageBridgeConfiguration.QuarterBridge:
                case StrainGageBridgeConfiguration.QuarterBridgeTempCompensation:

                    nominalGain = 1 + leadwireResistance / nominalResistance;
                    _offset = -(4.0 / gageFactor) * nominalGain;
                    for (int i = 0; i < outBuff.Length; i++)
                    {
                        double Vr = (dblBuff[i] - offsetNulling) / exValue;
                        double k = (1 +2 * Vr);
                        outBuff[i] = (Ks * (Vr / k)) * _offset;
                    }
                    break;

                // Half bridge with Poisson gage: the denominator becomes 1 + ν − 2Vr(ν − 1), which
                // for ν 0.3 and Vr 0.001 is 1.3014, and the multiplier is the same −(4 / GF) ×
                // nominalGain as the quarter bridge.
                case StrainGageBridgeConfiguration.HalfBridgePoisson:

                    nominalGain = 1 + leadwireResistance / nominalResistance;
                    _offset = -(4.0 / gageFactor) * nominalGain;
                    for (int i = 0; i < outBuff.Length; i++)
                    {
                        double Vr = (dblBuff[i] - offsetNulling) / exValue;
                        double k = (1 + poissonRatio - 2 * Vr * (poissonRatio - 1));
                        outBuff[i] = (Ks * ((Vr) / k)) * _offset;
                    }
                    break;

                // Half bridge bending is linear in Vr with multiplier −(2 / GF) × nominalGain; GF
                // 2, no lead resistance, Ks 1,000,000 and Vr 0.001 give −1000.
                case StrainGageBridgeConfiguration.HalfBridgeBending:

                    nominalGain = 1 + leadwireResistance / nominalResistance;
                    _offset = -(2.0 / gageFactor) * nominalGain;
                    for (int i = 0; i < outBuff.Length; i++)
                    {
                        double Vr = (dblBuff[i] - offsetNulling) / exValue;
                        outBuff[i] = Ks * Vr * _offset;
                    }
                    break;

                // Full bridges double the lead-wire term to 1 + 2Rlead / Rnominal. Bending with
                // Poisson stays linear with multiplier −2 / (GF(ν + 1)) × nominalGain; GF 2 and ν
                // 0.3 give about −0.769.
                case StrainGageBridgeConfiguration.FullBridgeBendingPoisson:

                    nominalGain = 1 + 2 * leadwireResistance / nominalResistance;
                    _offset = -(2.0 / (gageFactor * (poissonRatio + 1))) * nominalGain;
                    for (int i = 0; i < outBuff.Length; i++)
                    {
                        double Vr = (dblBuff[i] - offsetNulling) / exValue;
                        outBuff[i] = Ks * (Vr) * _offset;
                    }
                    break;

                // Full bridge axial with Poisson: denominator ν + 1 − Vr(ν − 1) with multiplier
                // −(2 / GF) × nominalGain.
                case StrainGageBridgeConfiguration.FullBridgeAxialPoisson:

                    nominalGain = 1 + 2 * leadwireResistance / nominalResistance;
                    _offset = -(2.0 / gageFactor) * nominalGain;
                    for (int i = 0; i < outBuff.Length; i++)
                    {
                        double Vr = (dblBuff[i] - offsetNulling) / exValue;
                        double k = (poissonRatio + 1 - Vr * (poissonRatio - 1));
                        outBuff[i] = (Ks * ((Vr) / k)) * _offset;
                    }
                    break;

                // Full bridge bending: −Ks × Vr × nominalGain / GF, so Ks 1,000,000, Vr 0.001, GF
                // 2 and no lead resistance give −500.
                case StrainGageBridgeConfiguration.FullBridgeBending:

                    nominalGain = 1 + 2 * leadwireResistance / nominalResistance;
                    for (int i = 0; i < outBuff.Length; i++)
                    {
                        double Vr = (dblBuff[i] - offsetNulling) / exValue;
                        outBuff[i] = (Ks * (-1 * Vr) * nominalGain)/gageFactor;
                    }
                    break;
            }

            logger.EndScope("OlBuffer: GetDataAsStrain");
            return outBuff;
        }
        /// <summary>
        /// Strain for the whole buffer laid out like the raw samples: results for list entry j land
        /// at j, j + Count, j + 2·Count and so on. Strain-gage channels go through
        /// GetDataAsStrain(channel); any other channel gets its raw 32-bit words as doubles, which
        /// needs 4-byte samples or DataWidthMismatch is thrown. Example: two entries and six
        /// samples put entry 1's values at 1, 3 and 5.
        /// </summary>
        public double[] GetDataAsStrain()
        {
            logger.BeginScope("OlBuffer: GetDataAsStrain");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            double[] dblBuff;

           
            dblBuff = new double [m_validSamples];
            int lPhysicalChannelNumber = 0;
            
            int numChannels = channelList.Count;
            int pNumChannels = 0;
            int i21 = 0;
            
            // pNumChannels counts list positions in foreach order and gives each entry's first
            // slot in the output.
            foreach (ChannelListEntry item in channelList)
            {
                lPhysicalChannelNumber = item.PhysicalChannelNumber;
                SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(lPhysicalChannelNumber);

                if (chanInfo.IOType == IOType.StrainGage ||
                    chanInfo.MultiSensorType == IOType.StrainGage)
                {
                    double[] data  = this.GetDataAsStrain(item);
                    i21 = pNumChannels;
                    for (int i = 0; i < data.Length; i++)
                    {
                        dblBuff[i21] = data[i];
                        i21 += numChannels;
                    }
                }
                else
                {
                    uint[] data = GetDataAsRawUInt32(item);
                    i21 = pNumChannels;
                    for (int i = 0; i < data.Length; i++)
                    {
                        dblBuff[i21] = data[i];
                        i21 += numChannels; 
                    }
                }
                pNumChannels++;
            }
      
            return dblBuff;
        }

        /// <summary>
        /// Scales one bridge or strain-gage channel to transducer units: Vr × capacity / rated
        /// output in volts × (1 + 2Rlead / Rnominal) × shunt calibration value. Example with rated
        /// output already at 0.002, capacity 100, Vr 0.001, no lead resistance and a shunt value of
        /// 1: 0.001 × 100 / 0.002 = 50. Zero excitation and zero rated output are refused first.
        /// </summary>
        public double[] GetDataAsBridgeBasedSensor(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: GetDataAsBridgeBasedSensor");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            AnalogInputSubsystem subsystem = (AnalogInputSubsystem)m_subsystem;

            SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber);

            // A StrainGage IO type passes outright; otherwise the channel needs a Bridge IO type
            // or a Bridge or StrainGage multi-sensor type.
            if (chanInfo.IOType != IOType.StrainGage)
            {
                if ((chanInfo.IOType != IOType.Bridge) &&
                    (chanInfo.MultiSensorType != IOType.Bridge)  && 
                    (chanInfo.MultiSensorType != IOType.StrainGage))
                {
                    m_lastError.Code = ErrorCode.NotSupported;
                    throw new OlException(m_lastError);
                }
            }
            if (subsystem.ExcitationVoltageValue == 0)
            {
                m_lastError.Code = ErrorCode.InvalidValue;
                m_lastError.PrependDetail = "Excitation Voltage: " + subsystem.ExcitationVoltageValue.ToString();
                throw new OlException(m_lastError, m_subsystem);
            }

            // A zero rated output is refused because it becomes the divisor below.
            if (chanInfo.TransducerRatedOutputInMv == 0)
            {
                m_lastError.Code = ErrorCode.InvalidValue;
                m_lastError.PrependDetail = "Transducer Output(MV): ";
                throw new OlException(m_lastError, m_subsystem);
            }

            double[] dblBuff = null;

            dblBuff = GetDataAsVolts(channel);

            double[] outBuff = new double[dblBuff.Length];
            double _gain=0;

            double leadwireResistance = chanInfo.StrainGageLeadWireResistance;
            double nominalResistance = chanInfo.StrainGageNominalResistance;
            double offsetNulling = chanInfo.StrainGageOffsetNullingValueInVolts;
            double exValue = subsystem.ExcitationVoltageValue;
            // Used unscaled here, unlike the 1,000,000 factor applied in GetDataAsStrain.
            double k = chanInfo.StrainGageShuntCalibrationValue ;
            double _rating = chanInfo.TransducerCapacity;
            double _ratedOutput = chanInfo.TransducerRatedOutputInMv / 1000;

            _gain = 1 + 2 * leadwireResistance / nominalResistance;
            
            for (int i = 0; i < outBuff.Length; i++)
            {
                double Vr = (dblBuff[i] -offsetNulling ) / exValue;
                outBuff[i] = Vr * _rating / _ratedOutput * _gain * k;
            }
            return outBuff;
        }
        /// <summary>
        /// Whole-buffer form placed like GetDataAsStrain(): bridge and strain-gage channels are
        /// scaled per channel, all others copied as raw 32-bit words, each entry's values spaced
        /// Count apart from its list position.
        /// </summary>
        public double[] GetDataAsBridgeBasedSensor()
        {
            logger.BeginScope("OlBuffer: GetDataAsBridgeBasedSensor");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            double[] dblBuff;

            dblBuff = new double[m_validSamples];
            int lPhysicalChannelNumber = 0;

            int numChannels = channelList.Count;
            int pNumChannels = 0;
            int i21 = 0;

            foreach (ChannelListEntry item in channelList)
            {
                lPhysicalChannelNumber = item.PhysicalChannelNumber;
                SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(lPhysicalChannelNumber);

                if (chanInfo.IOType == IOType.StrainGage ||
                    chanInfo.IOType == IOType.Bridge ||
                    chanInfo.MultiSensorType == IOType.Bridge ||
                    chanInfo.MultiSensorType == IOType.StrainGage)
                {
                    double[] data = this.GetDataAsBridgeBasedSensor(item);
                    i21 = pNumChannels;
                    for (int i = 0; i < data.Length; i++)
                    {
                        dblBuff[i21] = data[i];
                        i21 += numChannels;
                    }
                }
                else
                {
                    uint[] data = GetDataAsRawUInt32(item);
                    i21 = pNumChannels;
                    for (int i = 0; i < data.Length; i++)
                    {
                        dblBuff[i21] = data[i];
                        i21 += numChannels;
                    }
                }
                pNumChannels++;
            }

            return dblBuff;
        }
        /// <summary>
        /// Normalized bridge output in millivolts per volt of excitation: 1000 × (volts − offset
        /// nulling) / excitation. Example: 0.012 V with 0.002 V nulling and 10 V excitation gives
        /// 1.0.
        /// </summary>
        public double[] GetDataAsNormalizedBridgeOutput(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: GetDataAsNormalizedBridgeOutput");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

            AnalogInputSubsystem subsystem = (AnalogInputSubsystem)m_subsystem;
            SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber);

            // Accepted IO types are StrainGage and Bridge; otherwise the multi-sensor type must be
            // one of them.
            if (chanInfo.IOType != IOType.StrainGage)
            {
                if (chanInfo.IOType != IOType.Bridge)
                {
                    if ( (chanInfo.MultiSensorType != IOType.Bridge)  &&
                        (chanInfo.MultiSensorType != IOType.StrainGage))
                    {
                        m_lastError.Code = ErrorCode.NotSupported;
                        throw new OlException(m_lastError);
                    }
                }
            }
            if (subsystem.ExcitationVoltageValue == 0)
            {
                m_lastError.Code = ErrorCode.InvalidValue;
                m_lastError.PrependDetail = "Excitation Voltage: " + subsystem.ExcitationVoltageValue.ToString();
                throw new OlException(m_lastError, m_subsystem);
            }
            
            double[] dblBuff = null;

            dblBuff = GetDataAsVolts(channel);

            double[] outBuff = new double[dblBuff.Length];
            double offset = chanInfo.StrainGageOffsetNullingValueInVolts;
            double ex = subsystem.ExcitationVoltageValue;

            for (int i = 0; i < outBuff.Length; i++)
            {
                 outBuff[i] = 1000*(dblBuff[i] - offset) / ex;
            }
            return outBuff;
        }
        /// <summary>
        /// Whole-buffer layout as in GetDataAsStrain(), using the normalized output for bridge and
        /// strain-gage channels and raw 32-bit words for the rest.
        /// </summary>
        public double[] GetDataAsNormalizedBridgeOutput()
        {
            logger.BeginScope("OlBuffer: GetDataAsNormalizedBridgeOutput");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }

             double[] dblBuff;

            dblBuff = new double[m_validSamples];
            int lPhysicalChannelNumber = 0;

            int numChannels = channelList.Count;
            int pNumChannels = 0;
            int i21 = 0;

            foreach (ChannelListEntry item in channelList)
            {
                lPhysicalChannelNumber = item.PhysicalChannelNumber;
                SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(lPhysicalChannelNumber);

                if (chanInfo.IOType == IOType.StrainGage ||
                    chanInfo.IOType == IOType.Bridge ||
                    chanInfo.MultiSensorType == IOType.Bridge ||
                    chanInfo.MultiSensorType == IOType.StrainGage)
                {
                    double[] data = this.GetDataAsNormalizedBridgeOutput(item);
                    i21 = pNumChannels;
                    for (int i = 0; i < data.Length; i++)
                    {
                        dblBuff[i21] = data[i];
                        i21 += numChannels;
                    }
                }
                else
                {
                    uint[] data = GetDataAsRawUInt32(item);
                    i21 = pNumChannels;
                    for (int i = 0; i < data.Length; i++)
                    {
                        dblBuff[i21] = data[i];
                        i21 += numChannels;
                    }
                }
                pNumChannels++;
            }

            return dblBuff;
        }

        /// <summary>
        /// Returns one channel's stored floats unchanged after checking that the subsystem returns
        /// floats and that the channel's IO or multi-sensor type is Current.
        /// </summary>
        public double[] GetDataAsCurrent(ChannelListEntry channel)
        {
            logger.BeginScope("OlBuffer: GetDataAsCurrent");
            if (m_dataBuffer == IntPtr.Zero)
            {
                m_lastError.Code = ErrorCode.BufferNotAllocated;
                throw new OlException(m_lastError);
            }
            if (m_validSamples == 0)
            {
                m_lastError.Code = ErrorCode.NoValidSamples;
                throw new OlException(m_lastError);
            }
            if (m_state == BufferState.InProcess)
            {
                m_lastError.Code = ErrorCode.BufferInProcess;
                throw new OlException(m_lastError, m_subsystem);
            }
            
            AnalogInputSubsystem sub = (AnalogInputSubsystem)m_subsystem;

            if (sub.ReturnsFloats == false)
            {
                m_lastError.Code = ErrorCode.NotSupported;
                throw new OlException(m_lastError);
            }

            SupportedChannelInfo chanInfo = m_subsystem.SupportedChannels.GetChannelInfo(channel.PhysicalChannelNumber);
            
            if (chanInfo.IOType != IOType.Current)
            {
                if (chanInfo.MultiSensorType != IOType.Current)
                {
                    m_lastError.Code = ErrorCode.NotSupported;
                    throw new OlException(m_lastError);
                }
            }
            double[] dblBuff = null;

            dblBuff = ReadFloatChannelData(channel);

            logger.EndScope("OlBuffer: GetDataAsCurrent");
            return dblBuff;
        }
        #endregion

        /// <summary>
        /// Released before allocation and after disposal, Idle after a successful allocation.
        /// Queued and InProcess block Reallocate and Dispose(true), and InProcess also blocks the
        /// data accessors; states other than Released and Idle are reached only through
        /// CurrentState.
        /// </summary>
        public enum BufferState
        {
            Idle = 0,
            Queued = 1,
            InProcess = 2,
            Completed = 3,
            Released = 4,
        }
    }
}
