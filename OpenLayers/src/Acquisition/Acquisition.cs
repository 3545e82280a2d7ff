/*
 * Converts raw device data into .NET values and defines the numeric codes used around it.
 * BitsToFloat rebuilds a 32-bit IEEE 754 single-precision bit pattern into a double by hand: it
 * splits out the sign, exponent and mantissa fields and then sums the mantissa bits one at a time.
 * ByteToChar maps small codes to characters through a fixed table. Both methods are static, keep
 * no state and do not depend on each other. The remaining types are enums and constant holders
 * whose members are pinned to fixed numbers.
 */
using System;

namespace Acquisition
{
    internal class ConversionHelpers
    {
        /// <summary>
        /// Sums the set mantissa bits as binary fractions, then scales by the sign and a power of
        /// two. For example, 0x3FC00000 has sign 0, exponent 127 and mantissa bit 22 set, so
        /// fraction = 1.5 and the result is 1.5 × 2^0 = 1.5.
        /// </summary>
        public static double BitsToFloat(int bits)
        {
            // The int is widened to long and sign-extended before the mask is applied. Any
            // negative input therefore matches 0x80000000L and gives sign 1.
            int sign = (bits & 0x80000000L) == 0x80000000L ? 1 : 0;
            // Shift binds tighter than &, so this reads the 8 bits above the mantissa. The mask
            // drops the sign bits that the arithmetic shift copies in.
            int exponent = bits >> 23 & 0xFF;
            int mantissa = bits & 0x7FFFFF;
            // Starts at 1.0 because the leading 1 of the mantissa is implicit, except when the
            // exponent field is 0 (zero and subnormal values), where it starts at 0.0.
            double fraction = exponent == 0 ? 0.0 : 1.0;
            int position = 1;
            // Walks from bit 22 down to bit 0. Bit 22 adds 1/2, bit 21 adds 1/4, and bit 0 adds
            // 2^-23, so mantissa 0x400000 contributes exactly 0.5.
            for (int bit = 22; bit >= 0; bit--)
            {
                if ((mantissa & (1 << bit)) == (1 << bit))
                {
                    fraction += 1.0 / (1 << position);
                }
                position++;
            }
            // An exponent field of 0 uses a fixed power of -126; every other field subtracts the
            // bias 127. For example, 0xC0000000 gives sign 1, exponent 128 and fraction 1.0, so
            // the result is -1 × 1 × 2^1 = -2.0.
            return Math.Pow(-1.0, sign) * fraction * Math.Pow(2.0, exponent == 0 ? -126 : exponent - 127);
        }

        /// <summary>
        /// Codes 1–26 are shifted up by 64, so 1 becomes 65 ('A') and 26 becomes 90 ('Z'). Codes 0
        /// and 31 give a space, and 27–30 each map to one fixed code. Every code above 31 matches
        /// neither the if nor any case, so it keeps the initial value and also gives a space.
        /// </summary>
        public static char ByteToChar(byte code)
        {
            byte result = 32;
            if (code >= 1 && code <= 26)
            {
                result = (byte)(code + 64);
            }
            else
            {
                switch (code)
                {
                    case 0:
                    case 31:
                        result = 32;
                        break;
                    case 27:
                        result = 198;
                        break;
                    case 28:
                        result = 216;
                        break;
                    case 29:
                        result = 197;
                        break;
                    case 30:
                        result = 38;
                        break;
                }
            }
            // Convert.ToChar on a byte returns the char with the same numeric value, so every
            // result lies in the range 0–255.
            return Convert.ToChar(result);
        }
    }

    internal enum ChannelStatus
    {
        Ok = 1100,
        Busy = 1101,
        Fault = 1102
    }

    internal enum ResponseStatus
    {
        Accepted = 1300,
        Pending = 1301,
        Rejected = 1302
    }

    /// <summary>
    /// Has 55 members, and each name's suffix equals its value, from 0 through 54.
    /// </summary>
    internal enum ChannelIndex
    {
        Channel0 = 0,
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
        Channel5 = 5,
        Channel6 = 6,
        Channel7 = 7,
        Channel8 = 8,
        Channel9 = 9,
        Channel10 = 10,
        Channel11 = 11,
        Channel12 = 12,
        Channel13 = 13,
        Channel14 = 14,
        Channel15 = 15,
        Channel16 = 16,
        Channel17 = 17,
        Channel18 = 18,
        Channel19 = 19,
        Channel20 = 20,
        Channel21 = 21,
        Channel22 = 22,
        Channel23 = 23,
        Channel24 = 24,
        Channel25 = 25,
        Channel26 = 26,
        Channel27 = 27,
        Channel28 = 28,
        Channel29 = 29,
        Channel30 = 30,
        Channel31 = 31,
        Channel32 = 32,
        Channel33 = 33,
        Channel34 = 34,
        Channel35 = 35,
        Channel36 = 36,
        Channel37 = 37,
        Channel38 = 38,
        Channel39 = 39,
        Channel40 = 40,
        Channel41 = 41,
        Channel42 = 42,
        Channel43 = 43,
        Channel44 = 44,
        Channel45 = 45,
        Channel46 = 46,
        Channel47 = 47,
        Channel48 = 48,
        Channel49 = 49,
        Channel50 = 50,
        Channel51 = 51,
        Channel52 = 52,
        Channel53 = 53,
        Channel54 = 54
    }

