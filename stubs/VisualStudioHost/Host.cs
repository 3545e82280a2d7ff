// Stand-in for the Visual Studio IDE: sites the package with a toolbox and a UI shell, loads it, routes commands to it, closes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioHost
{
    public class Toolbox : IVsToolbox, IToolboxService
    {
        public readonly List<string> Tabs = new List<string>();
        public readonly List<KeyValuePair<string, ToolboxItem>> Items = new List<KeyValuePair<string, ToolboxItem>>();

        public int AddTab(string tab)
        {
            if (!Tabs.Contains(tab)) Tabs.Add(tab);
            return VSConstants.S_OK;
        }

        public ToolboxItem[] InTab(string tab) => Items.Where(p => p.Key == tab).Select(p => p.Value).ToArray();
        public ToolboxItemCollection GetToolboxItems(string category) => new ToolboxItemCollection(InTab(category));
        public void AddToolboxItem(ToolboxItem item, string category) => Items.Add(new KeyValuePair<string, ToolboxItem>(category, new Item(item)));
        public void RemoveToolboxItem(ToolboxItem item) => Items.RemoveAll(p => p.Value == item);

        public CategoryNameCollection CategoryNames => throw new NotImplementedException();
        public string SelectedCategory { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void AddCreator(ToolboxItemCreatorCallback creator, string format) => throw new NotImplementedException();
        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host) => throw new NotImplementedException();
        public void AddLinkedToolboxItem(ToolboxItem item, IDesignerHost host) => throw new NotImplementedException();
        public void AddLinkedToolboxItem(ToolboxItem item, string category, IDesignerHost host) => throw new NotImplementedException();
        public void AddToolboxItem(ToolboxItem item) => throw new NotImplementedException();
        public ToolboxItem DeserializeToolboxItem(object data) => throw new NotImplementedException();
        public ToolboxItem DeserializeToolboxItem(object data, IDesignerHost host) => throw new NotImplementedException();
        public ToolboxItem GetSelectedToolboxItem() => throw new NotImplementedException();
        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host) => throw new NotImplementedException();
        public ToolboxItemCollection GetToolboxItems() => throw new NotImplementedException();
        public ToolboxItemCollection GetToolboxItems(IDesignerHost host) => throw new NotImplementedException();
        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host) => throw new NotImplementedException();
        public bool IsSupported(object serializedObject, IDesignerHost host) => throw new NotImplementedException();
        public bool IsSupported(object serializedObject, ICollection filterAttributes) => throw new NotImplementedException();
        public bool IsToolboxItem(object serializedObject) => throw new NotImplementedException();
        public bool IsToolboxItem(object serializedObject, IDesignerHost host) => throw new NotImplementedException();
        public void Refresh() => throw new NotImplementedException();
        public void RemoveCreator(string format) => throw new NotImplementedException();
        public void RemoveCreator(string format, IDesignerHost host) => throw new NotImplementedException();
        public void RemoveToolboxItem(ToolboxItem item, string category) => throw new NotImplementedException();
        public void SelectedToolboxItemUsed() => throw new NotImplementedException();
        public object SerializeToolboxItem(ToolboxItem item) => throw new NotImplementedException();
        public bool SetCursor() => throw new NotImplementedException();
        public void SetSelectedToolboxItem(ToolboxItem item) => throw new NotImplementedException();
    }

    // Mono's ToolboxItem.Equals compares AssemblyName by reference, so an item made anew never equals a kept one;
    // the toolbox hands back its items with the value equality they have on .NET Framework.
    class Item : ToolboxItem
    {
        public Item(ToolboxItem i)
        {
            AssemblyName = i.AssemblyName;
            DisplayName = i.DisplayName;
            TypeName = i.TypeName;
        }

        public override bool Equals(object o) =>
            o is ToolboxItem t && t.TypeName == TypeName && t.DisplayName == DisplayName && t.AssemblyName?.FullName == AssemblyName?.FullName;

        public override int GetHashCode() => TypeName?.GetHashCode() ?? 0;
    }

    public class UIShell : IVsUIShell
    {
        public string LastBox;

        public int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile,
            uint dwHelpContextID, OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult)
        {
            // No dialog is shown: the text is written to the console, kept in LastBox, and OK is
            // reported at once, where the IDE shows a modal box and returns the button the user
            // chose.
            Console.WriteLine(LastBox = $"[message box] {pszTitle}: {pszText} ({msgbtn}, {msgicon})");
            pnResult = 1; // IDOK: the user pressed OK
            return VSConstants.S_OK;
        }
    }

    public class Site : Dictionary<Type, object>, IServiceProvider
    {
        public Site(Toolbox toolbox, UIShell shell)
        {
            Add(typeof(SVsToolbox), toolbox);
            Add(typeof(IToolboxService), toolbox);
            Add(typeof(SVsUIShell), shell);
        }

        public object GetService(Type serviceType) => TryGetValue(serviceType, out var s) ? s : null;
    }

    public static class Program
    {
        public static readonly Guid CmdSet = new Guid("F1536EF9-92EC-443C-9ED7-FDADF150DA82");

        // Usage: VisualStudioHost.exe [command id ...], ids in hex (0x100) of the package's command set.
        public static void Main(string[] args)
        {
            var toolbox = new Toolbox();
            var package = new Vsip.MP.MP();
            IVsPackage ivs = package;
            IOleCommandTarget target = package;
            ivs.SetSite(new Site(toolbox, new UIShell()));

            foreach (var tab in toolbox.Tabs)
            {
                Console.WriteLine($"Toolbox tab \"{tab}\":");
                foreach (var item in toolbox.InTab(tab))
                    Console.WriteLine($"  {item.DisplayName} ({item.TypeName})");
            }

            foreach (var arg in args)
            {
                uint id = Convert.ToUInt32(arg, 16);
                var group = CmdSet;
                var cmds = new[] { new OLECMD { cmdID = id } };
                int hr = target.QueryStatus(ref group, 1, cmds, IntPtr.Zero);
                Console.WriteLine($"QueryStatus 0x{id:X}: 0x{hr:X8}, flags 0x{cmds[0].cmdf:X}");
                // Exec runs for each id whatever QueryStatus returned or flagged, unlike the IDE,
                // which runs only commands a user invokes.
                hr = target.Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
                Console.WriteLine($"Exec 0x{id:X}: 0x{hr:X8}");
            }

            // The QueryClose answer is only printed; Close runs either way, while the IDE does not
            // go on closing when a package says it cannot close.
            ivs.QueryClose(out int canClose);
            Console.WriteLine($"QueryClose: {canClose == 1}");
            ivs.Close();
        }
    }
}
