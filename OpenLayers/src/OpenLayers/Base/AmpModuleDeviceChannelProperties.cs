namespace OpenLayers.Base
{
    public partial class AmpModuleDeviceChannelProperties
    {
    }
}
