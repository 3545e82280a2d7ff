/*
 * Converts between doubles and a 64-bit fixed-point value whose signed upper 32 bits hold the
 * whole part and unsigned lower 32 bits the fraction. It also declares explicit-layout structs
 * that read the same bytes as different types. All methods are static, and both directions scale
 * the fraction by 0xFFFFFFFF.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquisition
{
    internal class ValueConverter
    {
        private const uint MAX_UINT32 = 0xffffffff;

        public ValueConverter()
        {
        }

        public static bool BitsEqual(FrequencyValue a, FrequencyValue b)
        {
            // Compares all 64 bits at once through the overlaid LongValue, so it is true only when
            // both parts match.
            return (a.LongValue == b.LongValue);
        }

        public static void SplitDouble(double a, ref FrequencyValue b)
        {
            // The int cast truncates toward zero and the scaled fraction is truncated again by the
            // uint cast: 2.5 gives HighPart 2 and LowPart 2147483647, from 2147483647.5.
            b.HighPart = (int)a;
            b.LowPart = (uint)((a - (int)a) * (double)MAX_UINT32);
        }

        public static void CombineDouble(FrequencyValue a, ref double b)
        {
            // Reverses SplitDouble up to that truncation: HighPart 2 and LowPart 2147483647 give
            // about 2.49999999988.
            b = a.HighPart + (a.LowPart / (double)MAX_UINT32);
        }

        /// <summary>
        /// Converts a 64-bit fixed-point value to double.
        /// </summary>
        /// <param name="a">fixed-point value</param>
        /// <param name="b">double ref</param>
        public static void CombineDoubleParts(FrequencyValue a, ref double b)
        {
            // Same arithmetic as CombineDouble.
            b = a.HighPart + (a.LowPart / (double)MAX_UINT32);
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct FrequencyField
        {
            /// <summary>
            /// Both fields start at offset 0, so writing FloatValue and reading IntBits gives the
            /// raw IEEE 754 bits of the single, and the reverse.
            /// </summary>
            [FieldOffset(0)]
            public int IntBits;
            [FieldOffset(0)]
            public Single FloatValue;
        }

        [StructLayout(LayoutKind.Explicit, Size = 8, Pack = 8)]
        public struct FrequencyValue
        {
            [FieldOffset(0)]
            public long LongValue;
            /// <summary>
            /// On little-endian Windows, LowPart overlays the low 32 bits of LongValue and HighPart
            /// the high 32, so LongValue equals HighPart * 2^32 + LowPart.
            /// </summary>
            [FieldOffset(0)]
            public uint LowPart;
            [FieldOffset(4)]
            public int HighPart;
        }

        /// <summary>
        /// The driver's filter settings block: 144 bytes, 8-byte aligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 144)]
        public struct FilterValue
        {
            /// <summary>
            /// Only the first 8 bytes are named; the other 136 of the declared 144 are reachable
            /// only as raw memory.
            /// </summary>
            public long LongValue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LongRecord
        {
            /// <summary>
            /// Thirteen sequential longs, 104 bytes with no padding.
            /// </summary>
            public long Value0;
            public long Value1;
            public long Value2;
            public long Value3;
            public long Value4;
            public long Value5;
            public long Value6;
            public long Value7;
            public long Value8;
            public long Value9;
            public long Value10;
            public long Value11;
            public long Value12;
        }
    }
}
