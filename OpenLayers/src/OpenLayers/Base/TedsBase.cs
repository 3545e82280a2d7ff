#region Using directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using Acquisition;
using OpenLayers.Base;
using OpenLayers.ZenreLia;
using static OpenLayers.ZenreLia.DtIoctl;

#endregion

namespace OpenLayers.Base
{
    /// <summary>
    /// Base class for Teds.
    /// </summary>
    public abstract class TedsBase
    {
        #region Private data

        /// <summary>
        /// The Teds file's FileStream.
        /// </summary>
        private FileStream tedsFileStream;

        /// <summary>
        /// Holds the hardware bit stream; created by ReadHardwareTeds and released by
        /// CloseMemoryStream.
        /// </summary>
        private MemoryStream memStream;

        /// <summary>
        /// The Teds file's BinaryReader.
        /// </summary>
        private BinaryReader binReader;

        /// <summary>
        /// Supplies the physical channel number, subsystem and device handle used to query hardware
        /// TEDS memory.
        /// </summary>
        private SupportedChannelInfo channelInfo;
        /// <summary>
        /// One byte per TEDS bit, each 0 or 1, so every reader below consumes one stream byte per
        /// bit.
        /// </summary>
        private byte[] tedsBytes;

        #endregion

        #region Protected data

        /// <summary>
        /// Gets a value indicating whether this instance is TEDS configured.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is TEDS configured; otherwise, <c>false</c>.
        /// </value>
        protected internal bool isTedsConfigured;

