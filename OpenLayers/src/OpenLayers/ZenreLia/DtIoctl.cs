/*
 * Builds the unmanaged request buffers exchanged with an OpenLayers device driver through I/O
 * control calls, and holds the request codes, driver message values and marshalled layouts those
 * buffers use. Each interop class derives from OlApiInterop and allocates an unmanaged block of
 * IoctlBufferSize bytes in its constructor. It writes the request into that block in ToKernel and
 * copies the reply back into the caller's objects in FromKernel. Most requests place a
 * type-specific payload 16 bytes in, after the common subsystem header. The device configuration,
 * hardware parameter and sensor list requests lay out their own variable-length blocks. The
 * unmanaged blocks are released only by finalizers.
 */
using System;
using System.Runtime.InteropServices;
using OpenLayers.Base;
using Acquisition;

namespace OpenLayers.ZenreLia
{
    /// <summary>
    /// The API wrapper for IO control calls to an OpenLayers device.
    /// </summary>
    class DtIoctl
    {
        // Driver Defines 
        internal const uint DTOL_IRP_MN_BUF_BASE = 0x900;
        internal const uint FILE_DEVICE_UNKNOWN = 0x00000022;
        internal const uint METHOD_BUFFERED = 0;
        internal const uint METHOD_OUT_DIRECT = 2;
        internal const uint FILE_ANY_ACCESS = 0;
        internal const uint MAX_LEGACY_PER_CHANNEL_FILTERS = 16;
        internal const uint NUM_SUBSYSTEM_TYPES = 6;
        /// <summary>
        /// Size of the unmanaged block DeviceConfigExInterop allocates, far larger than the 71
        /// bytes DEVICE_CFG_EX uses; bytes past the marshalled fields are left as AllocHGlobal
        /// returns them.
        /// </summary>
        internal const int OLDEVICECONFIGEX_SIZE = 4096;
        /// <summary>
        /// Request codes that identify each call. From DTOL_IRP_MN_READEVENTS (0x222408, which is
        /// 2237448) the values mostly rise in steps of 4, with some steps skipped, so each code
        /// here is distinct.
        /// </summary>
        public const uint DTOL_IRP_MN_READEVENTS = 0x222408;
        public const uint DTOL_IRP_MN_SETSINGLEVALUE   = 2237452U;
        public const uint DTOL_IRP_MN_GETSINGLEVALUE = 2237456U;
        public const uint DTOL_IRP_MN_CONFIG = 2237460U;
        public const uint DTOL_IRP_MN_START = 2237464U;
        public const uint DTOL_IRP_MN_STOP = 2237468U;
        public const uint DTOL_IRP_MN_PAUSE = 2237472U;
        public const uint DTOL_IRP_MN_CONTINUE = 2237476U;
        public const uint DTOL_IRP_MN_RESET = 2237480U;
        public const uint DTOL_IRP_MN_ABORT = 2237484U;
        public const uint DTOL_IRP_MN_PRESTART = 2237492U;
        public const uint DTOL_IRP_MN_SIMULSTART = 2237496U;
        public const uint DTOL_IRP_MN_WRITEREG = 2237500U;
        public const uint DTOL_IRP_MN_READREG = 2237504U;
        public const uint DTOL_IRP_MN_SET_HW_INFO = 2237508U;
        public const uint DTOL_IRP_MN_GET_HW_INFO = 2237512U;
        public const uint DTOL_IRP_MN_PEND_DRIVER_EVENT_HOOK = 2237516U;
        public const uint DTOL_IRP_MN_FLUSHINPROCESS = 2237522U;
        public const uint DTOL_IRP_MN_WAIT_FOR_COMPLETE = 2237524U;
        public const uint DTOL_IRP_MN_COMM_IOCTL = 2237528U;
        public const uint DTOL_IRP_MN_READBUF_IOCTL = 2237532U;
        public const uint DTOL_IRP_MN_WRITEBUF_IOCTL = 2237536U;
        public const uint DTOL_IRP_MN_WRITE_CAL_POT = 2237540U;
        public const uint DTOL_IRP_MN_READ_CAL_POT = 2237544U;
        public const uint DTOL_IRP_MN_GETSINGLEVALUES = 2237548U;
        public const uint DTOL_IRP_MN_IEPECONFIG = 2237552U;
        public const uint DTOL_IRP_MN_GETSINGLEFLOAT = 2237556U;
        public const uint DTOL_IRP_MN_GETSINGLEFLOATS = 2237560U;
        public const uint DTOL_IRP_MN_GETCJCVOLTAGE = 2237564U;
        public const uint DTOL_IRP_MN_GETCJCVOLTAGES = 2237568U;
        public const uint DTOL_IRP_MN_CONFIG_THERMCOUPLES = 2237572U;
        public const uint DTOL_IRP_MN_SETSINGLEVALUES = 2237576U;
        public const uint DTOL_IRP_MN_AUTO_CALIBRATE = 2237580U;
        public const uint DTOL_IRP_MN_READ_HW_PARAM = 2237592U;
        public const uint DTOL_IRP_MN_WRITE_HW_PARAM = 2237596U;
        public const uint DTOL_IRP_MN_MUTE = 2237600U;
        public const uint DTOL_IRP_MN_UNMUTE = 2237604U;
        /// <summary>
        /// Matches the 71 bytes DEVICE_CFG_EX marshals to with Pack=1: four 4-byte fields (16), a
        /// UInt16 (18), a double (26), an int (30), two UInt16 (34), a double (42), an int (46), a
        /// double (54), a UInt32 (58), a one-byte bool (59) and three ints (71).
        /// </summary>
        internal const int UsedConfigExBytes = 71;
        /// <summary>
        /// Length of ThermTypes; it sets both the SizeConst of the inline array and the count of
        /// values ThermocoupleConfigInterop.ToKernel writes, so the managed array must have at
        /// least 96 items.
        /// </summary>
        private const int MaxNumThermocouples = 96;

        // Driver Messages
        private const uint DATA_READY = 0;
        /// <summary>
        /// Error messages carry the high bit 0x80000000; the notifications that follow are small
        /// positive values, and DT_INVALID marks a message slot that holds no message, as
        /// DriverMessageInterop.ResetMessage writes it.
        /// </summary>
        internal const uint DT_DATA_OVERRUN      = 0x80000001;
        internal const uint DT_DATA_UNDERRUN     = 0x80000002;
        internal const uint DT_GENERAL_FAILURE   = 0x80000003;
        internal const uint DT_TRIGGER_ERROR     = 0x80000004;
        internal const uint ZENRELIA_REMOVAL          = 0x00000003;
        internal const uint DT_PRE_TRIGGER_DATA_DONE   = 0x00000004;
        internal const uint DT_EVENT_DONE              = 0x00000005;
        internal const uint DT_BUFFER_REUSED           = 0x00000006;
        internal const uint DT_EVENT_DONE_WITH_DATA    = 0x00000007;
        internal const uint DT_IO_COMPLETE             = 0x00000008;
        internal const uint DT_MESSAGE_RCVD            = 0x00000009;
        internal const uint DT_START_TRIGGER_DETECTED  = 0x0000000B;
        internal const uint DT_STOP_TRIGGER_DETECTED   = 0x0000000C;
        internal const uint DT_INVALID = 0xdead;

