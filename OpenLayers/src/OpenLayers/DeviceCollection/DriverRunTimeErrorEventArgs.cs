namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Provides error information to the driver runtime error event subscriber
	/// </summary>
	public class DriverRunTimeErrorEventArgs : GeneralEventArgs
	{
		#region Declarations

		private OlError olError;
		
		#endregion

		#region Constructors

        /// <summary>
        /// Instantiates a DriverRunTimeErrorEventArgs object.  This
        /// will only be instantiated internally (not by the user).
        /// </summary>
		/// <param name="error">The OlError object.</param>
        /// <param name="subsystem">Instance of the Subsystem that generated
        /// the event arguments.  The user can make calls to the Subsystem
        /// object using this parameter.</param>
        internal DriverRunTimeErrorEventArgs(OlError error, SubsystemBase subsystem)
            : base(subsystem)
		{
			this.olError = error;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Expose the error code.
		/// </summary>
		public OpenLayers.DeviceCollection.ErrorCode ErrorCode
		{
			// Both properties read the stored OlError on each access, so a null error passed to
			// the constructor surfaces here as a NullReferenceException.
			get{return olError.Code;}
		}

		/// <summary>
		/// Expose the err message.
		/// </summary>
		public string Message
		{
			get{return olError.MessageText;}
		}

		#endregion
	}
}
