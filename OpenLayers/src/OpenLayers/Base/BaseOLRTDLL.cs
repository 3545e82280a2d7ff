using System.Security;

namespace OpenLayers.Base
{
    public partial class BaseOLRTDLL
    {
    
    }
}
