// Stand-in for the product's controls assembly openlayers.Controls.dll, installed apart from this repository.
using System.ComponentModel;
using System.Windows.Forms;

namespace OpenLayers.Controls
{
    [ToolboxItem(true)]
    public class Display : UserControl { }

    [ToolboxItem(true)]
    public class ChannelMeter : Control { }

    [ToolboxItem(false)]
    public class DisplayFrame : Control { }
}
