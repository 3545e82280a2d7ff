using System ;
using System.Runtime.InteropServices ;
using System.ComponentModel.Design ;
using System.Resources ;
using System.IO ;
using System.Collections ;
using System.ComponentModel ;		
using System.Reflection ;
using System.Diagnostics ;

using Microsoft.Win32 ;
using Microsoft.VisualStudio ;
using Microsoft.VisualStudio.Shell ;
using Microsoft.VisualStudio.Shell.Interop ;
using Microsoft.VisualStudio.OLE.Interop ;
using Microsoft.VisualStudio.VSIP ;
using Microsoft.VisualStudio.VSIP.Helper ;
using OLECMD = Microsoft.VisualStudio.OLE.Interop.OLECMD ;
using System.Drawing.Design;
using System.Drawing;


namespace Vsip.MP
{	
	/// <summary>
	/// Defines the GUIDs that we use to identify things
	/// </summary>
	internal class GuidList
	{

        /// <summary>
        /// This value is repeated as a string in RegisterAutoLoad; change both together.
        /// </summary>
        public static readonly Guid guidMPPkg = new Guid("F1536EF8-92EC-443C-9ED7-FDADF150DA82");
        /// <summary>
        /// QueryStatus and Exec compare the incoming group against this GUID.
        /// </summary>
        public static readonly Guid guidMPCmdSet = new Guid("F1536EF9-92EC-443C-9ED7-FDADF150DA82");
		
	}
	
	/// <summary>
	/// Defines the IDs of our menu command and toolbar
	/// </summary>
	internal class PkgCmdIDList 
	{
        /// <summary>
        /// This ID must match the command defined in the menu resource named by
        /// ProvideMenuResource.
        /// </summary>
        public const uint cmdidMyCommand = 0x100;
	};


    #region Package Member Variables

    // These attributes drive registration under the 7.1 registry root and make the package load
    // automatically.
    [InstalledProductRegistration(
         ProductNameResId = 100, ProductDetailsResId = 102, IconResId = 400, ProductId= "1.0" )]
    
    [DefaultRegistryRoot(@"Software\Microsoft\VisualStudio\7.1")]
    
    [RegisterAutoLoad("F1536EF8-92EC-443C-9ED7-FDADF150DA82")]
    
    [RegisterLoadKey(
         "Standard",          // UI Context
         "1.0",               // versions that this registration applies to
         "Open Layers Controls",      // Product Name
         "Example Vendor",  // Company Name
         106)]                // Resource ID for localized company name
    
    [ProvideMenuResource(1000, 1 )]
    
    [Guid("6cdca5cd-c1d9-4796-87d5-e379c767a879")]

    #endregion

	public class MP : Microsoft.VisualStudio.VSIP.Helper.Package
	{

        IVsUIShell uiShell;
		public MP()
		{
            // Trace output goes to the console; AutoFlush writes each line immediately.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Trace.AutoFlush = true;
            // The indent level is shared by all trace output in the process, not just this
            // package.
            Trace.Indent();

            Trace.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
		}
		
		/////////////////////////////////////////////////////////////////////////
		// Overriden Package Implementation
		#region Package Members

        protected override void Initialize()
        {
            Trace.WriteLine(string.Format("Entering Initialize() of: {0}", this.ToString()));

            // Get the tab service
            IVsToolbox tab = (IVsToolbox)this.GetService(typeof(SVsToolbox));
            // Add a new tab
            tab.AddTab("OpenLayers Controls");

            // Get the UIShell
            uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));

            // This method is responsible for locating all the toolbox items this package provides              
            ArrayList items = GenerateToolboxItems();

            // Get the toolbox service 
            IToolboxService toolboxService = GetService(typeof(IToolboxService)) as IToolboxService;

            // Make sure all our items are in the toolbox
            foreach (ToolboxItem item in items)
            {
                // First remove any existing copy of the item from the toolbox.

                foreach (ToolboxItem curItem in toolboxService.GetToolboxItems("OpenLayers Controls"))
                {
                    // Removing every equal item already under the tab keeps repeated loads from
                    // stacking duplicate entries.
                    if (curItem.Equals(item))
                    {
                        toolboxService.RemoveToolboxItem(curItem);
                    }
                }

                // The tab name must match the one passed to AddTab, or the item lands in a
                // different tab.
                toolboxService.AddToolboxItem(item, "OpenLayers Controls");
            }

