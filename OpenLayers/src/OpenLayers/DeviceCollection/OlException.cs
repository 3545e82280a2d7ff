namespace OpenLayers.DeviceCollection
{
	#region Using directives

	using System;
	using System.Runtime.Serialization;
	using OpenLayers.ZenreLia;
	using Acquisition;

	#endregion


	/// <summary>
	/// Carries an OlError and, when known, the subsystem that raised it; the subsystem is not
	/// serialized.
	/// </summary>
	[Serializable]
	public class OlException : System.SystemException, ISerializable
	{
		private OlError error;
		[NonSerialized] private SubsystemBase subsystem;
		private string ErrMessage = "";

		#region Constructors

		/// <summary>
		/// subsys must not be null, because its ToString is called for the log line.
		/// </summary>
		internal OlException(OlError error, SubsystemBase subsys) : base(error.MessageText)
		{
			this.error = error;
			this.ErrMessage = error.MessageText;
			this.subsystem = subsys;

			Debug.WriteLineIfEnabled(LoggerLevel.Exception, "OLE Exception thrown: " + this.Message + " subsystem: " + subsys.ToString());
		}

		internal OlException(OlError error) : base(error.MessageText)
		{
			this.error = error;
			this.ErrMessage = error.MessageText;
			this.subsystem = null;

			Debug.WriteLineIfEnabled(LoggerLevel.Exception, "OLE Exception thrown: " + this.Message);
		}

		#endregion


		#region Private


		[NonSerialized] private static Logger Debug = new Logger("OlException");

		public OlException(SerializationInfo si, StreamingContext context) : base(si, context)
		{
			// After deserialization the message gets a log prefix, so it differs from the one
			// sent; the error is rebuilt from its code and the subsystem is left null.
			ErrMessage = "OLE Exception thrown: " + si.GetString("OleMessage");
			error = new OlError((ErrorCode)si.GetInt32("OleErrorCode"));
		}

		#endregion


		#region ISerializable Members

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The message text and the error code are serialized, under the keys read back by the
			// deserializing constructor.
			info.AddValue("OleMessage", ErrMessage);
			info.AddValue("OleErrorCode", (int)error.Code);
		}
		#endregion

		#region Public


		/// <summary>
		/// Error Code for invalid operations.
		/// </summary>
		public ErrorCode ErrorCode { get { return error.Code; } }

		/// <summary>
		/// Error Message for invalid operations.
		/// </summary>
		public override string Message
		{
			get
			{
				return ErrMessage;
			}
		}

		/// <summary>
		/// Subsystem that raised the error.
		/// </summary>
		public SubsystemBase Subsystem
		{
			get
			{
				return subsystem;
			}
		}

		#endregion
	}
}
