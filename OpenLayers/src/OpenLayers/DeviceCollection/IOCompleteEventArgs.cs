using System;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Provides EventArgs derivatives with parameters to be used and
	/// intended for use during IOComplete event notification. This object
	/// is used to notify event subscribers at the end of the set of I/O operations.
	/// </summary>
	public class IOCompleteEventArgs : GeneralEventArgs
	{
		#region Declarations

		/// <summary>
		/// This is set once by the internal constructor and only exposed read-only, so subscribers
		/// cannot change the reported final sample number.
		/// </summary>
		private int m_uLastSampleNumber;

		#endregion

		#region Constructors

		/// <summary>
        /// Instantiates a IOCompleteEventArgs object.  This will only be
        /// instantiated internally (not by the user).
		/// </summary>
		/// <param name="lastSampleNumber">sample number over the last
		/// block of I/O operations</param>
        /// <param name="subsystem">Instance of the Subsystem that generated
        /// the event arguments.  The user can make calls to the Subsystem
        /// object using this parameter.</param>
        internal IOCompleteEventArgs(int lastSampleNumber, SubsystemBase subsystem)
            : base(subsystem)
		{
			m_uLastSampleNumber = lastSampleNumber;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Property to expose the final sample number to the caller.
		/// </summary>
		public int LastSampleNumber
		{
			get{return m_uLastSampleNumber;}
		}
		#endregion
	}
}
