#region Using directives

using System;
using System.IO;
using Acquisition;
using OpenLayers.Base;
using OpenLayers.ZenreLia;

#endregion

namespace OpenLayers.Base
{
    /// <summary>
    /// Represents the Transducer Electronic Data Sheet (TEDS) for a physical bridge sensor.
    /// </summary>
    /// <remarks>
    /// Physical bridge sensors need to precisely know their own behavior to operate properly.
    /// To get this information the can read the TEDS saved in an EEPROM as part of the sensor.
    /// The TEDS of a physical bridge sensor contains for example the electrical signal type
    /// of the physical values the sensor may record. Represented by <see cref="ElectricalSignalType" />.
    /// <para>
    /// You can read the TEDS from hardware devices supporting IEEE1451.4 or presetted files.
    /// </para>
    /// <para>
    /// To read the TEDS, you must first call the appropriate read method.
    /// Afterwards if the TEDS signal type is supported by the ZenreLia
    /// you can use <see cref="SupportedChannelInfo" /> to acquire with the appropriate calibration.
    /// Holding this object you can add it to a subsystem and acquire with calibration.
    /// </para>
    /// </remarks>
    public class BridgeSensorTeds : TedsBase
    {	//variables for TEDS.
        #region Internal data

        internal int templateVersion;
        internal TedsTemplateId templateId;
        internal string unitsLabel;

        #endregion

        #region Private data

        private string physSignal;
        private float minPhys;
        private float maxPhys;
        private float minECal;
        private float maxECal;
        private PhysicalMeasurandUnits physMeasurand;
        private TedsBridgeType bridgeType;
        private double bridgeResistance;
        private double responseTime;
        private double minExcitationV;
        private double normalExcitationV;
        private double maxExcitationV;
        private DateTime calDate;
        private string calInitials;
        private uint calPeriod;
        private uint measID;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Internal constructor of the BridgeSensorTEDS.
        /// </summary>
        /// <param name="channelInfo">Information about the device and its physical channel the
        /// sensor is connected to.</param>
        internal BridgeSensorTeds( SupportedChannelInfo channelInfo )
            : base( channelInfo )
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the electrical signal type.
        /// </summary>
        /// <value>The electrical signal type.</value>
        /// <remarks>This field indicates the electrical signal type of the physical measurements
        /// of the transducer. All measurements are in Volts.
        /// </remarks>
        public string ElectricalSignalType
        {
            get { return physSignal; }
        }

        /// <summary>
        /// Gets the minimum physical value.
        /// </summary>
        /// <value>The min physical value.</value>
        /// <remarks>This field contains the minimum physical value measured by the transducer.</remarks>
        public float MinPhysicalValue
        {
            get { return minPhys; }
        }

        /// <summary>
        /// Gets the maximum physical value.
        /// </summary>
        /// <value>The max physical value.</value>
        /// <remarks>This field contains the maximum physical value measured by the transducer.</remarks>
        public float MaxPhysicalValue
        {
            get { return maxPhys; }
        }

        /// <summary>
        /// Gets the minimum electhe electrical value.
        /// </summary>
        /// <value>The min elecetrical value.</value>
        /// <remarks>This field contains the minimum electrical value that can be measured by the transducer.</remarks>
        public float MinElecticalValue
        {
            get { return minECal; }
        }

        /// <summary>
        /// Gets the maximum electrical value.
        /// </summary>
        /// <value>The max eletrical value.</value>
        /// <remarks>This field contains the maximum electrical value measured by the transducer.</remarks>
        public float MaxElecticalValue
        {
            get { return maxECal; }
        }

        /// <summary>
        /// Gets the physical measurend Unit.
        /// </summary>
        /// <value>The physical measurand.</value>
        /// <remarks>This field contains the pressure units used to express the physical measurands.</remarks>
        public PhysicalMeasurandUnits PhysicalMeasurand
        {
            get { return physMeasurand; }
        }

        /// <summary>
        /// Gets the Bridge type.
        /// </summary>
        /// <value>The type of the bridge.</value>
        /// <remarks>This field identifies the type of half, full, or quarter bridge transducer connected to the measurement system.</remarks>
        public TedsBridgeType BridgeType
        {
            get { return bridgeType; }
        }

