namespace OpenLayers.DeviceCollection
{
	public sealed class SimultaneousStart
	{
		internal SimultaneousStart(Device device)
		{
		}
	}
}
