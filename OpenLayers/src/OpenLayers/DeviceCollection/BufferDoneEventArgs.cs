using System;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Provides an EventArgs derivative with parameters to
	/// be used during BufferDone event notification. This object
	/// is used to notify event subscribers at the end of each user buffer.
	/// </summary>
	public class BufferDoneEventArgs : GeneralEventArgs
	{
		#region Declarations

		private OlBuffer m_objOlBuffer;

		#endregion

		#region Constructors

		/// <summary>
        /// Instantiates a BufferDoneEventArgs object.  This will only be instantiated
        /// internally (not by the user).
		/// </summary>
		/// <param name="olb">OpenLayers.DeviceCollection.OlBuffer object</param>
        /// <param name="subsystem">Instance of the Subsystem that generated
        /// the event arguments.  The user can make calls to the Subsystem
        /// object using this parameter.</param>
        internal BufferDoneEventArgs(OlBuffer olb, SubsystemBase subsystem)
            : base(subsystem)
		{
			// The buffer is stored as passed, so subscribers receive the same OlBuffer instance
			// the subsystem used, not a copy of it.
			m_objOlBuffer = olb;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Property providing the OlBuffer to the subscriber.
		/// </summary>
		public OpenLayers.DeviceCollection.OlBuffer OlBuffer
		{
			get{return m_objOlBuffer;}
		}
		#endregion
	}
}
