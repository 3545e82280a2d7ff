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
    /// Represents the Transducer Electronic Data Sheet (TEDS) for a physical strain gage sensor.
    /// </summary>
    public class StrainGageTeds : TedsBase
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
        private GageType gageType;
        private double gageFactor;
        private double transSens;
        private double zeroOffset;
        private double poisson;
        private double youngMod;
        private double gageArea;
        private TedsBridgeType bridgeType;
        private double gageRes;
        private double responseTime;
        private double normalExcitationV;
        private double maxExcitationV;
        private DateTime calDate;
        private string calInitials;
        private uint calPeriod;
        private uint measID;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Internal constructor of the StrainGageTEDS.
        /// </summary>
        /// <param name="channelInfo">Information about the device and its physical channel the
        /// sensor is connected to.</param>
        internal StrainGageTeds( SupportedChannelInfo channelInfo )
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
        /// <value>The max electrical value.</value>
        /// <remarks>This field contains the maximum electrical value measured by the transducer.</remarks>
        public float MaxElecticalValue
        {
            get { return maxECal; }
        }

        /// <summary>
        /// Gets the type of the gage.
        /// </summary>
        /// <value>The type of the gage.</value>
        /// <remarks>This field identifies the type of strain gage used to construct the transducer.</remarks>
        public GageType GageType
        {
            get { return gageType; }
        }

        /// <summary>
        /// Gets the gage factor.
        /// </summary>
        /// <value>The gage factor.</value>
        /// <remarks>This field contains the gage factor of the gage used to construct the transducer.</remarks>
        public double GageFactor
        {
            get { return gageFactor; }
        }

        /// <summary>
        /// Gets the transverse sensitivity.
        /// </summary>
        /// <value>The transverse sensitivity.</value>
        /// <remarks>This field contains the transverse sensitivity of the gage used to construct the transducer</remarks>
        public double TransverseSensitivity
        {
            get { return transSens; }
        }

        /// <summary>
        /// Gets the zero offset.
        /// </summary>
        /// <value>The zero offset.</value>
        /// <remarks>This field contains the coefficient to correct for zero errors due to doping in the transducer conditioning electronics.</remarks>
        public double ZeroOffset
        {
            get { return zeroOffset; }
        }

        /// <summary>
        /// Gets the poisson coefficient.
        /// </summary>
        /// <value>The poisson coefficient.</value>
        /// <remarks>This field contains the Poisson coefficient of the transducer substrate used in the construction of the transducer.</remarks>
        public double PoissonCoefficient
        {
            get { return poisson; }
        }

        /// <summary>
        /// Gets the young modulus.
        /// </summary>
        /// <value>The young modulus.</value>
        /// <remarks>This field contains the modulus of elasticity of the transducer substrate used in the construction of the transducer.</remarks>
        public double YoungModulus
        {
            get { return youngMod; }
        }

        /// <summary>
        /// Gets the gage area.
        /// </summary>
        /// <value>The gage area.</value>
        /// <remarks>This field contains the area of transducer in the direction perpendicular to the application of force.</remarks>
        public double GageArea
        {
            get { return gageArea; }
        }

        /// <summary>
        /// Gets the type of the bridge.
        /// </summary>
        /// <value>The type of the bridge.</value>
        /// <remarks>This field identifies the type of half, full, or quarter bridge transducer connected to the measurement system.</remarks>
        public TedsBridgeType BridgeType
        {
            get { return bridgeType; }
        }

        /// <summary>
        /// Gets the gage resistance.
        /// </summary>
        /// <value>The gage resistance.</value>
        /// <remarks>This field contains the Ohm resistance of the strain gage contained inside the connected transducer.</remarks>
        public double GageResistance
        {
            get { return gageRes; }
        }

        /// <summary>
        /// Gets the response time.
        /// </summary>
        /// <value>The response time.</value>
        /// <remarks>This field contains the number of the seconds the transducer requires to produce a full scale signal
        /// in response to a step response in the measurand connected either through Hardware TEDS or Virtual TEDS.
        /// </remarks>
        public double ResponseTime
        {
            get { return responseTime; }
        }

        /// <summary>
        /// Gets the nominal excitation voltage.
        /// </summary>
        /// <value>The nominal excitation voltage.</value>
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
        /// <remarks>This field contains the initials of the individual performing the initial calibration</remarks>
        public string CalInitials
        {
            get { return calInitials; }
        }

        /// <summary>
        /// Gets the calibration period.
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
        /// Read the TEDS of the physical strain gage sensor from a virtual TEDS file.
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

                // The template version and ID follow directly after the common fields; their order
                // is positional.
                templateVersion = ReadInt( 2 );

                templateId = (TedsTemplateId)( (int)ReadUInt( 8 ) );
                // Only the StrainGage template is decoded; any other ID fails with NotSupported.
                if ( templateId != TedsTemplateId.StrainGage )
                {
                    CloseFileStream();
                    OlError olError = new OlError( ErrorCode.NotSupported );
                    olError.PrependDetail = templateId.ToString() + StringTable.ReadString( 15891 );
                    throw new OlException( olError );
                }
                ReadTedsProps();
            }
            catch ( OlException ex )
            {
                this.isTedsConfigured = false;
                CloseFileStream();
                OlError olError = new OlError( ex.ErrorCode );
                olError.Description = StringTable.ReadString( 15978 ) + ex.Message;
                throw new OlException( olError );
            }
            // The configured flag is set only once all fields have been read.
            this.isTedsConfigured = true;
            CloseFileStream();
        }

        /// <summary>
        /// Reads the hardware TEDS memory.
        /// </summary>
        /// <remarks>
        /// Reads the TEDS from a IEEE1451.4 suported hardware device (USB-3101-TEDS).
        /// </remarks>
        public override void ReadHardwareTeds()
        {
            try
            {
                // The base read throws OlException on a driver error, and this catch then closes
                // any streams that exist.
                base.ReadHardwareTeds();

                templateVersion = ReadInt( 2 );

                templateId = (TedsTemplateId)( (int)ReadUInt( 8 ) );
                if ( templateId != TedsTemplateId.StrainGage )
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
            physSignal = StringTable.ReadString( 16127 );
            // Physical range, 14-bit linear: -0.4 + 5E-05 * raw; for example, a raw value of 8000
            // gives 0.
            minPhys = GetConRes( 14, -0.4, 0.00005 );
            maxPhys = GetConRes( 14, -0.4, 0.00005 );
            // Electrical range, 14-bit linear: -1 + 0.000125 * raw; for example, a raw value of
            // 8000 gives 0.
            minECal = GetConRes( 14, -1, 0.000125 );
            maxECal = GetConRes( 14, -1, 0.000125 );

            // The units label comes from the string table and reads no bits.
            unitsLabel = StringTable.ReadString( 16167 );
            gageType = (GageType)( (int)ReadUInt( 5 ) );
            // Gage factor decodes logarithmically: 1.5 * (1.000844)^raw over 13 bits.
            gageFactor = GetConRelRes( 13, 1.5, 0.000422 );
            transSens = GetConRes( 9, -0.05, 0.0002 );
            zeroOffset = GetConRes( 20, -0.05, 0.0000001 );
            poisson = GetConRes( 14, 0, 0.0001 );
            // Young's modulus steps in units of 1E+08; for example, a raw value of 2000 gives
            // 2E+11.
            youngMod = GetConRes( 14, 0, 0.1E+09 );
            gageArea = GetConRelRes( 7, 0.2, 0.04 );
            // Bridge type and the fields after it must keep this order and these widths to stay
            // aligned with the stream.
            bridgeType = (TedsBridgeType)( (int)ReadUInt( 2 ) );
            // Gage resistance = 50 * (1.000656)^raw over 13 bits.
            gageRes = GetConRelRes( 13, 50, 0.000328 );
            responseTime = GetConRelRes( 6, 1e-06, 0.146 );
            // Excitation fields here are 8 bits wide, unlike the 9-bit fields in the bridge-sensor
            // template, and there is no minimum excitation field.
            normalExcitationV = GetConRes( 8, 0.1, 0.1 );
            maxExcitationV = GetConRes( 8, 0.1, 0.1 );

            // Calibration fields use the same widths as the bridge-sensor template: 16, 15, 12 and
            // 11 bits.
            calDate = GetCalDate( 16 );
            calInitials = GetCalChr5( 15 );
            calPeriod = ReadUInt( 12 );
            measID = ReadUInt( 11 );
        }
        
        #endregion
    }
}