        /// <summary>
        /// Message numbers built as offsets from DRV_USER, for example OLDRV_START = 0x4000 + 104 =
        /// 16488 and OLDRV_GETSINGLEVALUES = 0x4000 + 118 = 16502.
        /// </summary>
        internal const int DRV_USER = 0x4000;
        internal const int OLDRV_START = (DRV_USER + 104);
        internal const int OLDRV_STOP = (DRV_USER + 105);
        internal const int OLDRV_PAUSE = (DRV_USER + 106);
        internal const int OLDRV_CONTINUE = (DRV_USER + 107);
        internal const int OLDRV_RESET = (DRV_USER + 108);
        internal const int OLDRV_ABORT = (DRV_USER + 109);
        internal const int OLDRV_PRESTART = (DRV_USER + 111);
        internal const int OLDRV_DEALLOCATE = (DRV_USER + 114);
        internal const int OLDRV_FLUSHINPROCESS = (DRV_USER + 115);
        internal const int OLDRV_WRITEREG = (DRV_USER + 116);
        internal const int OLDRV_READREG = (DRV_USER + 117);
        internal const int OLDRV_GETSINGLEVALUES = (DRV_USER + 118);

        /// <summary>
        /// Names indexed by device type number: index 2 gives "USB-1608G" and index 6 gives
        /// "USB-2405"; indexes 4 and 5 hold "Unknown" so that later entries keep their positions.
        /// </summary>
        public static string[] devStrings = {		// These must match the order within StmType in dtolctl.h
    		"USB-1408FS",
    		"USB-1608FS",
    		"USB-1608G",
    		"USB-1608HS",
    		"Unknown",
    		"Unknown",
            "USB-2405" };

        /// <summary>
        /// Payload written 16 bytes into a ReadEventsInterop buffer; after FromKernel, eventCount
        /// holds what the driver wrote there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class READ_EVENTS_INFO
        {
            public UInt32 eventCount;
        };

        /// <summary>
        /// Payload for a single-channel integer request, placed 16 bytes into a SingleValueInterop
        /// buffer; Channel and Value are marshalled as 4-byte integers and bAutoRange as a single
        /// byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SINGLE_VALUE_INFO
        {
            [MarshalAs(UnmanagedType.I4)]
            internal UInt32 Channel;    // unsigned long
            [MarshalAs(UnmanagedType.I4)]
            internal Int32 Value;      // long
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue Gain;
            [MarshalAs(UnmanagedType.I1)]
            internal bool bAutoRange;
        };

        /// <summary>
        /// Header of a multi-channel value request: Gain sits at buffer offset 16, and the buffer
        /// carries the channel values inline from offset 24, where the Values field falls, rather
        /// than behind the pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SINGLE_VALUES_INFO
        {
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue Gain;
            internal IntPtr Values;
        };

        /// <summary>
        /// Payload for a single-channel floating-point request, placed 16 bytes into a
        /// SingleFloatInterop buffer; Value is a 4-byte float.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SINGLE_FLOAT_INFO 
        {
            [MarshalAs(UnmanagedType.I4)]
            internal UInt32 Channel;
            [MarshalAs(UnmanagedType.R4)]
            internal float Value;
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue Gain;
        };

        /// <summary>
        /// Float counterpart of SINGLE_VALUES_INFO: SingleFloatsInterop reads the returned floats
        /// inline from buffer offset 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SINGLE_FLOATS_INFO
        {
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue Gain;
            internal IntPtr Values;
        };

        /// <summary>
        /// Extended configuration that DeviceConfigExInterop marshals into its own 4096-byte block;
        /// Pack=1 leaves no padding, so doubles fall at unaligned offsets such as 18 and the whole
        /// struct takes 71 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        internal class DEVICE_CFG_EX
        {
            internal int SynchronizationMode;     /* this tells us if this device is master, slave or stand_alone,slave, master_24 or master_32 */
            internal int FilterType;  /* future expansion. Set to FILTERTYPE_LEGACY for now. */
            internal UInt32 supportLevel;  // Inbound and normally unused at this time.  Sometimes used when legacy apps from Windows XP latest SDK are run under Windows XP.
            internal int flags;    //bit 0 not used  bit 1 means at Config Time, we wish to force a recalibration.
            [MarshalAs(UnmanagedType.I2)]
            internal UInt16 startTrigThresholdTriggerSource; /* threshold trigger source */
            [MarshalAs(UnmanagedType.R8)]
            internal double startTrigLevel;                         /* threshold voltage. Either 0.0F or some real voltage. */
            internal int startTrigPostTriggerScanCount;   /* Post Trigger scan count */
            [MarshalAs(UnmanagedType.I2)]
            internal UInt16 stopTriggerTriggerType;                /* stop trigger type */
            [MarshalAs(UnmanagedType.I2)]
            internal UInt16 stopTrigThresholdTriggerSource;       /* threshold trigger source */
            [MarshalAs(UnmanagedType.R8)]
            internal double stoptTrigLevel;                             /* stop threshold voltage. Either 0.0F or some real voltage. */
            internal int stopTrigPostTriggerScanCount;     /* stop Post Trigger scan count. */
            [MarshalAs(UnmanagedType.R8)]
            internal double excitationVoltageValue;
            internal UInt32 excitationVoltageSource;
            [MarshalAs(UnmanagedType.I1)]
            internal bool multiRecordAcquisitionEnabled;
            internal int numRecordsToAcquire;
            internal int triggerDelayInSamples;
            internal int retriggerDelayInSamples;
        };

