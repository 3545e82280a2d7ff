using System;

namespace Acquisition
{
    /// <summary>
    /// The library's string table is not part of this source. Each id reads back as a token made
    /// from the id alone, shaped as a Guid so that ids parsed with new Guid(...) parse.
    /// </summary>
    internal static class StringTable
    {
        internal static string ReadString(int id)
        {
            return new Guid(id, 0, 0, new byte[8]).ToString();
        }
    }
}
