namespace OpenLayers.DeviceCollection
{
	public sealed class Trigger
	{
		internal Trigger(SubsystemBase owner)
		{
		}
	}
}
