// Stand-in for the Visual Studio SDK (VSIP Helper package base and interop types) that the package is written against.
using System;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
    }
}

namespace Microsoft.VisualStudio.VSIP
{
    public static class NativeMethods
    {
        public static bool Failed(int hr) => hr < 0;
    }
}

namespace Microsoft.VisualStudio.OLE.Interop
{
    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }

    /// <summary>
    /// Only the invisible flag is declared here, with its SDK value 0x10; the SDK's OLECMDF also
    /// has SUPPORTED (1), ENABLED (2), LATCHED (4), NINCHED (8) and more.
    /// </summary>
    [Flags]
    public enum OLECMDF { OLECMDF_INVISIBLE = 0x10 }

    public static class OleConstants
    {
        public const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);
        public const int OLECMDERR_E_UNKNOWNGROUP = unchecked((int)0x80040104);
    }

    public interface IOleCommandTarget
    {
        int QueryStatus(ref Guid guidCmdGroup, uint cmds, OLECMD[] prgCmds, IntPtr pCmdText);
        int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut);
    }
}

namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface SVsToolbox { }
    public interface SVsUIShell { }

    public interface IVsToolbox
    {
        int AddTab(string lpszTab);
    }

    public enum OLEMSGBUTTON { OLEMSGBUTTON_OK }
    public enum OLEMSGDEFBUTTON { OLEMSGDEFBUTTON_FIRST }
    public enum OLEMSGICON { OLEMSGICON_INFO }

    public interface IVsUIShell
    {
        int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile,
            uint dwHelpContextID, OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult);
    }

    // What the IDE calls on a package it loads.
    public interface IVsPackage
    {
        /// <summary>
        /// Takes System.IServiceProvider here, where the SDK's SetSite takes the OLE
        /// IServiceProvider, which looks services up by GUID through QueryService.
        /// </summary>
        int SetSite(IServiceProvider site);
        int QueryClose(out int pfCanClose);
        int Close();
        int CreateTool(ref Guid rguidPersistenceSlot);
        int ResetDefaults(uint grfFlags);
    }
}

namespace Microsoft.VisualStudio.Shell
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public int ProductNameResId { get; set; }
        public int ProductDetailsResId { get; set; }
        public int IconResId { get; set; }
        public string ProductId { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        /// <summary>
        /// These registration attribute constructors drop their arguments, while the SDK's keep
        /// them so registration tools can write them to the registry.
        /// </summary>
        public DefaultRegistryRootAttribute(string root) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAutoLoadAttribute : Attribute
    {
        public RegisterAutoLoadAttribute(string cmdUiContextGuid) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterLoadKeyAttribute : Attribute
    {
        public RegisterLoadKeyAttribute(string uiContext, string versions, string productName, string companyName, int companyResId) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(int resourceId, int version) { }
    }
}

namespace Microsoft.VisualStudio.VSIP.Helper
{
    public abstract class Package : IVsPackage, IOleCommandTarget, IDisposable
    {
        IServiceProvider site;

        public object GetService(Type serviceType) => site?.GetService(serviceType);

        protected virtual void Initialize() { }
        protected virtual void ResetDefaults(uint flags) { }
        protected virtual int CreateTool(ref Guid persistenceSlot) => VSConstants.E_NOTIMPL;
        protected virtual bool QueryClose() => true;
        protected virtual void Dispose(bool disposing) => site = null;

        protected virtual int QueryStatus(ref Guid guidCmdGroup, uint cmds, OLECMD[] prgCmds, IntPtr pCmdText)
            => OleConstants.OLECMDERR_E_UNKNOWNGROUP;

        protected virtual int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
            => OleConstants.OLECMDERR_E_UNKNOWNGROUP;

        public void Dispose() => Dispose(true);

        int IVsPackage.SetSite(IServiceProvider sp)
        {
            site = sp;
            Initialize();
            return VSConstants.S_OK;
        }

        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = QueryClose() ? 1 : 0;
            return VSConstants.S_OK;
        }

        int IVsPackage.Close()
        {
            Dispose();
            return VSConstants.S_OK;
        }

        int IVsPackage.CreateTool(ref Guid slot) => CreateTool(ref slot);

        int IVsPackage.ResetDefaults(uint flags)
        {
            ResetDefaults(flags);
            return VSConstants.S_OK;
        }

        int IOleCommandTarget.QueryStatus(ref Guid g, uint cmds, OLECMD[] prgCmds, IntPtr text) => QueryStatus(ref g, cmds, prgCmds, text);

        int IOleCommandTarget.Exec(ref Guid g, uint id, uint opt, IntPtr pvaIn, IntPtr pvaOut) => Exec(ref g, id, opt, pvaIn, pvaOut);
    }
}