    /// <summary>
    /// Has twelve members numbered from 0, so the last one is 11.
    /// </summary>
    internal enum MonthOfYear
    {
        Month0 = 0,
        Month1 = 1,
        Month2 = 2,
        Month3 = 3,
        Month4 = 4,
        Month5 = 5,
        Month6 = 6,
        Month7 = 7,
        Month8 = 8,
        Month9 = 9,
        Month10 = 10,
        Month11 = 11
    }

    /// <summary>
    /// Has 91 members, and each name's suffix equals its value, from 0 through 90.
    /// </summary>
    internal enum RegisterAddress
    {
        Register0 = 0,
        Register1 = 1,
        Register2 = 2,
        Register3 = 3,
        Register4 = 4,
        Register5 = 5,
        Register6 = 6,
        Register7 = 7,
        Register8 = 8,
        Register9 = 9,
        Register10 = 10,
        Register11 = 11,
        Register12 = 12,
        Register13 = 13,
        Register14 = 14,
        Register15 = 15,
        Register16 = 16,
        Register17 = 17,
        Register18 = 18,
        Register19 = 19,
        Register20 = 20,
        Register21 = 21,
        Register22 = 22,
        Register23 = 23,
        Register24 = 24,
        Register25 = 25,
        Register26 = 26,
        Register27 = 27,
        Register28 = 28,
        Register29 = 29,
        Register30 = 30,
        Register31 = 31,
        Register32 = 32,
        Register33 = 33,
        Register34 = 34,
        Register35 = 35,
        Register36 = 36,
        Register37 = 37,
        Register38 = 38,
        Register39 = 39,
        Register40 = 40,
        Register41 = 41,
        Register42 = 42,
        Register43 = 43,
        Register44 = 44,
        Register45 = 45,
        Register46 = 46,
        Register47 = 47,
        Register48 = 48,
        Register49 = 49,
        Register50 = 50,
        Register51 = 51,
        Register52 = 52,
        Register53 = 53,
        Register54 = 54,
        Register55 = 55,
        Register56 = 56,
        Register57 = 57,
        Register58 = 58,
        Register59 = 59,
        Register60 = 60,
        Register61 = 61,
        Register62 = 62,
        Register63 = 63,
        Register64 = 64,
        Register65 = 65,
        Register66 = 66,
        Register67 = 67,
        Register68 = 68,
        Register69 = 69,
        Register70 = 70,
        Register71 = 71,
        Register72 = 72,
        Register73 = 73,
        Register74 = 74,
        Register75 = 75,
        Register76 = 76,
        Register77 = 77,
        Register78 = 78,
        Register79 = 79,
        Register80 = 80,
        Register81 = 81,
        Register82 = 82,
        Register83 = 83,
        Register84 = 84,
        Register85 = 85,
        Register86 = 86,
        Register87 = 87,
        Register88 = 88,
        Register89 = 89,
        Register90 = 90
    }

    internal enum Polarity
    {
        Neutral = 0,
        Positive = 1,
        Negative = 2
    }

    internal struct ControlFlags
    {
        /// <summary>
        /// Both constants hold 16384, which is bit 14 alone.
        /// </summary>
        internal const uint ReadMask = 16384u;
        internal const uint WriteMask = 16384u;

        internal enum RunState
        {
            Idle = 0,
            Active = 1,
            Paused = 2,
            Stopping = 3,
            Reset = 4
        }
    }

    internal struct StatusFlags
    {
        internal const uint BaseFlag = 16384u;
        internal const uint ExtendedFlag = 258u;
        /// <summary>
        /// 16388 is BaseFlag (16384) plus 4, meaning bits 14 and 2 are set.
        /// </summary>
        internal const uint CombinedFlag = 16388u;

        internal enum Step
        {
            Step0 = 0,
            Step1 = 1,
            Step2 = 2,
            Step3 = 3,
            Step4 = 4,
            Step5 = 5,
            Step6 = 6,
            Step7 = 7
        }
    }

    [Flags]
    internal enum Capability
    {
        Option0 = 1124,
        Option1 = 1125,
        Option2 = 1126,
        Option3 = 1127,
        Option4 = 1128,
        Option5 = 1129,
        Option6 = 1130,
        Option7 = 1131,
        Option8 = 1132,
        Option9 = 1135,
        Option10 = 1136,
        Option11 = 1137,
        Option12 = 1138
    }

    internal enum Direction
    {
        Input = 0,
        Output = 1,
        Bidirectional = 2
    }

    internal enum WaveType
    {
        Standard = 1000,
        Extended = 1002
    }
}
