/*
 * A single shared ErrorInfo turns a LOCI id into its detail text; Format returns the enum member's
 * own name, so NonInternalClockFrequency gives the text "NonInternalClockFrequency".
 */
namespace OpenLayers.ZenreLia.Util
{
    /// <summary>
    /// Detail texts of the library's errors, by id.
    /// </summary>
    internal enum LOCI
    {
        NonInternalClockFrequency,
        ClockSourceNotSupported
    }

    internal sealed class ErrorInfo
    {
        private static readonly ErrorInfo instance = new ErrorInfo();

        private ErrorInfo() { }

        internal static ErrorInfo Instance()
        {
            return instance;
        }

        internal string Format(LOCI id)
        {
            return id.ToString();
        }
    }
}

namespace OpenLayers.ZenreLia.DtAds { }

namespace OpenLayers.ZenreLia.DtEnums { }
