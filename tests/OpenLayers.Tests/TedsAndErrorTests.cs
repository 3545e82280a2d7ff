using System;
using System.Collections.Generic;
using System.IO;
using OpenLayers.Base;
using Xunit;

public class TedsAndErrorTests
{
    // Virtual TEDS file: one byte per bit, each field least significant bit first, after a 40-bit header.
    // IEEE 1451.4 basic TEDS: manufacturer 14, model 15, version letter 5 (Chr5, 'B' = 2), version 6, serial 24 bits.
    static string Write(int template, params long[] fields)
    {
        var bits = new List<byte>(new byte[40]);
        foreach (var a in new[] { new long[] { 1234, 14, 20000, 15, 2, 5, 7, 6, 0xABCDE, 24, 1, 2, template, 8 }, fields })
            for (int i = 0; i < a.Length; i += 2)
                for (int b = 0; b < a[i + 1]; b++) bits.Add((byte)((a[i] >> b) & 1));
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, bits.ToArray());
        return path;
    }

    // Cal date 8766 days after 1998-01-01; initials J, R, S (Chr5 10, 18, 19); ConRes = start + tol * raw;
    // ConRelRes = start * (1 + 2 tol)^raw (gage factor 2.0 at raw 341, 350 ohm at raw 2967).
    const long CalDate = 8766, Initials = 10 | 18 << 5 | 19 << 10;

    [Fact]
    public void Strain_gage_TEDS_is_decoded()
    {
        var teds = new StrainGageTeds(null);
        string path = Write(35, 8000, 14, 10000, 14, 0, 14, 16000, 14, 11, 5, 341, 13, 250, 9, 500000, 20, 3000, 14,
            2000, 14, 0, 7, 2, 2, 2967, 13, 0, 6, 49, 8, 99, 8, CalDate, 16, Initials, 15, 365, 12, 123, 11);
        teds.ReadVirtualTeds(path);
        File.Delete(path);
        Assert.True(teds.IsTedsConfigured);
        Assert.Equal(new object[] { 1234, 20000, 'B', 7, 0xABCDEu }, new object[] { teds.ManufacturerId, teds.ModelNumber, teds.VersionLetter, teds.VersionNumber, teds.SerialNumber });
        Assert.Equal(2.0, teds.GageFactor, 0.001);
        Assert.Equal(0.3, teds.PoissonCoefficient, 0.000001);
        Assert.Equal(350, teds.GageResistance, 0.1);
        Assert.Equal(new DateTime(2022, 1, 1), teds.CalDate);
        Assert.Equal("JRS", teds.CalInitials);
        Assert.Equal(123u, teds.MeasID);
    }

    static long F(float f) => (uint)BitConverter.ToInt32(BitConverter.GetBytes(f), 0);

    // Bridge template: physical range as IEEE 754 singles; electrical range selector 0 = 11-bit -1 + 0.001 * raw.
    [Fact]
    public void Bridge_sensor_TEDS_is_decoded()
    {
        var teds = new BridgeSensorTeds(null);
        string path = Write(33, (long)PhysicalMeasurandUnits.Strain, 6, F(-1500.5f), 32, F(1500.5f), 32, 0, 2, 998, 11, 1002, 11,
            2, 2, 3490, 18, 0, 6, 49, 9, 0, 9, 99, 9, CalDate, 16, Initials, 15, 365, 12, 123, 11);
        teds.ReadVirtualTeds(path);
        File.Delete(path);
        Assert.Equal(1500.5f, teds.MaxPhysicalValue);
        Assert.Equal(0.002, teds.MaxElecticalValue, 0.000001);
        Assert.Equal(350, teds.BridgeResistance, 0.000001);
        Assert.Equal(123u, teds.MeasID);
    }

    [Fact]
    public void Other_template_is_refused()
    {
        var teds = new StrainGageTeds(null);
        string path = Write(33);
        var ex = Assert.Throws<OlException>(() => teds.ReadVirtualTeds(path));
        File.Delete(path);
        Assert.Equal(ErrorCode.NotSupported, ex.ErrorCode);
        Assert.False(teds.IsTedsConfigured);
    }

    // Each code has a message of its own; the message, also behind a module prefix, gives the code back.
    [Fact]
    public void Error_messages_map_back_to_their_codes()
    {
        foreach (ErrorCode code in Enum.GetValues(typeof(ErrorCode)))
        {
            if (code == ErrorCode.LastError) continue;
            string text = OlError.GetErrorString(code);
            Assert.False(string.IsNullOrEmpty(text), code.ToString());
            Assert.Equal(code, OlError.GetErrorCode(text));
            var error = new OlError(code) { PrependDetail = "AI" };
            Assert.Equal(code, OlError.GetErrorCode(error.ErrorMessage));
        }
        Assert.Equal(ErrorCode.InvalidError, OlError.GetErrorCode("no such error"));
    }

    // An exception that crosses a remoting boundary is serialized; the copy keeps its code.
    [Fact]
    public void Exceptions_keep_their_code_through_serialization()
    {
        static T RoundTrip<T>(T e)
        {
            var f = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var m = new MemoryStream();
            f.Serialize(m, e);
            m.Position = 0;
            return (T)f.Deserialize(m);
        }
        Assert.Equal(ErrorCode.InvalidGain, RoundTrip(new OlException(new OlError(ErrorCode.InvalidGain))).ErrorCode);
        Assert.Equal(OpenLayers.DeviceCollection.ErrorCode.InvalidGain,
            RoundTrip(new OpenLayers.DeviceCollection.OlException(new OpenLayers.DeviceCollection.OlError(OpenLayers.DeviceCollection.ErrorCode.InvalidGain))).ErrorCode);
    }
}
