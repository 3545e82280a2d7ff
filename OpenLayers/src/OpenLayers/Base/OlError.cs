using System;
using System.Resources;

namespace OpenLayers.Base {
    /// <summary>
    /// Summary description for OlError.
    /// </summary>
    public class OlError {
        internal const int BaseRange = 0;
        internal const int WarningRange = 200;
        internal const int ErrorRange = 400;

        //copy from resource file --->
        ErrorCode errorCode;
        string errorString;
        static ResourceManager resourceManager;
        static System.Globalization.CultureInfo resourceCulture;

        private OlError()
            : this(0) {
        }

        /// <summary>
        /// Uses GetString without a culture, so this uses the current UI culture rather than
        /// ResourceCulture. Failures are not caught here.
        /// </summary>
        internal OlError(int code) {
            errorCode = (ErrorCode)code;
            errorString = Resources.GetString(errorCode.ToString());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OlError"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public OlError(ErrorCode errorCode) {
            // Goes through the Code setter so the message text is looked up with ResourceCulture.
            Code = errorCode;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        static internal ResourceManager Resources {
            get {
                if(object.ReferenceEquals(resourceManager, null)) {
                    ResourceManager temp = new ResourceManager(Acquisition.StringTable.ReadString(6194), typeof(OlError).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        static internal System.Globalization.CultureInfo ResourceCulture {
            get {
                return resourceCulture;
            }
            set {
                // Null leaves the choice of culture to the current UI culture in resource lookups.
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        internal ErrorCode Code {
            get { return errorCode; }
            set {
                errorCode = value;
                try {
                    // A failed lookup leaves the exception's message as the error text instead of
                    // throwing. A name not in the resources gives null.
                    errorString = (String)Resources.GetObject(errorCode.ToString(), resourceCulture);
                }
                catch(Exception ex) {
                    errorString = ex.Message;
                }
            }
        }

        /// <summary>
        /// Sets the error string.
        /// </summary>
        /// <value>The error string.</value>
        //set error string (with module and \\ added)
        internal string PrependDetail {
            set {
                // Adds a prefix and a separator. GetErrorCode strips everything up to the first
                // separator to recover the code.
                errorString = value + Acquisition.StringTable.ReadString(6257) + errorString;
            }
        }

        internal string Description {
            set { errorString = value; }
        }

        /// <summary>
        /// Sets the error string addition.
        /// </summary>
        /// <value>The error string addition.</value>
        //Set errorstring addition string (add at end of existing string)
        internal string AppendDetail {
            set { errorString = errorString + Acquisition.StringTable.ReadString(6257) + value; }
        }

        /// <summary>
        /// Gets the error string.
        /// </summary>
        /// <value>The error string.</value>
        //get real error string
        internal string ErrorMessage
        {
            get { return errorString; }
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <param name="ErrString">The err string.</param>
        /// <returns></returns>
        public static ErrorCode GetErrorCode(String ErrString) {
            String text;
            ErrorCode code = ErrorCode.InvalidError;

            //remove module name
            String separator = Acquisition.StringTable.ReadString(6257);
            // Only text up to the first separator is removed. Text appended after the message
            // stays, so that string will not match any code.
            int index = ErrString.IndexOf(separator);
            if(index>0) {
                ErrString = ErrString.Substring(index + separator.Length);
            }

            code = (ErrorCode)OpenLayers.Base.OlError.BaseRange;
            // Linear scan with one resource lookup per code. If no text matches, the loop ends at
            // LastError, which is reported as InvalidError.
            for(; code<ErrorCode.LastError; code++) {
                text = Resources.GetString(code.ToString());
                if(text==ErrString) {
                    break;
                }
            } // end for
            if(code == ErrorCode.LastError) {
                code = ErrorCode.InvalidError;
            }
            return code;
        }

        /// <summary>
        /// Gets the error string.
        /// </summary>
        /// <param name="ErrCode">The err code.</param>
        /// <returns></returns>
        public static string GetErrorString(ErrorCode ErrCode) {
            String ErrString = Resources.GetString(ErrCode.ToString());
            return ErrString;
        }
    }

    /// <summary>
    /// Summary description for OlError.
    /// </summary>
    [Serializable()]
    public class OlException : SystemException, System.Runtime.Serialization.ISerializable {
        [NonSerialized]
        private static Acquisition.Logger logger = new Acquisition.Logger(Acquisition.StringTable.ReadString(6365));

        private OlError error;
        private string ErrMessage = Acquisition.StringTable.ReadString(6285);
        [NonSerialized]
        private SubsystemBase subsystem;

        //create OlException for subsystem
        internal OlException(OlError olError, SubsystemBase owner)
            : base(olError.ErrorMessage)
        {
            error = olError;
            ErrMessage = olError.ErrorMessage;
            subsystem = owner;
            // Every construction is logged when the Exception level is enabled.
            logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Exception, Acquisition.StringTable.ReadString(6314) + Message + Acquisition.StringTable.ReadString(6339) + subsystem.ToString());
        }

        //create OlException for device
        internal OlException(OlError olError)
            : base(olError.ErrorMessage)
        {
            error = olError;
            ErrMessage = olError.ErrorMessage;
            subsystem = null;
            logger.WriteLineIfEnabled(OpenLayers.ZenreLia.LoggerLevel.Exception, Acquisition.StringTable.ReadString(6314) + Message);
        }

        // This constructor is needed for serialization.
        public OlException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
            : base(si, context) {
            // The message is restored with a prefix added, and the error from its code; the
            // subsystem is not.
            ErrMessage = Acquisition.StringTable.ReadString(6348) + si.GetString(Acquisition.StringTable.ReadString(6264));
            error = new OlError((ErrorCode)si.GetInt32("OleErrorCode"));
        }

        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            base.GetObjectData(info, context);
            // Stored under the same keys the serialization constructor reads.
            info.AddValue(Acquisition.StringTable.ReadString(6264), ErrMessage);
            info.AddValue("OleErrorCode", (int)error.Code);
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The code of the error.</value>
        public ErrorCode ErrorCode {
            get { return error.Code; }
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value></value>
        /// <returns>The error message that explains the reason for the exception, or an empty string("").
        /// <p>Overrides <see cref="P:System.Exception.Message" />.</p>
        /// </returns>
        public override string Message {
            // Returns ErrMessage rather than the base message, so the deserialized prefix is
            // shown.
            get { return ErrMessage; }
        }

        /// <summary>
        /// Gets the subsystem.
        /// </summary>
        /// <value>The subsystem.</value>
        public SubsystemBase Subsystem {
            get { return subsystem; }
        }
    }
}
