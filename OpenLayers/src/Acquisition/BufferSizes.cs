/*
 * Holds two fixed buffer lengths, 1024 and 256, as compile-time constants.
 */
namespace Acquisition
{
    internal class BufferSizes
    {
        public const int BufferSizeLarge = 1024;
        public const int BufferSizeSmall = 256;

    }
}