        /// <summary>
        /// Gets the bridge resistance.
        /// </summary>
        /// <value>The bridge resistance.</value>
        /// <remarks>This field contains the Ohm resistance of the half, full, or quarter bridge contained inside the
        /// connected transducer.</remarks>
        public double BridgeResistance
        {
            get { return bridgeResistance; }
        }

        /// <summary>
        /// Gets the response Time.
        /// </summary>
        /// <value>The response time.</value>
        /// <remarks>This field contains the number of the seconds the transducer requires to produce a full scale
        /// signal in response to a step response in the measurand connected either through Hardware TEDS or Virtual TEDS.
        /// </remarks>
        public double ResponseTime
        {
            get { return responseTime; }
        }

        /// <summary>
        /// Gets the minimum excitation voltage.
        /// </summary>
        /// <value>The min excitation volatage.</value>
        /// <remarks>The field contains the minimum excitation voltage required by the sensor.</remarks>  
        public double MinimumExcitationVoltage
        {
            get { return minExcitationV; }
        }

        /// <summary>
        /// Gets the nominal excitation voltage.
        /// </summary>
        /// <value>The nominal excitation volatage.</value>
        /// <remarks>The field contains the nominal excitation voltage required by the sensor.</remarks>       
        public double NominalExcitationVoltage
        {
            get { return normalExcitationV; }
        }

        /// <summary>
        /// Gets the maximum excitation voltage.
        /// </summary>
        /// <value>The max excitation volatage.</value>
        /// <remarks>The field contains the maximum excitation voltage required by the sensor.</remarks>       
        public double MaximumExcitationVoltage
        {
            get { return maxExcitationV; }
        }

        /// <summary>
        /// Gets the calibration date.
        /// </summary>
        /// <value>The calibration date.</value>
        /// <remarks>This field contains the date of initial transducer calibration.</remarks>        
        public DateTime CalDate
        {
            get { return calDate; }
        }

        /// <summary>
        /// Gets the calibration initials.
        /// </summary>
        /// <value>The cal initials.</value>
        /// <remarks>This field contains the initials of the individual performing the initial calibration.</remarks>
        public string CalInitials
        {
            get { return calInitials; }
        }

        /// <summary>
        /// Gets the calibration period, in days.
        /// </summary>
        /// <value>The cal period.</value>
        /// <remarks>This field contains the number of days recommended between calibrations.</remarks>        
        [CLSCompliant( false )]
        public uint CalibrationPeriod
        {
            get { return calPeriod; }
        }

