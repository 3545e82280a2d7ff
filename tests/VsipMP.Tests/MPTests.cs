/*
 * Exercises a Visual Studio package through its IVsPackage and IOleCommandTarget interfaces, with
 * a toolbox and a shell handed to it by SetSite. Each test re-sites the one shared package, then
 * checks the toolbox tabs it fills, the codes and flags it returns for commands in its own or a
 * random group, and the message box text the shell records.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using VisualStudioHost;
using Vsip.MP;
using Xunit;

// Needs the controls stand-in installed (stubs/Controls/install.sh), as test.sh does.
public class MPTests
{
    const int NotSupported = OleConstants.OLECMDERR_E_NOTSUPPORTED, UnknownGroup = OleConstants.OLECMDERR_E_UNKNOWNGROUP;
    readonly Toolbox toolbox = new Toolbox();
    readonly UIShell shell = new UIShell();
    /// <summary>
    /// Being static, the package keeps its own state between tests, while each test instance gets a
    /// fresh toolbox and shell.
    /// </summary>
    static readonly MP mp = new MP(); // one package, loaded anew for each test

    public MPTests() => Load();

    void Load() => ((IVsPackage)mp).SetSite(new Site(toolbox, shell));

    /// <summary>
    /// A new Guid never equals the package's command set, so passing false drives the unknown-group
    /// path.
    /// </summary>
    static Guid Group(bool ours) => ours ? Program.CmdSet : Guid.NewGuid();

    [Fact]
    public void Initialize_fills_the_tab_once_with_the_toolbox_controls()
    {
        // The constructor has already loaded once, so this second load checks the tab is not added
        // or filled twice.
        Load();
        Assert.Equal(new[] { "OpenLayers Controls" }, toolbox.Tabs);
        var items = toolbox.InTab("OpenLayers Controls").OrderBy(i => i.DisplayName).Select(i => i.DisplayName + "=" + i.TypeName);
        Assert.Equal(new[] { "ChannelMeter=OpenLayers.Controls.ChannelMeter", "DT-Display=OpenLayers.Controls.Display" }, items);
    }

    [Theory]
    [InlineData(0x100, true, VSConstants.S_OK, 0x10)]
    [InlineData(0x200, true, NotSupported, 0)]
    [InlineData(0x100, false, UnknownGroup, 0)]
    public void QueryStatus_answers_the_command(uint id, bool ours, int hr, uint flags)
    {
        var group = Group(ours);
        // cmdf starts at 0xFF, so the flags check shows the package overwrote it, e.g. to 0 for
        // the unsupported id 0x200.
        var cmds = new[] { new OLECMD { cmdID = id, cmdf = 0xFF } };
        Assert.Equal(hr, ((IOleCommandTarget)mp).QueryStatus(ref group, 1, cmds, IntPtr.Zero));
        Assert.Equal(flags, cmds[0].cmdf);
    }

    [Fact]
    public void QueryStatus_refuses_a_null_array()
    {
        var group = Group(true);
        Assert.Throws<ArgumentNullException>(() => ((IOleCommandTarget)mp).QueryStatus(ref group, 0, null, IntPtr.Zero));
    }

    [Theory]
    [InlineData(0x100, true, 1)] // the box's IDOK
    [InlineData(0x200, true, NotSupported)]
    [InlineData(0x100, false, UnknownGroup)]
    public void Exec_shows_the_box_for_the_command_only(uint id, bool ours, int hr)
    {
        var group = Group(ours);
        Assert.Equal(hr, ((IOleCommandTarget)mp).Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero));
        // Only the handled command (result 1) shows a box; in every other case LastBox stays null.
        Assert.Equal(hr == 1 ? "[message box] Open Layers Controls: Inside Vsip.MP.MP.Exec() (OLEMSGBUTTON_OK, OLEMSGICON_INFO)" : null, shell.LastBox);
    }

    [Fact]
    public void CreateTool_is_not_implemented()
    {
        var slot = Guid.NewGuid();
        Assert.Equal(VSConstants.E_NOTIMPL, ((IVsPackage)mp).CreateTool(ref slot));
    }
}
