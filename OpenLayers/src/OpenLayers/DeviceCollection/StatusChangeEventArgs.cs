namespace OpenLayers.DeviceCollection
{
	/// <summary>
	/// Parameters of a status change notification.
	/// </summary>
	public class StatusChangeEventArgs : GeneralEventArgs
	{
		internal StatusChangeEventArgs(SubsystemBase subsystem)
			: base(subsystem)
		{
		}
	}
}
