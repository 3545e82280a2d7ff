namespace OpenLayers.Base
{
    /// <summary>
    /// Detail texts that TriggeredScan prepends to its errors.
    /// </summary>
    internal static class ResourceStrings
    {
        internal const string ERRMSG_NOTSUPPORTED = "Triggered scan is not supported: ";
        internal const string ERRMSG_BADMULTISCANCOUNT = "Invalid multiscan count: ";
        internal const string ERRMSG_BADTRIGGERSOURCE = "Invalid retrigger source: ";
        internal const string ERRMSG_RETRIGGERFREQNOTSUPPORTED = "Retrigger frequency is not supported";
    }
}