            // The base initialization runs only after the toolbox work, so an exception above
            // skips it.
            base.Initialize();
        }

		protected override void ResetDefaults (uint flags)
		{
			Trace.WriteLine(string.Format("Entering ResetDefaults() of: {0}", this.ToString()));
		
		}

        protected override int CreateTool(ref Guid guidPersistenceSlot)
        {
            Trace.WriteLine(string.Format("Entering CreateTool() of: {0}", this.ToString()));
            // No tool windows are provided, so every request is refused.
            return VSConstants.E_NOTIMPL;
        }

		protected override void Dispose (bool disposing)
		{
			Trace.WriteLine(string.Format("Entering Dispose() of: {0}", this.ToString()));
	
			base.Dispose(disposing);
		}

        protected override bool QueryClose()
        {
            Trace.WriteLine(string.Format("Entering QueryClose() of: {0}", this.ToString()));

            // Returning true never blocks the IDE from closing.
            return true;
        }

        ///////////////////////////////////////////////////////////////////////
        // IOleCommandTarget
        #region IOleCommandTarget interface overrides

        protected override int QueryStatus(ref Guid guidCmdGroup, uint cmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            Trace.WriteLine(string.Format("Entering QueryStatus() of: {0}", this.ToString()));
            // Without the command array there is nothing to answer, so null is rejected up front.
            if (prgCmds == null) { throw (new ArgumentNullException("QueryStatus")); }

            OLECMDF cmdFlags = 0;
            int returnValue = VSConstants.S_OK;

            if (guidCmdGroup == GuidList.guidMPCmdSet)
            {
                // Only the first entry of prgCmds is read and answered.
                uint commandId = prgCmds[0].cmdID;
                switch (commandId)
                {

                    case PkgCmdIDList.cmdidMyCommand:
                        // The command is reported invisible, so its menu entry stays hidden while
                        // Exec still handles it.
                        cmdFlags = OLECMDF.OLECMDF_INVISIBLE;
                        break;

                    default:
                        returnValue = (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
                        break;

                }
            }
            else
            {
                returnValue = (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;
            }
            // For an unknown group or command, the flags written back stay 0.
            prgCmds[0].cmdf = (uint)cmdFlags;

            return returnValue;
        }

        protected override int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            Trace.WriteLine(string.Format("Entering Exec() of: {0}", this.ToString()));

            int returnValue = VSConstants.S_OK;
            if (guidCmdGroup == GuidList.guidMPCmdSet)
            {
                switch (cmdID)
                {
                    case PkgCmdIDList.cmdidMyCommand:
                        {
                            // Display a message box to prove we were here
                            IVsUIShell shell = (IVsUIShell)GetService(typeof(SVsUIShell));
                            Guid guid = Guid.Empty;
                            // The out argument receives the pressed button and overwrites
                            // returnValue, so on success Exec returns that value rather than S_OK.
                            int result = shell.ShowMessageBox(
                                0, 
                                ref guid,
                                "Open Layers Controls",
                                string.Format("Inside {0}.Exec()", this.ToString()),
                                string.Empty, 
                                0, 
                                OLEMSGBUTTON.OLEMSGBUTTON_OK, 
                                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, 
                                OLEMSGICON.OLEMSGICON_INFO, 
                                0,
                                out returnValue);
                            // A failing HRESULT from the message box is passed straight back to
                            // the caller.
                            if (NativeMethods.Failed(result)) { return result; }
                        }
                        break;

                    default:
                        returnValue = (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
                        break;
                }
            }
            else
            {
                returnValue = (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;
            }
            return returnValue;
        }
        #endregion

		#endregion

        #region Helper Methods
		
        /// <summary>
        /// This method is responsible for scanning the package assembly for all exported toolbox items. 
        /// For each item, create an instance of ToolboxItem and adds it to the ToolboxItem array.
        /// </summary>
        /// <returns>An ArrayList of ToolboxItem objects.</returns>
        private ArrayList GenerateToolboxItems()
        {
            Trace.WriteLine(string.Format("Entering GenerateToolboxItems() of: {0}", this.ToString()));
            
            ArrayList assemblyNames = new ArrayList();

            // Get the path of the controls assembly
            string assemblyPath = GetScopeAssembly();
            Trace.WriteLine(assemblyPath);
            Assembly ass = Assembly.LoadFrom(assemblyPath);
            if (ass != null)
            {
                assemblyNames.Add( ass.FullName );
            }

            // This array is to hold all the ToolboxItem objects that we create
            ArrayList items = new ArrayList();

            // Loop through the AssemblyNames to create our ToolboxItems so the IDE knows what to display
            for (int i = 0; i < assemblyNames.Count; i++)
            {
                // Every pass uses the one loaded assembly; assemblyNames holds at most one name,
                // so the loop runs once, or not at all if nothing was added.
                Assembly assembly = ass;

                // Get all the Exported types from the above assembly
                Type[] types = assembly.GetExportedTypes();

                // We will loop through all the Exported Types and create ToolboxItems from everything that
                // has a ToolboxItem attribute
                foreach (Type type in types)
                {
                    // This grabs all attributes 
                    object[] attrs = type.GetCustomAttributes(typeof(ToolboxItemAttribute), false);

                    // Inherited attributes are ignored, so only types that declare
                    // ToolboxItemAttribute themselves are considered, and only the first one is
                    // read.
                    if (attrs.Length > 0)
                    {
                        ToolboxItemAttribute ta = (ToolboxItemAttribute)attrs[0];

                        // ToolboxItem(false) yields a null item type, which keeps such a type out
                        // of the toolbox.
                        if (ta.ToolboxItemType != null)
                        {
                            // This is one of our ToolboxItems, now get a bit of information so we can create the ToolboxItem object
                            // and add it to our arraylist
                            ToolboxItem item = new ToolboxItem();
                            item.AssemblyName = type.Assembly.GetName();
                            item.DisplayName = type.Name;

                            // Only the shown name changes; TypeName still carries the full type
                            // name used to create the control.
                            if (type.Name == "Display")
                                item.DisplayName = "DT-Display";


                            item.TypeName = type.FullName;
                            
                            // We need to check if the ToolboxItem has an icon, this will cause the control to not appear in the toolbox if not included.
                            object[] bitmaps = type.GetCustomAttributes(typeof(ToolboxBitmapAttribute), false);

                            // With no bitmap attribute, or more than one, Bitmap is left unset.
                            if (bitmaps.Length == 1)
                            {
                                ToolboxBitmapAttribute b = (ToolboxBitmapAttribute)bitmaps[0];
                                item.Bitmap = (Bitmap)b.GetImage(type);
                            }

                            // add the ToolboxItem to the Arrays
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Method for allowing us to use a simple MessageBox for printing out info during debugging
        /// </summary>
        /// <param name="message"></param>
        private void PrintMessage(string message) 
        {
             // The button result and the returned HRESULT are both ignored; uiShell must already
             // be set by Initialize.
             int result;
             Guid guid = Guid.Empty;
             int retVal = uiShell.ShowMessageBox(
                                    0,
                                    ref guid,
                                    "Open Layers Controls",
                                    message,
                                    string.Empty,
                                    0,
                                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST,
                                    OLEMSGICON.OLEMSGICON_INFO,
                                    0,
                                    out result);
        }





        /// <summary>
        /// Retrieves the path of the controls assembly, based on the install path stored in the registry.
        /// </summary>
        private static string GetScopeAssembly()
        {
            Trace.WriteLine(string.Format("Entering GetScopeAssembly()"));
            
            string oclRootPath = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Data Translation\\DotNet\\OLClassLib", false))
            {
                // If the key or its Path value is missing, oclRootPath stays null and Path.Combine
                // throws ArgumentNullException, which leaves Initialize before the toolbox is
                // filled or base.Initialize runs. A Path value that is not a string makes the cast
                // throw instead.
                if (key != null)
                    oclRootPath = (string)key.GetValue("Path", null);
            }

            // Path.Combine adds the separator only when it is missing, so a root of "D:\Lib" or
            // "D:\Lib\" both give "D:\Lib\assemblies\openlayers.Controls.dll".
            return Path.Combine(oclRootPath, "assemblies\\openlayers.Controls.dll");
        }
        #endregion

	}
}