        /// <summary>
        /// Gets the measurement ID.
        /// </summary>
        /// <value>The meas ID.</value>
        /// <remarks>This field contains the last three digits of the ISO-9000 certificate number or any other
        /// identification deemed appropriate by the manufacturer.</remarks>        
        [CLSCompliant( false )]
        public uint MeasID
        {
            get { return measID; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Read the bridge sensor values from the virtual TEDS file.
        /// </summary>
        /// <param name="fileName">Path and name of the TEDS file.</param>
        /// <remarks>
        /// Read the TEDS from a virtual presetted file.
        /// </remarks>
        public override void ReadVirtualTeds( string fileName )
        {
            try
            {
                base.ReadVirtualTeds( fileName );

                // The template version and template ID follow directly after the common fields;
                // these reads must stay in this order.
                templateVersion = ReadInt( 2 );

                templateId = (TedsTemplateId)( (int)ReadUInt( 8 ) );
                // Any template other than BridgeSensors is rejected as NotSupported before its
                // properties are read.
                if ( templateId != TedsTemplateId.BridgeSensors )
                {
                    // The catch block below closes the stream again after this call.
                    CloseFileStream();
                    OlError olError = new OlError( ErrorCode.NotSupported );
                    olError.PrependDetail = templateId.ToString() + StringTable.ReadString( 15891 );
                    throw new OlException( olError );
                }
                ReadTedsProps();
            }
            catch ( OlException ex )
            {
                // A failed read clears the configured flag, even if an earlier read had succeeded.
                this.isTedsConfigured = false;
                CloseFileStream();
                OlError olError = new OlError( ex.ErrorCode );
                olError.Description = StringTable.ReadString( 15978 ) + ex.Message;
                throw new OlException( olError );
            }
            // The flag is set only after every template field has been decoded.
            this.isTedsConfigured = true;
            CloseFileStream();
        }

        /// <summary>
        /// Reads the hardware TEDS memory.
        /// </summary>
        /// <remarks>
        /// Reads the TEDS from a IEEE1451.4 suported hardware device (USB-1408HS-BRIDGE, USB-1208HS-BRIDGE).
        /// </remarks>
        public override void ReadHardwareTeds()
        {
            try
            {
                // The base read fills the bit stream and the common fields; it throws OlException
                // if the driver call fails.
                base.ReadHardwareTeds();

                templateVersion = ReadInt( 2 );

                templateId = (TedsTemplateId)( (int)ReadUInt( 8 ) );
                if ( templateId != TedsTemplateId.BridgeSensors )
                {
                    CloseMemoryStream();
                    OlError olError = new OlError( ErrorCode.NotSupported );
                    olError.PrependDetail = templateId.ToString() + StringTable.ReadString( 16013 );
                    throw new OlException( olError );
                }
                ReadTedsProps();
            }
            catch ( OlException ex )
            {
                this.isTedsConfigured = false;
                CloseMemoryStream();
                OlError olError = new OlError( ex.ErrorCode );
                olError.Description = StringTable.ReadString( 16090 ) + ex.Message;
                throw new OlException( olError );
            }
            this.isTedsConfigured = true;
            CloseMemoryStream();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Retrieve the TEDS properties and fill them into the teds var's.
        /// </summary>
        private void ReadTedsProps()
        {
            // The signal type and units label come from the string table rather than the stream,
            // so they consume no TEDS bits.
            physSignal = StringTable.ReadString( 16127 );

            physMeasurand = (PhysicalMeasurandUnits)( (int)ReadUInt( 6 ) );

            // Two raw 32-bit IEEE floats form the physical range.
            minPhys = GetSingle();
            maxPhys = GetSingle();

            // This 2-bit selector picks the encoding of the electrical range. A value of 3 matches
            // no case, so the fields keep their previous values while the stream stays at the bits
            // that follow.
            switch ( ReadInt( 2 ) )
            {
                case 0:
                    // 11-bit linear encoding: -1 + 0.001 * raw.
                    minECal = GetConRes( 11, -1, 0.001 );
                    maxECal = GetConRes( 11, -1, 0.001 );
                    break;

                case 1:
                    // 19-bit linear encoding: -0.00655 + 2.5E-08 * raw.
                    minECal = GetConRes( 19, -0.00655, 0.000000025 );
                    maxECal = GetConRes( 19, -0.00655, 0.000000025 );
                    break;

                case 2:	// IEEE 754 floating point
                    minECal = GetSingle();
                    maxECal = GetSingle();
                    break;
            }

            unitsLabel = StringTable.ReadString( 16154 );

            // Every following width and scale has to match the template layout, because the reader
            // is positional.
            bridgeType = (TedsBridgeType)( (int)ReadUInt( 2 ) );
            // Resistance = 1 + 0.1 * raw over 18 bits; for example, a raw value of 3499 gives
            // 350.9 ohm.
            bridgeResistance = GetConRes( 18, 1, 0.1 );
            responseTime = GetConRelRes( 6, 1E-06, 0.146 );
            // Nominal is read before minimum and maximum, and that order is positional.
            normalExcitationV = GetConRes( 9, 0.1, 0.1 );
            minExcitationV = GetConRes( 9, 0.1, 0.1 );
            maxExcitationV = GetConRes( 9, 0.1, 0.1 );

            // Calibration fields: 16-bit day count, three 5-bit initials, a 12-bit period in days,
            // and an 11-bit ID.
            calDate = GetCalDate( 16 );
            calInitials = GetCalChr5( 15 );
            calPeriod = ReadUInt( 12 );
            measID = ReadUInt( 11 );
        }

        #endregion
    }
}
