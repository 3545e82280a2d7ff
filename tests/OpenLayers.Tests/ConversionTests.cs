using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Acquisition;
using OpenLayers.Base;
using OpenLayers.ZenreLia;
using Xunit;
using Enc = OpenLayers.Base.Encoding;
using TC = OpenLayers.Base.ThermocoupleType;
using TU = OpenLayers.Base.TemperatureUnit;

public class ConversionTests
{
    // An analog input with a ±10 V range and no device: only the fields the conversions read are set.
    static AnalogSubsystem Sub(Enc enc, int res)
    {
        var s = (AnalogSubsystem)FormatterServices.GetUninitializedObject(typeof(AnalogInputSubsystem));
        GC.SuppressFinalize(s);
        Type a = typeof(AnalogSubsystem), b = typeof(SubsystemBase);
        foreach (var (t, f, v) in new (Type, string, object)[] { (a, "numberOfRanges", 1), (a, "currentRangeMin", -10.0),
            (a, "currentRangeMax", 10.0), (a, "valuePerIncrement", 20 / Math.Pow(2, res)), (a, "maxCode", (uint)(Math.Pow(2, res) - 1)),
            (b, "mEncoding", enc), (b, "mResolution", (short)res) })
            t.GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, v);
        return s;
    }

    static long Bits(long code, int res) => code & ((1L << res) - 1);

    // Binary: code 0 is -10 V, one count is 20 V / 2^n. Two's complement: 0 is 0 V, the sign bit is the negative half.
    [Theory]
    [InlineData(Enc.Binary, 12, 3072, 5.0)] [InlineData(Enc.Binary, 32, 1 << 30, -5.0)]
    [InlineData(Enc.TwosComplement, 16, 0xC000, -5.0)] [InlineData(Enc.TwosComplement, 16, 0x4000, 5.0)]
    [InlineData(Enc.TwosComplement, 32, 1 << 30, 5.0)]
    public void Raw_and_volts_convert_both_ways(Enc enc, int res, int code, double volts)
    {
        var s = Sub(enc, res);
        Assert.Equal(volts, Utility.RawValueToVolts(code, enc, -10, 10, res), 9);
        Assert.Equal(volts, s.RawValueToVolts(code, 1.0), 9);
        Assert.Equal(code, Bits(Utility.VoltsToRawValue(volts, enc, -10, 10, res), res));
        Assert.Equal(code, Bits(s.VoltsToRawValue(volts, 1.0), res));
    }

    [Theory]
    [InlineData(Enc.Binary, 0xFFFF, 0)]
    [InlineData(Enc.TwosComplement, 0x7FFF, 0x8000)]
    public void Volts_outside_the_range_give_the_end_codes(Enc enc, int top, int bottom)
    {
        var s = Sub(enc, 16);
        Assert.Equal(top, Bits(Utility.VoltsToRawValue(11, enc, -10, 10, 16), 16));
        Assert.Equal(bottom, Bits(Utility.VoltsToRawValue(-11, enc, -10, 10, 16), 16));
        Assert.Equal(top, Bits(s.VoltsToRawValue(11, 1), 16));
        Assert.Equal(bottom, Bits(s.VoltsToRawValue(-11, 1), 16));
    }

    // Input volts = converter volts / gain; sensor value = volts * sensor gain + sensor offset.
    [Fact]
    public void Gain_divides_and_sensor_scaling_applies_after_it()
    {
        Assert.Equal(2.5, Sub(Enc.Binary, 16).RawValueToVolts(0xC000, 2.0), 9);
        Assert.Equal(253.0, Sub(Enc.Binary, 16).RawValueToSensor(0xC000, 2.0, 100, 3), 9);
        Assert.Equal(-497.0, Sub(Enc.TwosComplement, 16).RawValueToSensor(0xC000, 1.0, 100, 3), 9);
        // Back to a code, the gain multiplies.
        Assert.Equal(0xC000, Sub(Enc.Binary, 16).VoltsToRawValue(2.5, 2.0));
        Assert.Equal(0x4000, Sub(Enc.TwosComplement, 16).VoltsToRawValue(2.5, 2.0));
    }

    [Fact]
    public void Non_positive_gain_is_InvalidGain()
    {
        var s = Sub(Enc.Binary, 16);
        foreach (Action f in new Action[] { () => s.RawValueToVolts(0, 0.0), () => s.VoltsToRawValue(0, -1), () => s.RawValueToSensor(0, 1, 0, 0) })
            Assert.Equal(ErrorCode.InvalidGain, Assert.Throws<OlException>(f).ErrorCode);
    }

    [Theory]
    [InlineData(0, -10, 10, ErrorCode.InvalidResolution)]
    [InlineData(33, -10, 10, ErrorCode.InvalidResolution)]
    [InlineData(16, 10, 10, ErrorCode.InvalidRange)]
    public void Bad_resolution_or_range_is_refused(int res, double min, double max, ErrorCode code)
    {
        Assert.Equal(code, Assert.Throws<OlException>(() => Utility.RawValueToVolts(0, Enc.Binary, min, max, res)).ErrorCode);
        Assert.Equal(code, Assert.Throws<OlException>(() => Utility.VoltsToRawValue(0, Enc.Binary, min, max, res)).ErrorCode);
    }

    // NIST ITS-90 tables, mV at °C (reference junction 0 °C); the public API works in mV. 100 °C = 212 °F = 373.15 K.
    [Theory]
    [InlineData(TC.K, -100, -3.554)] [InlineData(TC.K, 100, 4.096)] [InlineData(TC.K, 1000, 41.276)]
    [InlineData(TC.K, 212, 4.096, TU.Fahrenheit)] [InlineData(TC.K, 373.15, 4.096, TU.Kelvin)]
    [InlineData(TC.J, -100, -4.633)] [InlineData(TC.J, 100, 5.269)] [InlineData(TC.J, 1000, 57.953)]
    [InlineData(TC.T, -100, -3.379)] [InlineData(TC.T, 300, 14.862)]
    [InlineData(TC.E, -100, -5.237)] [InlineData(TC.E, 100, 6.319)]
    [InlineData(TC.N, -100, -2.407)] [InlineData(TC.N, 100, 2.774)] [InlineData(TC.N, 1000, 36.256)]
    [InlineData(TC.R, 100, 0.647)] [InlineData(TC.R, 1500, 17.451)]
    [InlineData(TC.S, 1000, 9.587)] [InlineData(TC.S, 1500, 15.582)]
    [InlineData(TC.B, 500, 1.242)] [InlineData(TC.B, 1500, 10.099)]
    public void Thermocouple_matches_NIST_both_ways(TC type, double t, double mV, TU unit = TU.Celsius)
    {
        Assert.Equal(mV, Utility.ConvertTemperatureToVolts(type, unit, t), 0.001);
        Assert.Equal(t, Utility.ConvertVoltsToTemperature(type, unit, mV), 0.15);
    }

    // Hot junction 100 °C, cold junction 25 °C (1.000 mV): the wire reads 3.096 mV and the cold EMF is added back.
    [Fact]
    public void Cold_junction_emf_is_added_in_volts()
    {
        double cold = ThermocoupleTables.TemperatureToVoltage(TC.K, 25.0);
        Assert.Equal(0.001000, cold, 0.000002);
        Assert.Equal(100.0, ThermocoupleTables.VoltageToTemperature(TC.K, 0.003096 + cold), 0.1);
    }

    // NIST table limits of each type.
    [Theory]
    [InlineData(TC.B, 0, 1820)] [InlineData(TC.E, -270, 1000)] [InlineData(TC.J, -210, 1200)] [InlineData(TC.K, -270, 1372)]
    [InlineData(TC.N, -270, 1300)] [InlineData(TC.R, -50, 1768.1)] [InlineData(TC.S, -50, 1768.1)] [InlineData(TC.T, -270, 400)]
    [InlineData(TC.K, -454, 2501.6, TU.Fahrenheit)] [InlineData(TC.T, 3.15, 673.15, TU.Kelvin)]
    public void Thermocouple_range(TC type, double min, double max, TU unit = TU.Celsius)
    {
        double lo = 0, hi = 0;
        Utility.GetThermocoupleRange(type, ref lo, ref hi, unit);
        Assert.Equal(R(min, max), R(lo, hi));
    }

    // Callendar-Van Dusen: alpha = (R100 - R0) / (100 R0) = A + 100 B.
    [Theory]
    [InlineData(RTDType.Pt3750, 1000.0, 0.003750)] [InlineData(RTDType.Pt3850, 1000.0, 0.003850)]
    [InlineData(RTDType.Pt3911, 100.0, 0.003911)] [InlineData(RTDType.Pt3916, 100.0, 0.003916)]
    [InlineData(RTDType.Pt3920, 98.129, 0.003920)] [InlineData(RTDType.Pt3928, 100.0, 0.003928)]
    public void Rtd_coefficients_give_the_alpha_of_the_type(RTDType type, double r0, double alpha)
    {
        var c = RtdTable.FindCoefficients(type);
        Assert.Equal(r0, c.NominalResistance);
        Assert.Equal(alpha, c.LinearCoefficient + 100 * c.QuadraticCoefficient, 0.000002);
    }

    // IEC 60751: Pt100 at -100 °C is 60.26 ohm; below 0 °C R = R0 (1 + At + Bt² + C(t-100)t³).
    [Fact]
    public void Pt385_below_zero_matches_IEC_60751()
    {
        var c = RtdTable.FindCoefficients(RTDType.Pt3850);
        double r = 1 - 100 * c.LinearCoefficient + 1e4 * c.QuadraticCoefficient + 2e8 * c.CubicCoefficient;
        Assert.Equal(602.6, c.NominalResistance * r, 0.06);
    }

    // Readings made from principal strains P, Q at angle phi: e(theta) = (P+Q)/2 + (P-Q)/2 cos 2(theta - phi).
    // 0/45/90: P, Q = 200 ± 100√2, phi = 22.5° (e1 = e3 < e2 gives 45°).
    [Fact]
    public void Rectangular_rosette()
    {
        Utility.ComputeRectangularRosette(new[] { 300.0, 100 }, new[] { 300.0, 200 }, new[] { 100.0, 100 },
            out var min, out var max, out var minAngle, out var maxAngle);
        Assert.Equal(R(200 + 100 * Math.Sqrt(2), 200 - 100 * Math.Sqrt(2), 22.5, 112.5, 45), R(max[0], min[0], maxAngle[0], minAngle[0], maxAngle[1]));
    }

    // 0/60/120: P = 300, Q = 100, phi = 15°.
    [Fact]
    public void Delta_rosette()
    {
        double d = 50 * Math.Sqrt(3);
        Utility.ComputeDeltaRosette(new[] { 200 + d }, new[] { 200.0 }, new[] { 200 - d }, out var min, out var max, out var minAngle, out var maxAngle);
        Assert.Equal(R(300, 100, 15), R(max[0], min[0], maxAngle[0]));
    }

    static double[] R(params double[] v) => Array.ConvertAll(v, x => Math.Round(x, 9));

    // 64-bit fixed point for the driver: integer part in the high half, fraction * (2^32 - 1) in the low half.
    [Fact]
    public void Double_splits_into_64_bit_fixed_point_and_back()
    {
        var v = new ValueConverter.FrequencyValue();
        ValueConverter.SplitDouble(2.5, ref v);
        Assert.Equal(0x27FFFFFFFL, v.LongValue);
        double back = 0;
        ValueConverter.SplitDouble(1234.56789, ref v);
        ValueConverter.CombineDouble(v, ref back);
        Assert.Equal(1234.56789, back, 0.000000001);
    }

    // DEVICE_CFG must fill the fixed driver request exactly (352 bytes with 8-byte pointers, 336 with 4);
    // the channel entries after it are 24 bytes each.
    [Fact]
    public void Kernel_buffer_sizes()
    {
        int request = new DtIoctl.DriverMessageInterop().IoctlBufferSize;
        Assert.Equal(IntPtr.Size == 8 ? 352 : 336, request);
        Assert.Equal(request, Marshal.SizeOf(typeof(DtIoctl.DEVICE_CFG)));
        Assert.Equal(24, Marshal.SizeOf(typeof(DtIoctl.CHANNEL_ENTRY_INFO)));
    }
}