        /// <summary>
        /// The common identification fields below are filled by ReadCommonTedsFields in stream
        /// order, before any template-specific field.
        /// </summary>
        private int manufacturerId;
        private int modelNumber;
        private int versionNumber;
        private char versionLetter;
        private uint serialNumber;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the TedsBase class.
        /// The TedsBase class is an abstract class used for TEDS.
        /// Abstract class can not be instantiated.
        /// </summary>
        /// <remarks>The constructor is for internal use only. The following data members are initialized:
        /// <list type="bullet">
        /// <item><description>channelInfo: gets/set the channel corresponding to the Zenrelia used for data acquisition</description></item>
        /// </list>
        /// </remarks>
        internal TedsBase( SupportedChannelInfo channelInfo )
        {
            // Kept for ReadHardwareTeds; virtual file reads do not use it.
            this.channelInfo = channelInfo;
            // Stays false until a derived Read method finishes the whole template without error.
            this.isTedsConfigured = false;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets a value indicating whether this instance is TEDS configured.
        /// </summary>
        /// <value><c>true</c> if this instance is TEDS configured; otherwise, <c>false</c>.</value>
        /// <remarks>This status indicates if a TEDS file has been read by a proper file extension/API, or a TEDS data has been retrieved from hardware-based TEDS.
        /// The status is updated when a TEDS file/TEDS memory is being read.
        /// </remarks>
        [CLSCompliant( false )]
        public bool IsTedsConfigured
        {
            get { return isTedsConfigured; }
        }

        /// <summary>
        /// Gets the Manufacturer Identification field.
        /// </summary>
        /// <value>The manufacturer identification.</value>
        /// <remarks>This field identifies the transducer's manufacturer.</remarks>
        public int ManufacturerId
        {
            get { return manufacturerId; }
        }

        /// <summary>
        /// Gets the Model Number field.
        /// </summary>
        /// <value>The model number.</value>
        /// <remarks>This field contains the model number, used by the manufacturer, to identify the transducer model.</remarks>
        public int ModelNumber
        {
            get { return modelNumber; }
        }

        /// <summary>
        /// Gets the Version Number field.
        /// </summary>
        /// <value>The version number.</value>
        /// <remarks>This field contains the version number, used by the manufacturer, to identify the transducer model version.</remarks>
        public int VersionNumber
        {
            get { return versionNumber; }
        }

        /// <summary>
        /// Gets the Version Letter field.
        /// </summary>
        /// <value>The version letter.</value>
        /// <remarks>This field contains the upper-case version letter, used by the manufacturer, to identify the transducer model version.</remarks>
        public char VersionLetter
        {
            get { return versionLetter; }
        }

        /// <summary>
        /// Gets the Serial Number field.
        /// </summary>
        /// <value>The serial number.</value>
        /// <remarks>This field contains the three-byte binary serial number.</remarks>
        [CLSCompliant( false )]
        public uint SerialNumber
        {
            get { return serialNumber; }
        }

        #endregion

        #region Protected/Internal methods

        /// <summary>
        /// Closes the TEDS file stream.
        /// </summary>
        /// <remarks>This method is for internal use only.</remarks>
        protected internal void CloseFileStream()
        {
            // Assumes ReadVirtualTeds opened the file; calling it before that throws because the
            // stream is null.
            tedsFileStream.Close();
        }

        /// <summary>
        /// Closes the memory stream.
        /// </summary>
        /// <remarks>This method is for internal use only.</remarks>
        protected internal void CloseMemoryStream()
        {
            // Both checks allow this to run on the error path even if the hardware read failed
            // before the streams were created.
            if ( binReader != null )
            {
                binReader.Close();
            }
            if ( memStream != null )
            {
                memStream.Close();
            }
        }

        /// <summary>
        /// Reads the common TEDS fields.
        /// </summary>
        /// <remarks>This method is for internal use only.</remarks>
        private void ReadCommonTedsFields()
        {
            // Field order and widths must match the stream exactly: 14, 15, 5, 6 and 24 bits, 64
            // bits in all; reordering shifts every later field.
            manufacturerId = (int)ReadUInt( 14 );
            modelNumber = (int)ReadUInt( 15 );
            // The 5-bit field yields a one-character string, and its first character becomes the
            // version letter.
            versionLetter = ( char )( ( GetCalChr5( 5 ).ToCharArray() ).GetValue( 0 ) );
            versionNumber = (int)ReadUInt( 6 );
            // Twenty-four bits always fit in a uint, so this cast cannot truncate.
            serialNumber = ( uint )( ReadUInt( 24 ) );
        }

        /// <summary>
        /// This method is to read the hardware TEDS information.
        /// </summary>
        /// <remarks>This method is to be used for all TEDS data members.
        /// A call to the method will initiate communication between the hardware to read
        /// the hardware-based TEDS memory and update the appropriate TEDS data members.
        /// The method is a virtual method and will be called the first time when a call
        /// is made to any of the methods; ReadHardwareTEDS() of any of the TEDS class.
        /// </remarks>
        public virtual void ReadHardwareTeds()
        {
            // The driver writes the returned parameter size here; the TEDS payload length is
            // derived from it below.
            int cbInfoSize = 0;
            // The first byte carries the physical channel number into the driver, and the same
            // buffer then receives the TEDS bytes.
            byte[] pHwParamData = new byte[64];

            pHwParamData[0] = (byte)( channelInfo.PhysicalChannelNumber );
            HardwareParamInterop hwParamIop = new HardwareParamInterop( HW_PARAM_TYPE.HW_TEDS, ref pHwParamData, pHwParamData.Length, channelInfo.Subsystem.SubsystemType, channelInfo.Subsystem.Element );
            // Any driver error is reported as a TEDS error and the driver's own code is dropped.
            ErrorCode errorCode = NativeDriver.DeviceIoControl( channelInfo.Subsystem.Device.DriverHandle, DTOL_IRP_MN_READ_HW_PARAM, hwParamIop, ref cbInfoSize );
            if ( ErrorCode.NoError != errorCode )
            {
                throw new OlException( new OlError( ErrorCode.TedsError ) );
            }

            // Subtracts the header size from the returned size and expands each payload byte into
            // 8 bit-bytes; for example, 40 payload bytes give 320 entries.
            tedsBytes = new byte[( cbInfoSize - Marshal.SizeOf( typeof( HW_PARAM_INFO ) ) ) * 8];

            // tmp counts how many bytes have been skipped so far; each step shifts the data left
            // by that count.
            int tmp = 0;
            int bytePerSection = 32;
            for ( int i = 0; i + tmp < pHwParamData.Length; ++i )
            {
                // Skips one byte at i = 0 and again every 31 bytes, removing one leading byte from
                // each 32-byte section so the data bytes become contiguous.
                if ( i % ( bytePerSection - 1 ) == 0 )
                {
                    ++tmp;
                }
                // The skip count can grow inside the loop, so the bound is checked again before
                // the read.
                if ( i + tmp >= pHwParamData.Length )
                {
                    break;
                }
                pHwParamData[ i ] = pHwParamData[ i + tmp ];
            }

            // Expands least significant bit first: bit j of source byte i goes to index i*8+j,
            // which is the order the readers below rebuild values in.
            for ( int i = 0; i < tedsBytes.Length / 8; i++ )
            {
                for ( int j = 0; j < 8; j++ )
                {
                    tedsBytes[i * 8 + j] = (byte)( ( pHwParamData[ i ] >> j ) & 1 );
                }
            }

            // The reader is created over the bit array, so later reads take one bit per byte.
            memStream = new MemoryStream( tedsBytes );
            binReader = new BinaryReader( memStream );

            // Leaves the reader positioned right after the common fields, where the derived class
            // expects the template version.
            ReadCommonTedsFields();
        }

        /// <summary>
        /// Reads a virtual TEDS file.
        /// </summary>
        /// <param name="fileName">The virtual TEDS filename.</param>
        /// <remarks>This method is used by derived classes.</remarks>
        public virtual void ReadVirtualTeds( string fileName )
        {
            // The file is assumed to already store one byte per bit, the same layout built for
            // hardware reads.
            tedsFileStream = new FileStream( fileName, FileMode.Open, FileAccess.Read );
            binReader = new BinaryReader( tedsFileStream );
            // Skips a 40-bit header, 5 bytes in this layout, before the common fields; the value
            // itself is not kept.
            string templateVersionInfo = ReadString( 40 );
            ReadCommonTedsFields();
        }

        /// <summary>
        /// Retrieve the 5 bit character encoding field from the binary file.
        /// </summary>
        /// <param name="numBits">Number of bits.</param>
        /// <returns>5-bit character.</returns>
        /// <remarks>This method is for internal use only.</remarks>
        protected internal string GetCalChr5( int numBits )
        {
            // numBits should be a multiple of 5; every 5 bits form one character.
            char[] character;
            try
            {
                // ReadBytes returns fewer bytes at end of stream instead of throwing, so a short
                // field decodes from the bits that are present.
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                byte[] tmpBuf = new byte[numBits / 5];
                character = new char[numBits / 5];
                for ( int i = 0; i < tmpBuf.Length; ++i )
                {
                    // Bits are gathered least significant first; for example, bits 1,0,1,0,0 give
                    // the value 5.
                    for ( int j = 0; j < tmpRetArr.Length / tmpBuf.Length; ++j )
                    {
                        tmpBuf[i] |= (byte)( tmpRetArr[i * 5 + j] << j );
                    }
                    character[i] = ConversionHelpers.ByteToChar( tmpBuf[i] );
                }
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                // Any failure, including a null reader, is reported as a TEDS error with the
                // original message appended.
                olError.PrependDetail = StringTable.ReadString( 15737 ) + ex.Message;
                throw new OlException( olError );
            }
            return new string( character );
        }

        /// <summary>
        /// Gets the calendar date field.
        /// </summary>
        /// <param name="numBits">Number of bits.</param>
        /// <returns>The calendar date field.</returns>
        /// <remarks>This field is used in TEDS. It may be read from the TEDS binary file using the
        /// GetCalDate method or from the program memory using the ReadHardwareTEDS() method.
        /// </remarks>
        protected internal DateTime GetCalDate( int numBits ) //returns a DateTime variable.
        {
            DateTime dtReturn;
            uint tmpRetInt = 0;
            try
            {
                // The value counts days from 1 January 1998; for example, 16 bits reading 365 give
                // 1 January 1999.
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                for ( int i = 0; i != tmpRetArr.Length; ++i )
                {
                    // Bit i is OR'ed in at position i, least significant first; the same assembly
                    // is used by every reader below.
                    tmpRetInt |= ( uint)tmpRetArr[i] << i;
                }

                DateTime startDate = new DateTime( 1998, 1, 1 );
                dtReturn = startDate.AddDays( tmpRetInt );
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15762 ) + ex.Message;
                throw new OlException( olError );
            }
            return dtReturn;
        }