        /// <summary>
        /// Main configuration block written at offset 0 of a DeviceConfigInterop buffer, with the
        /// channel entries following it; its first four fields occupy the same places as the
        /// OLWDM_API header, so base.FromKernel reads them back as ssType, ssElement, ssState and
        /// ssErrStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class DEVICE_CFG
        {
            /* Common config/return info. */
	        internal SubsystemType    ssType;
	        internal int      ssElement;
	        internal SubsystemBase.States     ssState;
	        internal int      ssErrStatus;

            /* Subsystem specific info. */
            [MarshalAs(UnmanagedType.I1)]
            internal bool		bUseDma;
            [MarshalAs(UnmanagedType.I1)]
            internal bool		bGapFree;
            [MarshalAs(UnmanagedType.I1)]
            internal bool		bTrigScan;		// AI and DI
            [MarshalAs(UnmanagedType.I1)]
            internal bool		bSynchDio;
            internal ushort		usChannelListSize;
            internal ushort		usNumChannels;
            internal ushort		usChannelType;		// AI
            internal ushort		usEncoding;			//AI
            internal ushort		usResolution;
            internal ushort		usWrap;
            internal ushort		usDataFlow;
            internal ushort		usClockSource;		// AI and DI
            internal ushort		usClockFreqMode;

            internal UInt32		ulBase;
            internal UInt32		ulExternClockDivider;

            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyField		ulClockFrequency;	// AI and DI
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liClockFrequency;	// AI and DI
            internal ushort		usTrigger;			// AI and DI
            internal ushort		usRetriggerMode;	// AI and DO (not currently used for DO)
            internal ushort		usRetriggerFreqMode; // AI and DO (not currently used for DO)
            internal ushort		usPreTrigger;		// AI and DI
            internal ushort		usCount;			// AI and DO (used for DO but not DI)
            internal ushort		usRetrigger;		// AI and DO (used for DO but not DI)
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyField		ulRetriggerFrequency;  // AI and DO (not currently used for DO)
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liRetriggerFrequency;  // AI and DO (not currently used for DO)

            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liRangeMin1;
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liRangeMin2;
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liRangeMax1;
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liRangeMax2;

            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liFilter1;			// AI
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue		liFilter2;			// AI
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FilterValue		liFilter;			// AI

            internal ushort twoByteFiller;   //this is needed for unmanaged layout.  The previous Range member is 8 byte aligned.
            internal ushort ClockPreScale;  // CPIO
           [MarshalAs(UnmanagedType.I1)]
            internal bool ALeadsB;      // CPIO

            [MarshalAs(UnmanagedType.I1)]
            internal bool X4Scaling;    // ACUL scaling ?  we don't want to break old config struct
            internal ushort IndexMode;      // ACUL scaling ?

            internal ushort		usGateType;			// CTMR
            internal ushort		usPulseType;		// CTMR
            internal ushort		usPulseWidth;		// CTMR
            internal ushort		usCounterMode;		// CTMR
            internal ushort		usEventSource;		// CTMR
            internal ushort		usCascadeMode;		// CTMR
            internal System.IntPtr		        hMfWndNotify;

            [MarshalAs(UnmanagedType.R8)]
            internal double		dfCount_Duration;	// ACTR
            internal UInt32		uiResolution;		// ACTR
            [MarshalAs(UnmanagedType.I1)]
            internal bool bSpecialVpiConfigMode;
            internal UInt32 DdContext;
            internal ushort usStartEdge; // code over kill, the only place we set these values doesn't have access to hardware ability
            internal ushort usStopEdge;
            /// <summary>
            /// Set by DeviceConfigInterop's constructor to the unmanaged block holding
            /// DEVICE_CFG_EX, so the extended configuration travels by pointer;
            /// DeviceConfigInterop.FromKernel follows it to refresh the caller's DEVICE_CFG_EX.
            /// </summary>
            internal System.IntPtr pDeviceConfigEx;
            internal UInt32 Reserved3;
        };

        /// <summary>
        /// Payload for register requests, placed 16 bytes into a RegisterInterop buffer; FromKernel
        /// copies the returned values back into the same object.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class REGISTER_INFO
        {
            internal UInt32 ulOffset;
            internal UInt32 ulData;
            internal UInt32 ulSize;
        };

        /// <summary>
        /// Payload for calibration potentiometer requests, placed 16 bytes into a CalPotInfoInterop
        /// buffer and updated in place on the way back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class CAL_POT_INFO
        {
            internal UInt32 ulChipNum;
            internal UInt32 ulPotNum;
            internal UInt32 ulRegNum;
            internal UInt32 ulData;
        };

        /// <summary>
        /// Common subsystem header on its own; a new instance starts with ssState set to
        /// Initialized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class CommonSubsystemInfo
        {
            /* Common config/return info. */
            internal SubsystemType ssType;
            internal int ssElement;
            internal SubsystemBase.States ssState = SubsystemBase.States.Initialized;
            internal int ssErrStatus;
        };

