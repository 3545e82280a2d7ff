namespace OpenLayers.Base
{
    public partial class ImnModuleDeviceChannelProperties
    {
    }
}