        /// <summary>
        /// Retrieves a floating point value of a data using conversion information defining the linear relationship between the normalized,
        /// unsigned, integer data and its equivalent using tolerance determined for linear conversion.
        /// </summary>
        /// <param name="numBits">The length of the data.</param>
        /// <param name="startValue">Define the start value to convert to the integer.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns></returns>
        /// <remarks>This field is used in TEDS. It may be read from the TEDS binary file using the
        /// GetConRes method or from the program memory using the ReadHardwareTEDS() method.
        /// </remarks>
        protected internal float GetConRes( int numBits, double startValue, double tolerance )
        {
            float fReturn;
            uint uiTemp = 0;

            try
            {
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                for ( int i = 0; i < tmpRetArr.Length; i++ )
                {
                    uiTemp |= ( uint)tmpRetArr[i] << i;
                }

                // Linear decoding: value = startValue + tolerance * raw; for example, with (-1,
                // 0.001) a raw value of 1500 gives 0.5.
                fReturn = ( float )( startValue + tolerance * uiTemp );
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15783 ) + ex.Message;
                throw new OlException( olError );
            }
            return fReturn;
        }

        /// <summary>
        /// Retrieves a floating point value of a data using conversion information defining the relative relationship between the normalized,
        /// unsigned, integer data and its equivalent using tolerance determined for linear conversion.
        /// </summary>
        /// <param name="numBits">The length of the data.</param>
        /// <param name="startValue">Define the start value to convert to the integer.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns></returns>
        /// <remarks>This field is used in TEDS. It may be read from the TEDS binary file using the
        /// GetConRelRes method or from the program memory using the ReadHardwareTEDS() method.
        /// </remarks>
        protected internal double GetConRelRes( int numBits, double startValue, double tolerance )
        {
            double dReturn;
            uint uiTemp = 0;

            try
            {
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                for ( int i = 0; i != tmpRetArr.Length; ++i )
                {
                    uiTemp |= ( uint)tmpRetArr[i] << i;
                }

                // Logarithmic decoding: value = startValue * (1 + 2*tolerance)^raw; for example,
                // with (1E-06, 0.146) a raw value of 10 gives about 1.8E-05.
                dReturn = startValue * Math.Pow( 1.0 + 2.0 * tolerance, uiTemp );
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15802 ) + ex.Message;
                throw new OlException( olError );
            }
            return dReturn;
        }

        /// <summary>
        /// Retrieves a floating point value.
        /// </summary>
        /// <returns>The retrieved value.</returns>
        /// <remarks>This method is for internal use only.</remarks>
        protected internal float GetSingle()
        {
            byte[] tmpRetByte = new byte[sizeof( float )];
            try
            {
                // Reads 32 bits and packs each group of 8 into a little-endian byte before
                // converting with BitConverter.
                byte[] tmpRetArr = binReader.ReadBytes( sizeof( float ) * 8 );

                for ( int i = 0; i < tmpRetByte.Length; i++ )
                {
                    tmpRetByte[i] = 0;
                    for ( int j = 0; j < tmpRetArr.Length / tmpRetByte.Length; ++j )
                    {
                        // The inner loop bound is 32 / 4 = 8, so it rebuilds one byte from its 8
                        // bits.
                        tmpRetByte[i] |= (byte)( tmpRetArr[i * 8 + j] << j );                        
                    }
                }
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15823 ) + ex.Message;
                throw new OlException( olError );
            }
            // The bytes are laid out least significant first, which BitConverter interprets
            // correctly only on little-endian platforms.
            return BitConverter.ToSingle( tmpRetByte, 0 );
        }

        /// <summary>
        /// Retrieves an unsigned integer value.
        /// </summary>
        /// <param name="numBits">The number of bits</param>
        /// <returns>The retrieved value.</returns>
        /// <remarks>This method is for internal use only.</remarks>
        [CLSCompliant( false )]
        protected internal uint ReadUInt( int numBits )
        {
            uint retValue = 0;
            try
            {
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                for ( int i = 0; i != tmpRetArr.Length; ++i )
                {
                    retValue |= ( uint)tmpRetArr[i] << i;
                }
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15842 ) + ex.Message;
                throw new OlException( olError );
            }
            return retValue;
        }

        /// <summary>
        /// Retrieves an integer value.
        /// </summary>
        /// <param name="numBits">The number of bits.</param>
        /// <returns>The retrieved value.</returns>
        /// <remarks>This method is for internal use only.</remarks>
        protected internal int ReadInt( int numBits )
        {
            int retValue = 0;
            try
            {
                // No sign extension is done: a 2-bit field gives 0 to 3, never a negative value.
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                for ( int i = 0; i != tmpRetArr.Length; ++i )
                {
                    retValue |= (int)tmpRetArr[i] << i;
                }
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15859 ) + ex.Message;
                throw new OlException( olError );
            }
            return retValue;
        }

        /// <summary>
        /// Retrieves a single character.
        /// </summary>
        /// <param name="numBits">The number of bits.</param>
        /// <returns>The retrieved character.</returns>
        /// <remarks>This method is for internal use only.</remarks>
        protected internal char ReadChar( int numBits )
        {
            char retValue = '\0';
            try
            {
                byte[] tmpRetArr = binReader.ReadBytes( numBits );
                for ( int i = 0; i != tmpRetArr.Length; ++i )
                {
                    // Each bit is shifted into place and OR'ed into the accumulated character,
                    // least significant first.
                    retValue |= ( char )( tmpRetArr[i] << i );
                }
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15874 ) + ex.Message;
                throw new OlException( olError );
            }
            return retValue;
        }

        /// <summary>
        /// Retrieves a string.
        /// </summary>
        /// <param name="numBits">The number of bits in the string.</param>
        /// <returns></returns>
        /// <remarks>This field is used in TEDS. It may be read from the TEDS binary file using the
        /// ReadString method or from the program memory using the ReadHardwareTEDS() method.
        /// </remarks>
        protected internal string ReadString( int numBits )
        {
            // Bits beyond a multiple of 8 are not read, so the stream position advances by nLength
            // * 8 only.
            int nLength = numBits / 8;
            char[] pItem = new char[nLength];

            try
            {
                for ( int i = 0; i < nLength; i++ )
                {
                    pItem[i] |= ReadChar( 8 );
                }
            }
            catch ( Exception ex )
            {
                OlError olError = new OlError( ErrorCode.TedsError );
                olError.PrependDetail = StringTable.ReadString( 15802 ) + ex.Message;
                throw new OlException( olError );
            }
            return new string( pItem );
        }
        #endregion
    }
}