        /// <summary>
        /// Temperature sensor configuration sent by ThermocoupleConfigInterop. The fixed part ends
        /// with one inline SensorConfigEntry, and the block handed to the driver holds
        /// numsensorConfigEntries entries starting at that field, so that count sets how many
        /// entries are written and read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class TemperatureSensorConfigInfo
        {
            /* Common config/return info. */
            internal SubsystemType ssType;
            internal int ssElement;
            internal SubsystemBase.States ssState; /* WaitingForDriver returned for synchronous IOCTL call. States.Completed returned for asynchronous IOCTL call. */
            internal int ssErrStatus;
            internal bool ReturnCjcVoltageInStream;
            internal int ConfigHasChanged;
            internal int DoRead;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxNumThermocouples)]
            internal int[] ThermTypes = new int[96];
            private bool bWriteInfoToEPROM;
            /// <summary>
            /// Number of sensor entries; it sizes the ThermocoupleConfigInterop buffer, so it must
            /// be set before that interop is constructed.
            /// </summary>
            internal Int32 numsensorConfigEntries;
            internal int padding;
            /// <summary>
            /// Must hold at least numsensorConfigEntries items before ThermocoupleConfigInterop
            /// runs, because ToKernel and FromKernel index it up to that count; FromKernel fills
            /// the existing entry objects in place, so each slot must be non-null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
            internal SensorConfigEntry[] sensorConfigEntryList = new SensorConfigEntry[1];
        }
        /// <summary>
        /// Managed form of the IEPE configuration request: iepeConfig holds numEntries entries,
        /// which IepeConfigInterop copies out one by one in the layout of UnManagedIepeConfiglist.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class IepeConfiglist
        {
            /* Common config/return info. */
            internal SubsystemType ssType;
            internal int ssElement;
            internal SubsystemBase.States ssState; /* WaitingForDriver returned for synchronous IOCTL call. States.Completed returned for asynchronous IOCTL call. */
            internal int ssErrStatus;
            internal int numEntries;
            /// <summary>
            /// Must hold at least numEntries items, which IepeConfigInterop.ToKernel writes in
            /// order.
            /// </summary>
            internal IepeConfigEntry[] iepeConfig;
        }
        /// <summary>
        /// Wraps the unmanaged structure in order to read/write the iepeConfig array inside unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class UnManagedIepeConfiglist
        {
            /* Common config/return info. */
            internal SubsystemType ssType;
            internal int ssElement;
            internal SubsystemBase.States ssState; /* WaitingForDriver returned for synchronous IOCTL call. States.Completed returned for asynchronous IOCTL call. */
            internal int ssErrStatus;
            internal int numEntries;
            /// <summary>
            /// Slot where the first entry lies in unmanaged memory; IepeConfigInterop writes
            /// further entries directly after it.
            /// </summary>
            internal IepeConfigEntry iepeConfig;
        }
        /// <summary>
        /// One IEPE channel setting: coupling, current source and current value, followed by ten
        /// 4-byte spare fields that reserve 40 bytes in the layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class IepeConfigEntry
        {
            internal CouplingType CouplingType;
            internal ExcitationCurrentSource CurrentSource;
            [MarshalAs(UnmanagedType.R8)]
            internal double CurrentVal;
            internal Int32 spare0;   // If you extend this class, remember to change the IepeConfiglist class as well to handle the array in unmanaged format.
            internal Int32 spare1;
            internal Int32 spare2;
            internal Int32 spare3;
            internal Int32 spare4;
            internal Int32 spare5;
            internal Int32 spare6;
            internal Int32 spare7;
            internal Int32 spare8;
            internal Int32 spare9;
        }
        /// <summary>
        /// One temperature sensor entry, laid out as four 4-byte enum values followed by five
        /// doubles; ThermocoupleConfigInterop steps through the inline list by the marshalled size
        /// of this type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal class SensorConfigEntry
        {
            [MarshalAs(UnmanagedType.I4)]
            internal IOType ioType;
            [MarshalAs(UnmanagedType.I4)]
            internal RTDType rtdType;
            [MarshalAs(UnmanagedType.I4)]
            internal SensorWiringConfiguration sensorWiringConfiguration;
            [MarshalAs(UnmanagedType.I4)]
            internal ExcitationCurrentSource CurrentSource;
            [MarshalAs(UnmanagedType.R8)]
            internal double CurrentVal;
            [MarshalAs(UnmanagedType.R8)]
            internal double CoefficientA;
            [MarshalAs(UnmanagedType.R8)]
            internal double CoefficientB;
            [MarshalAs(UnmanagedType.R8)]
            internal double CoefficientC;
            [MarshalAs(UnmanagedType.R8)]
            internal double NominalResistance;
        }
        /// <summary>
        /// Channel list entry; DeviceConfigInterop writes each one into a 24-byte slot with a fixed
        /// stride, whatever the marshalled size of this struct.
        /// </summary>
        internal struct CHANNEL_ENTRY_INFO
        {
            internal Int16 usChannelNumber;
            [MarshalAs(UnmanagedType.Struct)]
            internal ValueConverter.FrequencyValue liGain;
            [MarshalAs(UnmanagedType.I1)]
            internal bool bInhibit;
            internal UInt16 usSynchDioValue;
        }

        /// <summary>
        /// Message code and data found 16 bytes into a DriverMessageInterop buffer; ulDriverMessage
        /// takes the DT_ values above.
        /// </summary>
        internal struct DRIVER_MESSAGE_INFO
        {
            internal UInt32 ulDriverMessage;
            internal UInt32 ulDriverMessageData;
        }

        /// <summary>
        /// Base for every request buffer. It holds a managed copy of the common header (olApiUser)
        /// and a pointer to the unmanaged block (olApiKernel); subclasses allocate that block and
        /// set mIoctlBufferSize in their constructors, while the finalizer here frees it. The
        /// default ToKernel and FromKernel copy only the header at offset 0.
        /// </summary>
        internal abstract class OlApiInterop
        {
            /// <summary>
            /// Common header at the start of most request buffers: subsystem type, element number,
            /// state and error status, in this order.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class OLWDM_API
            {
                public SubsystemType ssType;
                public int ssElement;
                public SubsystemBase.States ssState;
                public int ssErrStatus;
            }

            protected OLWDM_API olApiUser;
            protected IntPtr olApiKernel;
            /// <summary>
            /// Fixed buffer size for header-plus-payload requests: 352 bytes when pointers are 8
            /// bytes wide and 336 when they are 4.
            /// </summary>
            protected int OLWDM_SIZE;
            protected int mIoctlBufferSize;
            /// <summary>
            /// Only prepares the header object and the size; olApiKernel stays zero until a
            /// subclass constructor allocates the block.
            /// </summary>
            public OlApiInterop()
            {
                olApiUser = new OLWDM_API();
                OLWDM_SIZE = (IntPtr.Size == 8) ? 352 : 336;
            }
            /// <summary>
            /// Releases the block a subclass allocated; subclass finalizers that free other memory
            /// run before this one.
            /// </summary>
            ~OlApiInterop()
            {
                Marshal.FreeHGlobal(olApiKernel);
            }
            /// <summary>
            /// Writes the header into the first bytes of the block; most overrides start the same
            /// way and then add their payload.
            /// </summary>
            internal virtual void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, olApiKernel, false);
            }
            /// <summary>
            /// Replaces olApiUser with a new object read from the start of the block, so a header
            /// reference taken earlier through OlApiUser does not show the reply.
            /// </summary>
            internal virtual void FromKernel()
            {
                olApiUser = (OLWDM_API)(Marshal.PtrToStructure(olApiKernel, typeof(OLWDM_API)));
            }
            public OLWDM_API OlApiUser
            {
                get { return olApiUser; }
            }

            public IntPtr OlApiKernel
            {
                   get { return olApiKernel; }
            }
            public SubsystemType ssType
            {
                get { return olApiUser.ssType; }
                set { olApiUser.ssType = value; }
            }
            public int ssElement
            {
                get { return olApiUser.ssElement; }
                set { olApiUser.ssElement = value; }
            }

            public SubsystemBase.States ssState
            {
                get { return olApiUser.ssState; }
                set { olApiUser.ssState = value; }
            }
            public int ssErrStatus
            {
                get { return olApiUser.ssErrStatus; }
                set { olApiUser.ssErrStatus = value; }
            }

            /// <summary>
            /// Length of the block at OlApiKernel, as the subclass sized it.
            /// </summary>
            public int IoctlBufferSize
            {
                get { return mIoctlBufferSize; }
            }
        };

        /// <summary>
        /// Buffer for collecting a driver message: the header is followed at offset 16 by a
        /// DRIVER_MESSAGE_INFO read or written through driverMessageInfo.
        /// </summary>
        internal class DriverMessageInterop: OlApiInterop
        {
            /// <summary>
            /// Last message written by ResetMessage or read by the getter.
            /// </summary>
            DRIVER_MESSAGE_INFO dmiUser = new DRIVER_MESSAGE_INFO();
            public DriverMessageInterop()
            {
                mIoctlBufferSize = OLWDM_SIZE;
                olApiKernel = Marshal.AllocHGlobal(mIoctlBufferSize);
            }
            /// <summary>
            /// Puts DT_INVALID and zero data into the message slot, so reading driverMessageInfo
            /// returns DT_INVALID until the slot is written again.
            /// </summary>
            public void ResetMessage()
            {
                dmiUser.ulDriverMessage = DT_INVALID;
                dmiUser.ulDriverMessageData = 0;
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(dmiUser, pnt, false);
            }

            /// <summary>
            /// Each get reads the slot afresh from unmanaged memory; set writes straight into it
            /// and leaves the cached dmiUser unchanged.
            /// </summary>
            public DRIVER_MESSAGE_INFO driverMessageInfo
            {
                get
                {
                    IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                    dmiUser = (DRIVER_MESSAGE_INFO)(Marshal.PtrToStructure(pnt, typeof(DRIVER_MESSAGE_INFO)));
                    return dmiUser;
                }
                set
                {
                    IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                    Marshal.StructureToPtr(value, pnt, false);
                }
            }
        };

        /// <summary>
        /// Selects which hardware parameter a HardwareParamInterop request carries.
        /// </summary>
        public enum HW_PARAM_TYPE : int
        {
            HW_COUPLING = 0,
            HW_CURRENT_SOURCE = 1,
            HW_POWER_SOURCE = 2,
            HW_STATE = 3,
            HW_STRAIN_GAGE = 4,
            HW_TEDS = 5,
            HW_CJC_CAL_OFFSET = 6,
            HW_INPUT_TERMINATION = 7,
            HW_TIMESTAMPS = 8
        }

        /// <summary>
        /// Fixed part of a hardware parameter request: five 4-byte fields, 20 bytes in all, with
        /// the parameter data placed after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct HW_PARAM_INFO
        {
            [MarshalAs(UnmanagedType.U4)] internal SubsystemType ssType;
            [MarshalAs(UnmanagedType.U4)] internal int ssElement;
            [MarshalAs(UnmanagedType.U4)] internal HW_PARAM_TYPE hwParam;
            [MarshalAs(UnmanagedType.U4)] internal UInt32 ulDataByteCount;
            [MarshalAs(UnmanagedType.U4)] internal UInt32 unused; // for data alignment 
        }

        /// <summary>
        /// Request that carries a hardware parameter as raw bytes after HW_PARAM_INFO. The caller's
        /// array is kept by reference, so its length fixes the data size and FromKernel writes the
        /// reply into it.
        /// </summary>
        internal class HardwareParamInterop : OlApiInterop
        {
            HW_PARAM_INFO mHwParam;
            int mReadCount;
            int mByteCount;
            HW_PARAM_TYPE mType;
            byte[] mData;

            /// <summary>
            /// Targets analog input element 0; the other constructor names the subsystem and
            /// element. hwpReadCount only decides whether FromKernel copies data back.
            /// </summary>
            public HardwareParamInterop(HW_PARAM_TYPE hwpType, ref byte[] hwpBuffer, int hwpReadCount)
            {
                mReadCount = hwpReadCount;
                mByteCount = hwpBuffer.Length;
                mType = hwpType;
                mData = hwpBuffer; // byte[]
                mHwParam.ssType = SubsystemType.AnalogInput;
                mHwParam.ssElement = 0;
                // Sized as the 20-byte header plus the data, e.g. 20 + 8 = 28 bytes for an 8-byte
                // array.
                mIoctlBufferSize = Marshal.SizeOf(mHwParam) + mByteCount;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            public HardwareParamInterop(HW_PARAM_TYPE hwpType, ref byte[] hwpBuffer, int hwpReadCount, SubsystemType ssType, int ssElement)
            {
                mReadCount = hwpReadCount;
                mByteCount = hwpBuffer.Length;
                mType = hwpType;
                mData = hwpBuffer; // byte[]
                mHwParam.ssType = ssType;
                mHwParam.ssElement = ssElement;
                mIoctlBufferSize = Marshal.SizeOf(mHwParam) + mByteCount;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            /// <summary>
            /// Fills in the parameter type and byte count from the constructor's values, writes the
            /// header, then copies the data bytes.
            /// </summary>
            internal override void ToKernel()
            {
                mHwParam.hwParam = mType;
                mHwParam.ulDataByteCount = (UInt32)mByteCount;
                Marshal.StructureToPtr(mHwParam, olApiKernel, false);
                // The data starts at the unused field rather than after it: 20 − 4 = 16 bytes in,
                // so an 8-byte array fills bytes 16 to 23 and the unused field is overwritten.
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, Marshal.SizeOf(mHwParam) - Marshal.SizeOf(mHwParam.unused));
                Marshal.Copy(mData, 0, pnt, mByteCount);
            }

            /// <summary>
            /// Copies mByteCount bytes from the start of the block into the caller's array, and
            /// only when the constructor got a read count above zero; with zero the array keeps
            /// what ToKernel sent.
            /// </summary>
            internal override void FromKernel()
            {
                if (mReadCount > 0)
                {
                    Marshal.Copy(olApiKernel, mData, 0, mByteCount);
                }
            }
        };

        /// <summary>
        /// Board information exchanged 16 bytes into a HardwareInfoInterop buffer;
        /// DriverSpecificInfo is an inline block of 32 UInt32 values, 128 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal struct HARDWARE_INFO
        {  
            public DTBUS_TYPE DtBusType;               // bus number - as PCI or ISA. Set by driver.
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 VendorId;                  // PCI vendor ID: PCI_VID. Set by driver to appropriate value.
            [MarshalAs(UnmanagedType.U2)] 
            public UInt16 DeviceId;                  // PCI device ID: PCI_DID. Set by driver to appropriate value.
            [MarshalAs(UnmanagedType.U2)] 
            public UInt16 ProductId;                 // Product ID, set by driver based on PnP query of product ID.
            [MarshalAs(UnmanagedType.U4)] 
            public UInt32 SerialNumber;              // Serial number - for cPCI boards, slot number is used. Set by driver.
            [MarshalAs(UnmanagedType.U4)] 
            public UInt32 Reserved;                  // Word to maintain structure alignment.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=32)]
            public UInt32[] DriverSpecificInfo;      // User space variable - usually for storing the user driver's new device number.
        };

        /// <summary>
        /// Bus kinds stored in HARDWARE_INFO.DtBusType, numbered 0 to 3 in the order listed.
        /// </summary>
        internal enum DTBUS_TYPE : int { DTUSB_BUS, DTPCI_BUS, DTPCMCIA_BUS, DTISA_BUS };

        /// <summary>
        /// Board-level requests sent on the board handle; they share the element request codes.
        /// </summary>
        internal enum CBO_COMMAND_CODE : uint
        {
            CBO_SET_BOARD_INFO = DTOL_IRP_MN_SET_HW_INFO,
            CBO_GET_BOARD_INFO = DTOL_IRP_MN_GET_HW_INFO,
            CBO_WRITE_REGISTER = DTOL_IRP_MN_WRITEREG,
            CBO_READ_REGISTER = DTOL_IRP_MN_READREG,
            CBO_WRITE_CAL_POT = DTOL_IRP_MN_WRITE_CAL_POT,
            CBO_READ_CAL_POT = DTOL_IRP_MN_READ_CAL_POT,
            CBO_GET_HARDWARE_PARAM = DTOL_IRP_MN_READ_HW_PARAM,
            CBO_SET_HARDWARE_PARAM = DTOL_IRP_MN_WRITE_HW_PARAM
        }

        /// <summary>
        /// Single retrigger mode, with value 0.
        /// </summary>
        internal enum RETRIG_MODE : ushort { RETRIG_IMMEDIATE }

        /// <summary>
        /// Board information request; HARDWARE_INFO is a struct, so the constructor copies the
        /// caller's value and the reply is available only through HardwareInfo after FromKernel.
        /// </summary>
        internal class HardwareInfoInterop : OlApiInterop
        {
            HARDWARE_INFO mHwUser;
            public HardwareInfoInterop(ref HARDWARE_INFO inHwUser)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mHwUser = inHwUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }
            public HARDWARE_INFO HardwareInfo
            {
                get { return mHwUser; }
            }

            /// <summary>
            /// Writes the header, then the board information 16 bytes in.
            /// </summary>
            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mHwUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                mHwUser = (HARDWARE_INFO)(Marshal.PtrToStructure(pnt, typeof(HARDWARE_INFO)));
            }
        }

        /// <summary>
        /// Single floating-point value request; the caller's SINGLE_FLOAT_INFO object is kept by
        /// reference, so FromKernel updates it in place.
        /// </summary>
        internal class SingleFloatInterop : OlApiInterop
        {
            SINGLE_FLOAT_INFO mSfUser;
            public SingleFloatInterop(ref SINGLE_FLOAT_INFO inSfUser)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mSfUser = inSfUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mSfUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mSfUser);
            }
        }

        /// <summary>
        /// Holds DEVICE_CFG_EX in its own block of OLDEVICECONFIGEX_SIZE bytes with no header in
        /// front; DeviceConfigInterop passes this block's address to the driver inside DEVICE_CFG.
        /// </summary>
        internal class DeviceConfigExInterop : OlApiInterop
        {
            DEVICE_CFG_EX mSfUser;
            /// <summary>
            /// Keeps the caller's DEVICE_CFG_EX object by reference; ToKernel must run before the
            /// block's address is handed out, as DeviceConfigInterop's constructor does.
            /// </summary>
            public DeviceConfigExInterop(DEVICE_CFG_EX inSfUser)
            {
                mIoctlBufferSize = OLDEVICECONFIGEX_SIZE;
                mSfUser = inSfUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(mSfUser, olApiKernel, false);
            }

            /// <summary>
            /// Fills the caller's DEVICE_CFG_EX object in place from offset 0 of the block.
            /// </summary>
            internal override void FromKernel()
            {
                base.FromKernel();
                Marshal.PtrToStructure(olApiKernel, mSfUser);
            }

            /// <summary>
            /// Lets the marshaller release anything it allocated for the structure inside the
            /// block; the block itself is then freed by the base finalizer.
            /// </summary>
            ~DeviceConfigExInterop()
            {
                Marshal.DestroyStructure(olApiKernel, typeof(DEVICE_CFG_EX));
            }
        }

        /// <summary>
        /// Multi-channel float read: the request holds only the header and Gain, and the reply
        /// carries one float per channel inline from offset 24.
        /// </summary>
        internal class SingleFloatsInterop : OlApiInterop
        {
            SINGLE_FLOATS_INFO mSvUser;
            int mNumberOfChannels;
            float[] mValues;
            /// <summary>
            /// values must hold at least numberOfChannels items; it is kept by reference and filled
            /// by FromKernel.
            /// </summary>
            public SingleFloatsInterop(ref SINGLE_FLOATS_INFO inSvUser, ref float[] values, int numberOfChannels)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mSvUser = inSvUser;
                mNumberOfChannels = numberOfChannels;
                mValues = values;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mSvUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mSvUser);
                // Copies mNumberOfChannels floats from offset 24, e.g. 8 channels fill the array
                // from bytes 24 to 55; with 4-byte floats the block fits at most (336 − 24) / 4 =
                // 78 values on 32-bit and (352 − 24) / 4 = 82 on 64-bit.
                pnt = Utility.OffsetPointer(olApiKernel, 24);
                Marshal.Copy(pnt, mValues, 0, mNumberOfChannels);
            }
        }
        /// <summary>
        /// Single integer value request; the caller's SINGLE_VALUE_INFO object is kept by reference
        /// and updated in place by FromKernel.
        /// </summary>
        internal class SingleValueInterop : OlApiInterop
        {
            SINGLE_VALUE_INFO mSvUser;
            public SingleValueInterop(ref SINGLE_VALUE_INFO inSvUser)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mSvUser = inSvUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mSvUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mSvUser);
            }
        }

        /// <summary>
        /// Event count request; eventCount in the caller's READ_EVENTS_INFO is updated in place by
        /// FromKernel.
        /// </summary>
        internal class ReadEventsInterop : OlApiInterop
        {
            READ_EVENTS_INFO mEventInfoUser;
            public ReadEventsInterop(ref READ_EVENTS_INFO inEventInfoUser)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mEventInfoUser = inEventInfoUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mEventInfoUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mEventInfoUser);
            }
        }

        /// <summary>
        /// Multi-channel integer read, laid out like SingleFloatsInterop: header, Gain at offset
        /// 16, and mNumberOfChannels 4-byte values returned inline from offset 24.
        /// </summary>
        internal class SingleValuesInterop : OlApiInterop
        {
            SINGLE_VALUES_INFO mSvUser;
            int mNumberOfChannels;
            int[] mValues;

            public SingleValuesInterop(ref SINGLE_VALUES_INFO inSvUser, ref int[] values, int numberOfChannels)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mSvUser = inSvUser;
                mNumberOfChannels = numberOfChannels;
                mValues = values;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mSvUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mSvUser);
                // For example 3 channels are read from bytes 24 to 35 into the first three items
                // of the caller's array, which must hold at least mNumberOfChannels items.
                pnt = Utility.OffsetPointer(olApiKernel, 24);
                Marshal.Copy(pnt, mValues, 0, mNumberOfChannels);
            }
        }

        /// <summary>
        /// Multi-channel integer write. Unlike SingleValuesInterop it places the values inline in
        /// the request itself, after the header and the 8-byte Gain.
        /// </summary>
        internal class SetSingleValuesInterop : OlApiInterop
        {
            SINGLE_VALUES_INFO mSvUser;
            int[] mUserValues;
            IntPtr mValues;
            public SetSingleValuesInterop(ref SINGLE_VALUES_INFO inSvUser, int[] values)
            {
                mUserValues = values;   // We keep a copy dedicated for ToKernel use only.  
                                                         // Keeping a copy as a struct member caused it to be
                                                         // mershalled back on native calls.
                mIoctlBufferSize = OLWDM_SIZE;
                mSvUser = inSvUser;
                // A separate unmanaged copy of the values is kept in the Values field of
                // SINGLE_VALUES_INFO and freed in the finalizer through mValues, since FromKernel
                // reads the inline values back over that field; the request buffer itself
                // receives the values inline in ToKernel.
                IntPtr hGlobal = Marshal.AllocHGlobal(values.Length * Marshal.SizeOf(typeof(Int32)));
                Marshal.Copy(values, 0, hGlobal, values.Length);
                mSvUser.Values = hGlobal;
                mValues = hGlobal;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            /// <summary>
            /// Frees the separate values block; the request block is freed afterwards by the base
            /// finalizer.
            /// </summary>
            ~SetSingleValuesInterop()
            {
                Marshal.FreeHGlobal(mValues);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);  // Contains SubSystem Type

                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                // Gain is written directly as its 8-byte LongValue instead of marshalling
                // SINGLE_VALUES_INFO, so the Values pointer is not written here; its slot at
                // offset 24 receives the values below.
                Marshal.WriteInt64(pnt, mSvUser.Gain.LongValue);

                // Every item of the array is copied, e.g. 4 values fill bytes 24 to 39; the block
                // has room for (336 − 24) / 4 = 78 values on 32-bit and 82 on 64-bit.
                pnt = Utility.OffsetPointer(olApiKernel, 24);
                Marshal.Copy(mUserValues, 0, pnt, mUserValues.Length);  
            }

            /// <summary>
            /// Only the header and SINGLE_VALUES_INFO are read back; the caller's int array is not
            /// updated.
            /// </summary>
            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mSvUser);
            }
        }

        /// <summary>
        /// Configuration request: DEVICE_CFG at offset 0, then mCglDepth channel entries in 24-byte
        /// slots, with DEVICE_CFG_EX held in a separate block that DEVICE_CFG points to.
        /// </summary>
        internal class DeviceConfigInterop : OlApiInterop
        {
            private const int CHANNEL_ENTRY_INFO_SIZE = 24;   // Required size of CHANNEL_ENTRY_INFO on the driver-side.

            int mCglDepth;
            DEVICE_CFG mDeviceConfigUser;
            CHANNEL_ENTRY_INFO[] mCgl;
            DeviceConfigExInterop exIO;
            DEVICE_CFG_EX mDeviceConfigExUser;

            public DeviceConfigInterop(DEVICE_CFG inDeviceConfig, DEVICE_CFG_EX inDeviceConfigEx, ChannelList inCgl, int inCglDepth)
            {
                mCglDepth = inCglDepth;
                mCgl = inCgl.Entries;
                // Size is DEVICE_CFG plus one marshalled CHANNEL_ENTRY_INFO plus 24 bytes per
                // entry; e.g. with 4 entries the entries take 96 bytes after the config, and the
                // extra entry size stays as spare room at the end.
                mIoctlBufferSize = Marshal.SizeOf(typeof(DEVICE_CFG)) + Marshal.SizeOf(typeof(CHANNEL_ENTRY_INFO));
                mIoctlBufferSize += CHANNEL_ENTRY_INFO_SIZE * mCglDepth;  
                mDeviceConfigUser = inDeviceConfig;
                mDeviceConfigExUser = inDeviceConfigEx;
                // The extension block is filled now, not in ToKernel, so DEVICE_CFG can carry its
                // address; exIO keeps that block alive for as long as this object lives.
                exIO = new DeviceConfigExInterop(inDeviceConfigEx);
                exIO.ToKernel();
                // Because DEVICE_CFG is a class, this also stores the pointer in the caller's own
                // object.
                mDeviceConfigUser.pDeviceConfigEx = exIO.OlApiKernel;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                // Mirrors the configuration's common fields into olApiUser; the block's own header
                // comes from DEVICE_CFG's first fields written just below.
                olApiUser.ssType = mDeviceConfigUser.ssType;
                olApiUser.ssState = mDeviceConfigUser.ssState;
                olApiUser.ssElement = mDeviceConfigUser.ssElement;
                olApiUser.ssErrStatus = mDeviceConfigUser.ssErrStatus;
                
                Marshal.StructureToPtr(mDeviceConfigUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, Marshal.SizeOf(typeof(DEVICE_CFG)));
                // Entries are written back to back from the end of DEVICE_CFG with a fixed 24-byte
                // stride; mCgl must hold at least mCglDepth entries.
                for (int i = 0; i < mCglDepth; ++i)
                {
                    Marshal.StructureToPtr(mCgl[i], pnt, false);
                    pnt = Utility.OffsetPointer(pnt, CHANNEL_ENTRY_INFO_SIZE);
                }
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                Marshal.PtrToStructure(OlApiKernel, mDeviceConfigUser);
                // Follows pDeviceConfigEx as read back from the block to refresh the caller's
                // DEVICE_CFG_EX object in place.
                Marshal.PtrToStructure(mDeviceConfigUser.pDeviceConfigEx, mDeviceConfigExUser);
            }
        }

        /// <summary>
        /// Request with only the common header, using the base ToKernel and FromKernel.
        /// </summary>
        internal class FlushInprocessInterop : OlApiInterop
        {
            public FlushInprocessInterop()
            {
                mIoctlBufferSize = OLWDM_SIZE;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }
        }

        /// <summary>
        /// Register request; the caller's REGISTER_INFO is written 16 bytes in and updated in place
        /// on the way back.
        /// </summary>
        internal class RegisterInterop : OlApiInterop
        {
            REGISTER_INFO mRegisterUser;
            public RegisterInterop(ref REGISTER_INFO inRegisterUser)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mRegisterUser = inRegisterUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mRegisterUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mRegisterUser);
            }
        }

        /// <summary>
        /// Calibration potentiometer request; the caller's CAL_POT_INFO is written 16 bytes in and
        /// updated in place on the way back.
        /// </summary>
        internal class CalPotInfoInterop : OlApiInterop
        {
            CAL_POT_INFO mCalPotInfoUser;
            public CalPotInfoInterop(ref CAL_POT_INFO inCalPotInfoUser)
            {
                mIoctlBufferSize = OLWDM_SIZE;
                mCalPotInfoUser = inCalPotInfoUser;
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                Marshal.StructureToPtr(olApiUser, OlApiKernel, false);
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.StructureToPtr(mCalPotInfoUser, pnt, false);
            }

            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, 16);
                Marshal.PtrToStructure(pnt, mCalPotInfoUser);
            }
        }

        /// <summary>
        /// Thermocouple configuration request whose block holds TemperatureSensorConfigInfo up to
        /// its inline list, followed by numsensorConfigEntries sensor entries.
        /// </summary>
        internal class ThermocoupleConfigInterop : OlApiInterop
        {
            TemperatureSensorConfigInfo mDeviceConfigUser;
             public ThermocoupleConfigInterop(TemperatureSensorConfigInfo inDeviceConfig)
            {
                mDeviceConfigUser = inDeviceConfig;
                // Example: with 3 entries the size is the offset of sensorConfigEntryList plus 3
                // entry sizes; with 0 entries it is just that offset.
                mIoctlBufferSize = (int)Marshal.OffsetOf(typeof(TemperatureSensorConfigInfo), "sensorConfigEntryList") + Marshal.SizeOf(typeof(SensorConfigEntry)) * mDeviceConfigUser.numsensorConfigEntries;
                // Math.Max keeps the block large enough for StructureToPtr of the whole class,
                // while IoctlBufferSize still reports the smaller count-based size.
                olApiKernel = Marshal.AllocHGlobal(Math.Max((int)mIoctlBufferSize, Marshal.SizeOf(typeof(TemperatureSensorConfigInfo))));
            }

            internal override void ToKernel()
            {
                // StructureToPtr marshals exactly one entry of the inline list, so the block is
                // allocated with room for that entry even when there are zero entries.
                Marshal.StructureToPtr(mDeviceConfigUser, OlApiKernel, false);
                // Then writes ThermTypes item by item, all 96 values, at the field's offset.
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, (int)Marshal.OffsetOf(typeof(TemperatureSensorConfigInfo), "ThermTypes"));
                for (int i = 0; i < MaxNumThermocouples; ++i)
                {
                    Marshal.WriteInt32(pnt, mDeviceConfigUser.ThermTypes[i]);
                    pnt = Utility.OffsetPointer(pnt, Marshal.SizeOf(typeof(int)));
                }

                // Then writes every sensor entry in sequence from the inline list's offset,
                // stepping by the marshalled entry size.
                pnt = Utility.OffsetPointer(olApiKernel, (int)Marshal.OffsetOf(typeof(TemperatureSensorConfigInfo), "sensorConfigEntryList"));
                for (int i = 0; i < mDeviceConfigUser.numsensorConfigEntries; ++i)
                {
                    Marshal.StructureToPtr(mDeviceConfigUser.sensorConfigEntryList[i], pnt, false);
                    pnt = Utility.OffsetPointer(pnt, Marshal.SizeOf(typeof(SensorConfigEntry)));
                }
            }

            /// <summary>
            /// Reads back the header and the sensor entries into the existing entry objects;
            /// ThermTypes and the other fixed fields of the caller's object are not refreshed.
            /// </summary>
            internal override void FromKernel()
            {
                base.FromKernel();
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, (int)Marshal.OffsetOf(typeof(TemperatureSensorConfigInfo), "sensorConfigEntryList"));
                for (int i = 0; i < mDeviceConfigUser.numsensorConfigEntries; ++i)
                {
                    Marshal.PtrToStructure(pnt, mDeviceConfigUser.sensorConfigEntryList[i]);                    
                    pnt = Utility.OffsetPointer(pnt, Marshal.SizeOf(typeof(SensorConfigEntry)));
                }
            }
        }
        /// <summary>
        /// IEPE configuration request: the header fields of IepeConfiglist followed by numEntries
        /// IepeConfigEntry records inline.
        /// </summary>
        internal class IepeConfigInterop : OlApiInterop
        {
            IepeConfiglist mDeviceConfigUser;
            public IepeConfigInterop(IepeConfiglist inDeviceConfig)
            {
                mDeviceConfigUser = inDeviceConfig;
                // Size covers UnManagedIepeConfiglist, which already includes one entry, plus
                // numEntries − 1 more; e.g. 3 entries give the struct size plus two entry sizes.
                mIoctlBufferSize = Marshal.SizeOf(typeof(UnManagedIepeConfiglist)) + Marshal.SizeOf(typeof(IepeConfigEntry)) * (mDeviceConfigUser.numEntries - 1);
                olApiKernel = Marshal.AllocHGlobal((int)mIoctlBufferSize);
            }

            internal override void ToKernel()
            {
                // The header is written through UnManagedIepeConfiglist, whose inline entry slot
                // the loop below then overwrites.
                UnManagedIepeConfiglist tmp = new UnManagedIepeConfiglist();
                tmp.numEntries = mDeviceConfigUser.numEntries;
                tmp.ssType = mDeviceConfigUser.ssType;
                tmp.ssState = mDeviceConfigUser.ssState;
                tmp.ssElement = mDeviceConfigUser.ssElement;
                tmp.ssErrStatus = mDeviceConfigUser.ssErrStatus;
                Marshal.StructureToPtr(tmp, olApiKernel, false);

                // The first entry goes at SizeOf(UnManagedIepeConfiglist) minus one entry size,
                // the slot of the inline iepeConfig field, and later entries follow directly.
                IntPtr pnt = Utility.OffsetPointer(olApiKernel, Marshal.SizeOf(typeof(UnManagedIepeConfiglist)) - Marshal.SizeOf(typeof(IepeConfigEntry)));
                for (int i = 0; i < mDeviceConfigUser.numEntries; ++i)
                {
                    Marshal.StructureToPtr(mDeviceConfigUser.iepeConfig[i], pnt, false);
                    pnt = Utility.OffsetPointer(pnt, Marshal.SizeOf(typeof(IepeConfigEntry)));
                }
            }

            /// <summary>
            /// Only the common header is read back; the entries sent are not refreshed.
            /// </summary>
            internal override void FromKernel()
            {
                base.FromKernel();
            }
        }
    }
}
