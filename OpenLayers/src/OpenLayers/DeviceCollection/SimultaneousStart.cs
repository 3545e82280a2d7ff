using System;
using System.Collections;

namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// The SimultaneousStart class enables you to synchronize the start of
	/// subsystems of the device collection.
	/// </summary>
	/// <remarks>
	/// Every call is passed on to the simultaneous start list of each device of the
	/// collection, the slaves first and the master last.
	/// </remarks>
	public sealed class SimultaneousStart
	{
		private Device m_device;
		/// <summary>
		/// Holds the collection subsystems in the order they were added.
		/// </summary>
		private ArrayList m_subsystems;

		internal SimultaneousStart(Device device)
		{
			// The device builds this object before it has found its boards, so the boards are
			// looked up on each call and not here.
			m_device = device;
			m_subsystems = new ArrayList();
		}

		/// <summary>
		/// Adds the subsystem to the simultaneous start list of every device.
		/// </summary>
		/// <param name="subsystem">The subsystem to add.</param>
		public void AddSubsystem(SubsystemBase subsystem)
		{
			try
			{
				// Board i of the collection owns the board subsystem at index i.
				foreach (int i in DeviceOrder())
				{
					m_device.CollectionDevices[i].SimultaneousStart.AddSubsystem((OpenLayers.Base.SubsystemBase)subsystem.mDevSubsystems[i]);
				}
			}
			catch (OpenLayers.Base.OlException exception)
			{
				throw new OlException(new OlError((ErrorCode)exception.ErrorCode), subsystem);
			}
			if (!m_subsystems.Contains(subsystem))
			{
				m_subsystems.Add(subsystem);
			}
		}

		/// <summary>
		/// Removes the subsystem from the simultaneous start list of every device.
		/// </summary>
		/// <param name="subsystem">The subsystem to remove.</param>
		public void RemoveSubsystem(SubsystemBase subsystem)
		{
			foreach (int i in DeviceOrder())
			{
				m_device.CollectionDevices[i].SimultaneousStart.RemoveSubsystem((OpenLayers.Base.SubsystemBase)subsystem.mDevSubsystems[i]);
			}
			m_subsystems.Remove(subsystem);
		}

		/// <summary>
		/// Clears the simultaneous start list of every device.
		/// </summary>
		public void Clear()
		{
			foreach (int i in DeviceOrder())
			{
				m_device.CollectionDevices[i].SimultaneousStart.Clear();
			}
			m_subsystems.Clear();
		}

		/// <summary>
		/// Arms the subsystems on the list of every device, the slaves first.
		/// </summary>
		public void PreStart()
		{
			// As in the subsystems' own Start, each buffer pump is made ready before any board is armed.
			foreach (SubsystemBase subsystem in m_subsystems)
			{
				subsystem.subsystemForwarder.ResetIoCompletion();
				subsystem.subsystemForwarder.ClearChannelFlags();
				subsystem.subsystemForwarder.StartWorkers();
			}
			try
			{
				foreach (int i in DeviceOrder())
				{
					m_device.CollectionDevices[i].SimultaneousStart.PreStart();
				}
			}
			catch (OpenLayers.Base.OlException exception)
			{
				throw new OlException(new OlError((ErrorCode)exception.ErrorCode));
			}
		}

		/// <summary>
		/// Starts the subsystems on the list of every device, the slaves first, so that they
		/// wait for the master.
		/// </summary>
		public void Start()
		{
			try
			{
				foreach (int i in DeviceOrder())
				{
					m_device.CollectionDevices[i].SimultaneousStart.Start();
				}
			}
			catch (OpenLayers.Base.OlException exception)
			{
				throw new OlException(new OlError((ErrorCode)exception.ErrorCode));
			}
		}

		/// <summary>
		/// Creates an array of the subsystems on the simultaneous start list.
		/// </summary>
		/// <returns>An array of subsystems.</returns>
		public SubsystemBase[] GetSubsystemList()
		{
			SubsystemBase[] subs = new SubsystemBase[m_subsystems.Count];
			m_subsystems.CopyTo(subs, 0);
			return subs;
		}

		/// <summary>
		/// Device indexes with the slaves first, in board order, and the master last.
		/// </summary>
		private ArrayList DeviceOrder()
		{
			ArrayList order = new ArrayList();
			for (int i = 0; i < m_device.NumberOfDevices; i++)
			{
				if (i != m_device.MasterIndex)
				{
					order.Add(i);
				}
			}
			order.Add(m_device.MasterIndex);
			return order;
		}
	}
}
