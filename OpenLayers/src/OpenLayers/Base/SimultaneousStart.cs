using System;
using System.Collections;
using Acquisition;

namespace OpenLayers.Base
{
	/// <summary>
	/// The SimultaneousStart class enables you to synchronize the start of
	/// two analog subsystems together.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class aggregates two analog subsystem together and insures that
	/// they are started simultaneously by the driver. Traditionally multiservice
	/// systems enable analog input/analog output tasks to start at a specific
	/// time relative to one another but this event cannot be guaranteed due to
	/// relative timing differences in the sample clocks. For analog input/analog ouput
	/// tasks to truly be synchronized they must be started together - and SimultaneousStart
	/// is responsible for this.
	/// </para>
	/// To use this class do the following: <br/>
	/// <para>
	/// <code>
	/// SimultaneousStart ss = new SimultaneousStart();
	/// ss.AddSubsystem(aiSubsystem);
	/// ss.AddSubsystem(aoSubsystem);
	/// ss.PreStart();
	/// ss.Start();
	/// </code>
	/// </para>
	/// </remarks>
	public sealed class SimultaneousStart
	{
		#region Instance variables
		/// <summary>
		/// Holds SubsystemBase objects in the order they were added. PreStart and Start walk them
		/// in that order.
		/// </summary>
		private ArrayList	subsystems;
		#endregion

		#region Constructors
		internal SimultaneousStart()
		{
			subsystems = new ArrayList();
		}
		#endregion

        /// <summary>
        /// A single logger shared by all SimultaneousStart instances.
        /// </summary>
        private static Logger logger = new Logger(StringTable.ReadString(189));

        /// <summary>
        /// Adds the subsystem to the simultaneous start list
        /// </summary>
        /// <param name="subsystem">The subsystem to add.</param>
        /// <exception cref="ArgumentNullException">This exception will be thrown if the parameter is null</exception>
        /// <exception cref="OlException">Thrown if the subsystem does not support simultaneous starts.</exception>
        public void AddSubsystem(SubsystemBase subsystem)
		{
			if (subsystem == null)
			{
				throw new ArgumentNullException(StringTable.ReadString(5356));
			}
			// Adding a subsystem that is already listed does nothing, and its capability is not
			// checked again.
			if (!subsystems.Contains(subsystem))
			{
                OlError	ebInfo = new OlError(ErrorCode.NoError);

				// The capability check runs before Add, so an unsupported subsystem never enters
				// the list.
				if (!subsystem.SupportsSimultaneousStart)
				{
					ebInfo.Code = ErrorCode.NotSupported;
					throw new OlException(ebInfo);
				}
				int	val = subsystems.Add (subsystem);
			}
		}

		/// <summary>
		/// Removes the subsystem from the simultaneous start list
		/// </summary>
		/// <param name="subsystem">The subsystem to add.</param>
		public void RemoveSubsystem(SubsystemBase subsystem)
		{
			if (subsystems.Contains(subsystem))
			{
				subsystems.Remove(subsystem);
			}
		}

		/// <summary>
		/// Clears the simultaneous start list.
		/// </summary>
		public void Clear()
		{
			subsystems.Clear();
		}

        /// <summary>
        /// Arms two subsystems for simultaneous starts.
        /// </summary>
        /// <exception cref="OlException">Thrown if there are no subsystems in the simultaneous start list.</exception>
        public void PreStart()
		{
			OlError	ebInfo = new OlError(ErrorCode.NoError);

			// An empty list is rejected here before anything is armed.
			if (subsystems.Count == 0)
			{
				ebInfo.Code = ErrorCode.NoSubsystemsOnSimultaneousStartList;
				throw new OlException(ebInfo);
			}
			// Subsystems are armed in list order. If one throws, the ones before it stay
			// pre-started and the rest are not touched.
			IEnumerator	ie = subsystems.GetEnumerator();
			while (ie.MoveNext())
			{
				SubsystemBase	temp = (SubsystemBase)ie.Current;
				temp.PrepareStart();
			}
		}

		/// <summary>
		/// Starts the subsystems in the simultaneous start list.
		/// </summary>
		/// <exception cref="OlException">Thrown if there are no subsystems in the simultaneous start list.</exception>
		/// <remarks>
		/// If the <see cref="PreStart"/> method is not called before the Start method, it will be called.
		/// </remarks>
		/// <seealso cref="PreStart"/>
		public void Start()
		{
			//
			// first check to see everyone is prearmed
			//
			IEnumerator	ie = subsystems.GetEnumerator();
			// The first pass checks every subsystem before any of them starts, so a failed check
			// leaves all of them stopped.
			while (ie.MoveNext())
			{
				SubsystemBase	temp = (SubsystemBase)ie.Current;
				temp.BeginRun();
			}

			// The same enumerator is reused for the second pass. The list must not change in
			// between, or MoveNext throws InvalidOperationException.
			ie.Reset();
			//
			// Now start 'em
			//
			while (ie.MoveNext())
			{
				SubsystemBase	temp = (SubsystemBase)ie.Current;
				// Subsystems are started one after another in list order. A throw here leaves the
				// earlier ones running.
				temp.Prime();
			}
		}

		/// <summary>
		/// Creates an array list of subsystems on the simultaneous start list.
		/// </summary>
		/// <returns>An array of subsystems.</returns>
		public SubsystemBase[]	GetSubsystemList()
		{
			// Returns a snapshot array. Later adds or removes do not change it, and changing it
			// does not change the list.
			SubsystemBase[]	subs = new SubsystemBase[subsystems.Count];
			subsystems.CopyTo(subs, 0);
			return(subs);
		}
	}
}
