using System;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Provides an EventArgs derivative with parameters common
	/// to all asynchronous event notifications: Event timestamp
	/// and Subsystem instance.
	/// </summary>
	public class GeneralEventArgs : System.EventArgs
	{
		#region Declarations

		private System.DateTime m_dtDateTime;
		private SubsystemBase m_eSubsystem;

		#endregion

		#region Constructors

		/// <summary>
		/// Instantiates a GeneralEventArgs object.
		/// </summary>
		/// <param name="subsystem">Instance of the Subsystem that generated
		/// the event arguments.  The user can make calls to the Subsystem
		/// object using this parameter.</param>
		internal GeneralEventArgs(SubsystemBase subsystem) 
		{
			m_eSubsystem = subsystem;
			m_dtDateTime = new System.DateTime();
			// The timestamp is local time when the arguments are built, not the moment the
			// hardware raised the event.
			m_dtDateTime = DateTime.Now;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Property providing the date and time to the subscriber.
		/// </summary>
        public System.DateTime DateTime
		{
			get{return m_dtDateTime;}
		}

		/// <summary>
		/// Property providing the Subsystem to the subscriber.
		/// </summary>
        public SubsystemBase Subsystem
		{
			// This is the same instance passed in by the raising subsystem, so subscribers can
			// call back into that subsystem directly.
			get {return m_eSubsystem;}
		}

		#endregion
	}
}
