/*
 * Exercises the device library against boards described in data files: the environment variable
 * OLBOARD_DATA chooses the file, and the boards report what they were told to output to the file
 * named by OLBOARD_OUTPUT. Most tests open a board by name, set up one subsystem element, and
 * compare reads or writes with numbers the test computes from the same encoding, sensor and bridge
 * formulas. The helpers share that state. The constructor resets both variables, Written reads the
 * outputs file back, SingleValue switches an element to single-value flow and configures it, and
 * Code returns the error of an expected OlException. Settings are assigned first and Config is
 * called after them, because reads made after a setting change fail until Config runs again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using OpenLayers.Base;
using Xunit;
using static Acquisition.StringTable;
using static OpenLayers.Base.ErrorCode;
using ST = OpenLayers.Base.SubsystemType;
using TU = OpenLayers.Base.TemperatureUnit;
using SG = OpenLayers.Base.StrainGageBridgeConfiguration;

// The library's single-call jobs on the boards of boards.board (stubs/Board stand-in, one data file per process: the
// classes that use it share the "board" collection, so they run one at a time). The stand-in lists what its boards were
// last told to output in the outputs file.
[Collection("board")]
public class DeviceTests
{
    /// <summary>
    /// Dir is the test assembly's folder, where the board data files and the outputs file live.
    /// </summary>
    static readonly string Dir = Path.GetDirectoryName(typeof(DeviceTests).Assembly.Location), Outputs = Path.Combine(Dir, "outputs.txt");
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test and restores
    /// boards.board, undoing an earlier test's switch to none.board.
    /// </summary>
    public DeviceTests() { Use("boards.board"); Environment.SetEnvironmentVariable("OLBOARD_OUTPUT", Outputs); }
    static void Use(string file) => Environment.SetEnvironmentVariable("OLBOARD_DATA", Path.Combine(Dir, file));
    /// <summary>
    /// Boards are named "Sim Board " plus a one-based number; board 1 is the default.
    /// </summary>
    static Device Open(int board = 1) => DeviceMgr.Get().GetDevice("Sim Board " + board);
    /// <summary>
    /// Fails unless the action throws OlException and returns its error code, so several expected
    /// failures can be checked as one array.
    /// </summary>
    static ErrorCode Code(Action a) => Assert.Throws<OlException>(a).ErrorCode;
    /// <summary>
    /// Keeps only board 1's lines of the given kind; Substring(12) drops the 12-character "Sim
    /// Board 1 " prefix, leaving lines like "AO 0 0 8192 2.500000".
    /// </summary>
    static string[] Written(string kind) => File.ReadAllLines(Outputs).Where(l => l.StartsWith("Sim Board 1 " + kind)).Select(l => l.Substring(12)).ToArray();
    /// <summary>
    /// Returns the same element so calls can be chained; the Config after the DataFlow change is
    /// needed, or single-value reads throw NotConfigured.
    /// </summary>
    static T SingleValue<T>(T s) where T : SubsystemBase { s.DataFlow = DataFlow.SingleValue; s.Config(); return s; }

    [Fact]
    public void Device_manager_lists_the_boards()
    {
        Assert.True(DeviceMgr.Get().HardwareAvailable());
        Assert.Equal(new[] { "Sim Board 1", "Sim Board 2" }, DeviceMgr.Get().GetDeviceNames());
        Use("none.board");
        // The manager is asked again after the switch, and with none.board it finds no hardware
        // and lists no names.
        Assert.False(DeviceMgr.Get().HardwareAvailable());
        Assert.Empty(DeviceMgr.Get().GetDeviceNames());
    }

    [Fact]
    public void Device_opens_by_name()
    {
        using (var d = Open())
        {
            Assert.Equal(new[] { "Sim Board 1", "dipdaq", "SIM-9000", "1.2.3" }, new[] { d.DeviceName, d.DriverName, d.BoardModelName, d.DriverVersion });
            // Each subsystem type maps to its element count: board 1 has two analog input elements
            // and one of every other kind.
            Assert.Equal(new[] { 2, 1, 1, 1, 1, 1, 1 }, new[] { ST.AnalogInput, ST.AnalogOutput, ST.DigitalInput, ST.DigitalOutput,
                ST.CounterTimer, ST.QuadratureDecoder, ST.Tachometer }.Select(d.GetNumSubsystemElements));
        }
        // An unknown name is refused while the Device is being constructed.
        Assert.Equal(CannotOpenDriver, Code(() => new Device("No Such Board")));
    }

    // hwinfo 0 0x1234 0x5678 0x9a 3000000000 (the serial reads back as a negative int).
    [Fact]
    public void Board_level_requests()
    {
        using (var d = Open())
        {
            var hi = d.GetHardwareInfo();
            // 3000000000 is above int.MaxValue, so the unchecked cast reinterprets it as
            // 3000000000 - 4294967296 = -1294967296, which is what BoardId returns.
            Assert.Equal(new[] { 0x1234, 0x5678, 0x9a, unchecked((int)3000000000u) }, new[] { hi.VendorId, hi.DeviceId, hi.ProductId, hi.BoardId });
            // The call with key 1 is refused; only the call with the next key changes the values,
            // as the read-back proves.
            Assert.Equal(AccessDenied, Code(() => d.SetHardwareInfo(new HardwareInfo(), 1)));
            d.SetHardwareInfo(new HardwareInfo { VendorId = 1, DeviceId = 2, ProductId = 3, BoardId = 4 }, 195936478);
            hi = d.GetHardwareInfo();
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { hi.VendorId, hi.DeviceId, hi.ProductId, hi.BoardId });
            d.DiagWriteReg(0x20, 0xABCD, 4);
            // Register 0x10 keeps its value from the data file, while 0x20 returns what was just
            // written to it.
            Assert.Equal(new[] { 0x12345678u, 0xABCDu }, new[] { d.DiagReadReg(0x10, 4), d.DiagReadReg(0x20, 4) });
            d.DiagWriteCalPot(0, 1, 3, 0x42);
            // Writing one position leaves the neighbouring position at its value from the data
            // file.
            Assert.Equal(new[] { 0x80u, 0x42u }, new[] { d.DiagReadCalPot(0, 1, 2), d.DiagReadCalPot(0, 1, 3) });
            Assert.Equal(PowerSource.Internal, d.PowerSource);
        }
    }

    // A channel's name: its subsystem's prefix, a separator, its number (and word). Analog input 0 maps digital input 0 word 1 as 9.
    static string Name(int prefix, int n, int word = -1) =>
        ReadString(prefix) + ReadString(4212) + n + (word < 0 ? "" : ReadString(4215) + word);

    [Fact]
    public void Subsystem_elements_report_their_capabilities()
    {
        using (var d = Open())
        {
            var ai = d.AnalogInputSubsystem(0);
            // NumberOfChannels and SupportedChannels count 10 although there are only eight
            // single-ended inputs, because the list also holds mapped channels such as the digital
            // input word numbered 9.
            Assert.Equal(new[] { 8, 0, 10, 1024 }, new[] { ai.MaxSingleEndedChannels, ai.MaxDifferentialChannels, ai.NumberOfChannels, ai.FifoSize });
            // The expected array is the resolutions (16), the gains (1, 2, 4, 8), and then each
            // voltage range flattened into low and high: ±10 V and 0..10 V.
            Assert.Equal(new[] { 16.0, 1, 2, 4, 8, -10, 10, 0, 10 },
                ai.SupportedResolutions.Concat(ai.SupportedGains).Concat(ai.SupportedVoltageRanges.SelectMany(r => new[] { r.Low, r.High })));
            Assert.Equal((100000.0, 10, Name(3546, 3)), (ai.Clock.MaxFrequency, ai.SupportedChannels.Count, ai.SupportedChannels[3].Name));
            var di = ai.SupportedChannels.GetChannelInfo(ST.DigitalInput, 0, 1);
            Assert.Equal((9, Name(3567, 0, 1)), (di.PhysicalChannelNumber, di.Name));
            // A lookup by name returns the same ChannelInfo object as the lookup by subsystem,
            // channel and word; Assert.Same checks that it is the same reference.
            Assert.Same(di, ai.SupportedChannels.GetChannelInfo(di.Name));
            var ct = d.CounterTimerSubsystem(0);
            Assert.Equal(new[] { true, false, true, false }, new[] { ct.SupportsOneShot, ct.SupportsOneShotRepeat, ct.SupportsMeasure, ct.SupportsGateLowLevel });
            Assert.Equal(new[] { EdgeSelect.GateRising, EdgeSelect.GateFalling, EdgeSelect.ClockRising, EdgeSelect.ClockFalling }, ct.SupportedEdgeTypes);
            // The decoder's clock allows a divider of only 255, against the counter's 65535, which
            // is why the decoder's requested prescale of 300 reads back as 255 later on.
            Assert.Equal(new[] { 65535.0, 12000000, 255 }, new[] { ct.Clock.MaxExtClockDivider, ct.Clock.BaseClockFrequency,
                d.QuadratureDecoderSubsystem(0).Clock.MaxExtClockDivider });
            // For each subsystem type, the first element index past the board's count is refused.
            Assert.All(new Action[] { () => d.AnalogInputSubsystem(2), () => d.AnalogOutputSubsystem(1), () => d.DigitalInputSubsystem(1),
                () => d.DigitalOutputSubsystem(1), () => d.CounterTimerSubsystem(1), () => d.QuadratureDecoderSubsystem(1), () => d.TachSubsystem(1) },
                a => Assert.Equal(InvalidElement, Code(a)));
        }
    }

    // Board 1's analog input 0: 16-bit straight binary; the code of v volts in lo..hi is floor((v - lo) / (hi - lo) * 2^16).
    static readonly double[] AiVolts = { 1.25, -2.5, 0.5, 9.99, -10, 0, 0.125, 5 };
    /// <summary>
    /// Clamped to 0..65535, so inputs at or beyond the range ends give the end codes. For example,
    /// 1.25 V in ±10 V gives floor(11.25 / 20 * 65536) = 36864, and in 0..10 V it gives floor(0.125
    /// * 65536) = 8192.
    /// </summary>
    static int BinaryCode(double v, double lo = -10, double hi = 10) => (int)Math.Min(65535, Math.Max(0, Math.Floor((v - lo) / (hi - lo) * 65536)));

    [Fact]
    public void Configuration_is_checked_and_sent_to_the_driver()
    {
        using (var d = Open())
        {
            var ai = d.AnalogInputSubsystem(0);
            ai.DataFlow = DataFlow.Continuous;
            ai.ChannelList.Add(1).Gain = 3;
            ai.ChannelList.Add(3);
            (ai.Clock.Frequency, ai.Trigger.TriggerType) = (1e6, TriggerType.Software);
            // Config adjusts unsupported values instead of refusing them: by the time it returns,
            // gain 3 has become 2 and the 1 MHz clock has dropped to the 100 kHz maximum.
            ai.Config();
            Assert.Equal((SubsystemBase.States.ConfiguredForContinuous, 2, 2.0, 100000.0), (ai.State, ai.ChannelList.Count, ai.ChannelList[0].Gain, ai.Clock.Frequency));
            // These settings are refused as they are assigned: channel 10 lies past 0..9, ±5 V is
            // not one of the ranges, and board 1's element lacks the other features.
            Assert.Equal(new[] { InvalidChannel, InvalidRange, NotSupported, NotSupported, NotSupported, NotSupported, NotSupported }, new Action[] {
                () => ai.ChannelList.Add(10), () => ai.VoltageRange = new Range(-5, 5), () => ai.Trigger.TriggerType = TriggerType.TTLPos,
                () => ai.Clock.Source = ClockSource.External, () => ai.ChannelType = ChannelType.Differential, () => ai.Encoding = Encoding.TwosComplement,
                () => ai.DataFlow = DataFlow.ContinuousPreTrigger }.Select(Code).ToArray());
            // A setting returns the subsystem to Initialized: reads wait for the next Config, which sends the range.
            ai.DataFlow = DataFlow.SingleValue;
            ai.VoltageRange = new Range(0, 10);
            Assert.Equal(NotConfigured, Code(() => ai.GetSingleValueAsRaw(0, 1)));
            ai.Config();
            // After Config, the new 0..10 V range applies, and channel 0's 1.25 V reads as code
            // 8192.
            Assert.Equal(BinaryCode(1.25, 0, 10), ai.GetSingleValueAsRaw(0, 1));
        }
    }

    // The first scan of one buffer, as volts of each channel-list entry.
    static double[] Scan(AnalogInputSubsystem ai)
    {
        // Config runs on every call so that changes to the channel list since the last scan take
        // effect.
        ai.Config();
        // The buffer is sized to the channel-list count, so one scan of the list fills it.
        var buf = new OlBuffer(ai.ChannelList.Count, ai);
        var done = new ManualResetEvent(false);
        // The handler is kept in a variable so that this exact delegate can be removed; otherwise
        // each Scan on the same element would leave one more handler attached.
        QueueDoneHandler h = (s, e) => done.Set();
        ai.QueueDoneEvent += h;
        ai.BufferQueue.QueueBuffer(buf);
        ai.Start();
        // The five-second limit makes a missing QueueDone event fail the test instead of hanging
        // it.
        Assert.True(done.WaitOne(5000), "QueueDone");
        ai.QueueDoneEvent -= h;
        // Converting per channel-list entry applies that entry's gain; index 0 is the entry's
        // first sample.
        return Enumerable.Range(0, ai.ChannelList.Count).Select(i => buf.GetDataAsVolts(ai.ChannelList[i])[0]).ToArray();
    }

    // Each entry keeps its gain when entries are inserted before it or removed: a buffer reads every channel's volts.
    [Fact]
    public void Channel_list_entries_keep_their_gains_through_insert_and_remove()
    {
        using (var d = Open())
        using (var ai = d.AnalogInputSubsystem(0))
        {
            var l = ai.ChannelList;
            l.Add(7);
            l.Add(0).Gain = 2;
            l.Add(6).Gain = 8;
            // Insert returns the new entry, physical channel 2 at position 1, and its gain is set
            // afterwards.
            var inserted = l.Insert(1, 2);
            inserted.Gain = 4;
            // Models the board's reading: the input volts times the gain, quantized by BinaryCode,
            // converted back and divided by the gain. Channel 0 at gain 2: 1.0 V gives code 36044,
            // which converts to 0.99975586 V, or 0.49987793 V after division.
            double Read(int ch, double gain) => (-10 + BinaryCode(AiVolts[ch] * gain) * 20 / 65536.0) / gain;
            Assert.Equal(new[] { Read(7, 1), Read(2, 4), Read(0, 2), Read(6, 8) }, Scan(ai));
            l.Remove(inserted);
            // Removal goes by entry object, and the remaining entries keep gains 1, 2 and 8.
            Assert.Equal(new[] { Read(7, 1), Read(0, 2), Read(6, 8) }, Scan(ai));
            l.Insert(0, 1).Gain = 2;
            Assert.Equal(new[] { Read(1, 2), Read(7, 1), Read(0, 2), Read(6, 8) }, Scan(ai));
            var copy = new ChannelList(l);
            // The copy keeps the order of the physical channels.
            Assert.Equal(new[] { 1, 7, 0, 6 }, Enumerable.Range(0, copy.Count).Select(i => copy[i].PhysicalChannelNumber));
        }
    }

    [Fact]
    public void Single_analog_input_values()
    {
        using (var d = Open())
        {
            var ai = SingleValue(d.AnalogInputSubsystem(0));
            foreach (double gain in new[] { 1.0, 4 })
            {
                // At gain 4, inputs beyond the range clamp: 9.99 V and 5 V both give 65535, and
                // -10 V gives 0.
                var codes = AiVolts.Select(v => BinaryCode(v * gain)).ToArray();
                // Rounding to nine digits keeps floating-point noise from breaking exact array
                // equality.
                var volts = codes.Select(c => Math.Round((-10 + c * 20 / 65536.0) / gain, 9)).ToArray();
                // Only the first eight values are compared, the channels that AiVolts describes.
                Assert.Equal(codes, ai.GetSingleValuesAsRaw(gain).Take(8));
                Assert.Equal(codes[0], ai.GetSingleValueAsRaw(0, gain));
                Assert.Equal(volts, ai.GetSingleValuesAsVolts(gain).Select(v => Math.Round(v, 9)));
                Assert.Equal(volts[7], ai.GetSingleValueAsVolts(7, gain), 9);
                Assert.Equal(volts[7] * 100 + 3, ai.GetSingleValueAsSensor(7, gain, 100, 3), 7);
                Assert.Equal(volts.Select(v => Math.Round(v * 100 + 3, 7)), ai.GetSingleValuesAsSensor(gain, 100, 3).Select(v => Math.Round(v, 7)));
            }
            // A single read refuses gain 3 rather than adjusting it, and channel 8 lies past the
            // eight single-ended inputs 0..7.
            Assert.Equal((InvalidGain, InvalidChannel), (Code(() => ai.GetSingleValueAsRaw(0, 3)), Code(() => ai.GetSingleValueAsRaw(8, 1))));
        }
    }

    // Board 2's thermocouple input: the library adds the cold junction (channel 3, 10 mV/°C: 25 °C) to the type K input's
    // 3.096 mV (NIST: 4.096 mV at 100 °C, 1.000 mV at 25 °C). Board 1's multi-sensor input: the driver's own readings.
    [Fact]
    public void Temperature_resistance_and_current()
    {
        using (var d = Open(2))
        {
            var ai = SingleValue(d.AnalogInputSubsystem(1));
            Assert.Equal(100, ai.GetSingleValueAsTemperature(0, ThermocoupleType.K, TU.Celsius), 0.15);
            // The cold junction's 25 °C is 77 °F.
            Assert.Equal(77, ai.GetSingleCjcValueAsTemperature(0, TU.Fahrenheit), 0.01);
        }
        using (var d = Open())
        {
            var ai = SingleValue(d.AnalogInputSubsystem(1));
            // The last argument is xUnit's decimal-places precision, unlike the absolute tolerance
            // of 0.15 used on board 2.
            Assert.Equal(23.5, ai.GetSingleValueAsTemperature(0, ThermocoupleType.K, TU.Celsius), 5);
            // The Pt3850 four-wire channel with R0 of 100 reads 100.25 °C, which is expected in
            // kelvin.
            Assert.Equal(100.25 + 273.15, ai.GetSingleValueAsTemperature(1, RTDType.Pt3850, SensorWiringConfiguration.FourWire, 100, TU.Kelvin), 5);
            // -40 is the same in °F and °C, so this reading checks the sensor math without
            // depending on the unit conversion.
            Assert.Equal(-40, ai.GetSingleValueAsTemperature(2, SensorWiringConfiguration.TwoWire, 0.001, 0.0002, 1e-7, TU.Fahrenheit), 5);
            Assert.Equal((1200, 0.004), (ai.GetSingleValueAsResistance(2), Math.Round(ai.GetSingleValueAsCurrent(3), 5)));
            Assert.Equal(new[] { 22.0, 22.5, 23, 23.5 }, ai.GetSingleCjcValuesAsTemperature(TU.Celsius));
            // Every multi-sensor channel set to current: all of them read at once.
            foreach (var ch in Enumerable.Range(0, 4).Select(c => ai.SupportedChannels[c])) ch.MultiSensorType = IOType.Current;
            // The multi-sensor type changed, so SingleValue configures again before the
            // all-channel read; only channel 3 carries 4 mA.
            Assert.Equal(new[] { 0, 0, 0, 0.004 }, SingleValue(ai).GetSingleValuesAsCurrent().Select(v => Math.Round(v, 5)));
        }
    }

    // Board 2's strain gages at 5 V excitation, Vr = V / 5: microstrain by the bridge equations (gage factor 2, Poisson 0.3,
    // 350 ohm gages, 0.5 ohm leads); a bridge sensor of 500 units at 2 mV/V; the normalized output in mV/V.
    [Fact]
    public void Strain_gage_and_bridge_sensors()
    {
        using (var d = Open(2))
        {
            var ai = d.AnalogInputSubsystem(0);
            // 12 V is not an accepted excitation value, and the previous value stays in effect for
            // the assignment of 5 that follows.
            Assert.Equal(InvalidValue, Code(() => ai.ExcitationVoltageValue = 12));
            ai.ExcitationVoltageValue = 5;
            var bridges = new[] { SG.QuarterBridge, SG.HalfBridgeBending, SG.FullBridgeBendingPoisson };
            // Pairs channels 0, 1 and 2 by index with the quarter, half and full bridge
            // configurations.
            foreach (var (ch, bridge) in bridges.Select((b, i) => (ai.SupportedChannels[i], b)))
                (ch.StrainGageBridgeConfiguration, ch.StrainGageGageFactor, ch.StrainGagePoissonRatio, ch.StrainGageNominalResistance,
                    ch.StrainGageLeadWireResistance) = (bridge, 2, 0.3, 350, 0.5);
            SingleValue(ai);
            // The lead factor is 1 + lead resistance / gage resistance; the full bridge's 1/350 is
            // twice the lead resistance.
            double[] vr = { 0.0012 / 5, -0.0005 / 5, 0.002 / 5 }, lead = { 1 + 0.5 / 350, 1 + 0.5 / 350, 1 + 1 / 350.0 };
            // Quarter bridge: -4Vr / (GF(1 + 2Vr)). Half bending: -2Vr / GF. Full bending Poisson:
            // -2Vr / (GF(1 + ν)). Channel 0: Vr = 0.00024 gives -0.00047977, or about -480.5 µε
            // after the lead factor.
            double[] strain = { -4 * vr[0] / (2 * (1 + 2 * vr[0])), -2 * vr[1] / 2, -2 * vr[2] / (2 * 1.3) };
            var got = ai.GetSingleValuesAsStrain();
            for (int i = 0; i < 3; i++) Assert.Equal(strain[i] * lead[i] * 1e6, got[i], 0.01);
            Assert.Equal(got[0], ai.GetSingleValueAsStrain(0), 6);
            // The normalized output is Vr in mV/V, so 0.002 / 5 V gives 0.4.
            Assert.Equal(1000 * vr[2], ai.GetSingleValueAsNormalizedBridgeOutput(2), 1e-5);
            (ai.SupportedChannels[2].TransducerCapacity, ai.SupportedChannels[2].TransducerRatedOutputInMv) = (500, 2);
            // Capacity × Vr / rated output, with 2 mV/V taken as 0.002, then the lead factor: 500
            // × 0.0004 / 0.002 = 100, times (1 + 1/350) ≈ 100.286.
            Assert.Equal(500 * vr[2] / 0.002 * lead[2], ai.GetSingleValueAsBridgeBasedSensor(2), 0.001);
        }
    }

    // Board 1's analog input 0: IEPE inputs, AC coupling, an internal current source of 2 or 4 mA; Config sends them per channel.
    [Fact]
    public void Input_channel_settings_and_auto_calibration()
    {
        using (var d = Open())
        {
            var ai = d.AnalogInputSubsystem(0);
            var ch = ai.SupportedChannels[1];
            Assert.Equal((CouplingType.DC, ExcitationCurrentSource.Disabled, 0.002), (ch.Coupling, ch.ExcitationCurrentSource, ch.ExcitationCurrentValue));
            (ch.Coupling, ch.ExcitationCurrentSource, ch.ExcitationCurrentValue) = (CouplingType.AC, ExcitationCurrentSource.Internal, 0.004);
            // 3 mA is not a supported current value, and the external source is not supported.
            Assert.Equal((InvalidValue, NotSupported), (Code(() => ch.ExcitationCurrentValue = 0.003), Code(() => ch.ExcitationCurrentSource = ExcitationCurrentSource.External)));
            SingleValue(ai);
            // The channel's settings show up in the outputs file once Config has run.
            Assert.Contains("AI 0 1 IEPE 1 0 0.004000", Written("AI"));
            ai.AutoCalibrate();
            ai.Dispose();
            // The old element is disposed before a new one is created for element 0.
            ch = d.AnalogInputSubsystem(0).SupportedChannels[1];   // a new subsystem reads the channel's settings from the board
            Assert.Equal((CouplingType.AC, ExcitationCurrentSource.Internal), (ch.Coupling, ch.ExcitationCurrentSource));
            // Element 1 does not support auto-calibration.
            Assert.Equal(AutoCalibrateNotSupported, Code(() => d.AnalogInputSubsystem(1).AutoCalibrate()));
        }
    }

    // Channel 0 of board 1's analog input 0 holds the TEDS image of boards.board: a strain gage of manufacturer 42, model 1234,
    // serial 123456. A virtual TEDS file holds its data bits (sections' first bytes dropped), one per byte after a 40-bit header.
    [Fact]
    public void Teds_from_the_hardware_and_from_a_file()
    {
        // Takes the hex bytes after "teds 0" and drops indexes 0, 32, 64 and so on, the first byte
        // of each 32-byte section.
        var image = File.ReadLines(Path.Combine(Dir, "boards.board")).First(l => l.StartsWith("teds 0 ")).Split(' ').Skip(2)
            .Select(h => Convert.ToByte(h, 16)).Where((b, i) => i % 32 != 0);
        string file = Path.GetTempFileName();
        // Forty zero header bytes, then each image byte becomes eight bytes holding one bit each,
        // least significant bit first, because j counts up from 0.
        File.WriteAllBytes(file, new byte[40].Concat(image.SelectMany(b => Enumerable.Range(0, 8).Select(j => (byte)(b >> j & 1)))).ToArray());
        using (var d = Open())
        {
            var channels = d.AnalogInputSubsystem(0).SupportedChannels;
            // Channel 0 reads from the hardware and channel 1 from the file, so both must yield
            // the same sensor data.
            StrainGageTeds hw = channels[0].StrainGageTeds, virt = channels[1].StrainGageTeds;
            hw.ReadHardwareTeds();
            virt.ReadVirtualTeds(file);
            foreach (var t in new[] { hw, virt })
                Assert.Equal(new object[] { true, 42, 1234, 123456u }, new object[] { t.IsTedsConfigured, t.ManufacturerId, t.ModelNumber, t.SerialNumber });
            // These fields are compared between the two sources rather than with fixed values.
            Assert.Equal((hw.GageType, hw.GageFactor, hw.GageResistance, hw.CalDate), (virt.GageType, virt.GageFactor, virt.GageResistance, virt.CalDate));
            // Channel 1 has no hardware TEDS image, so reading it from the hardware fails.
            Assert.Equal(TedsError, Code(() => channels[1].StrainGageTeds.ReadHardwareTeds()));
        }
        File.Delete(file);
    }

    // Board 1's analog output: 16-bit two's complement, ±10 V: v volts is code v / 20 * 2^16; listed as "AO element channel code volts".
    [Fact]
    public void Analog_output_single_values_and_mute()
    {
        using (var d = Open())
        {
            var ao = SingleValue(d.AnalogOutputSubsystem(0));
            ao.SetSingleValueAsVolts(0, 2.5);
            ao.SetSingleValueAsRaw(1, -16384);
            // 2.5 / 20 × 65536 = 8192, and -16384 × 20 / 65536 = -5 V.
            Assert.Equal(new[] { "AO 0 0 8192 2.500000", "AO 0 1 -16384 -5.000000" }, Written("AO"));
            ao.SetSingleValuesAsVolts(new[] { new SingleValuesInfoVolts { PhysicalChannel = 1, Voltage = 5 } });
            Assert.Equal(new[] { "AO 0 0 8192 2.500000", "AO 0 1 16384 5.000000" }, Written("AO"));
            // The second entry's default PhysicalChannel is 0, so it writes channel 0. 32767 × 20
            // / 65536 = 9.999695 V.
            ao.SetSingleValuesAsRaw(new[] { new SingleValuesInfoRaw { PhysicalChannel = 1, RawValue = 32767 }, new SingleValuesInfoRaw { RawValue = -32768 } });
            Assert.Equal(new[] { "AO 0 0 -32768 -10.000000", "AO 0 1 32767 9.999695" }, Written("AO"));
            ao.Mute();
            // Muting keeps each channel's code but drives 0 V; UnMute brings the earlier voltage
            // back.
            Assert.Equal(new[] { "AO 0 0 -32768 0.000000 muted", "AO 0 1 32767 0.000000 muted" }, Written("AO"));
            ao.UnMute();
            Assert.Equal("AO 0 0 -32768 -10.000000", Written("AO")[0]);
            // Channel 2 lies past the two outputs, and two default entries both name channel 0.
            Assert.Equal((InvalidChannel, DuplicateChannelSpecified), (Code(() => ao.SetSingleValueAsRaw(2, 0)),
                Code(() => ao.SetSingleValuesAsVolts(new[] { new SingleValuesInfoVolts(), new SingleValuesInfoVolts() }))));
        }
    }

    // Board 1: the 8-bit input port reads 0xA5; this driver keeps the interrupt-on-change mask in register 0x4000.
    [Fact]
    public void Digital_input_and_output_single_values()
    {
        using (var d = Open())
        {
            var di = d.DigitalInputSubsystem(0);
            Assert.Equal(0xA5, di.GetSingleValue());
            di.WriteInterruptOnChangeMask(0x1F0);
            // Bits beyond the 8-bit port are dropped: 0x1F0 is kept as 0xF0.
            Assert.Equal(0xF0u, di.ReadInterruptOnChangeMask());
            Assert.Contains("REG 0x4000 0xf0", Written("REG"));
            d.DigitalOutputSubsystem(0).SetSingleValue(0x3C);
            // 0x3C is listed in decimal as 60.
            Assert.Equal(new[] { "DO 0 60" }, Written("DO"));
        }
    }

    // Stop completes on the subsystem's worker, which returns the subsystem to the configured state.
    static void StopAndWait(SubsystemBase s)
    {
        s.Stop();
        // Polls every 5 ms for up to five seconds, because the state changes on the worker after
        // Stop has returned.
        for (var sw = Stopwatch.StartNew(); s.State != SubsystemBase.States.ConfiguredForContinuous && sw.ElapsedMilliseconds < 5000; ) Thread.Sleep(5);
        Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, s.State);
    }

    // Board 1: the counter input sees 1000 edges per second; the decoder turns 250 cycles between two count reads; the
    // tachometer input is at 50 Hz, its period counted with the 12 MHz base clock.
    [Fact]
    public void Counter_timer_quadrature_decoder_and_tachometer()
    {
        using (var d = Open())
        {
            var ct = d.CounterTimerSubsystem(0);
            (ct.CounterMode, ct.GateType, ct.PulseType, ct.PulseWidth) = (CounterMode.Count, GateType.HighLevel, PulseType.LowToHigh, 25);
            ct.Config();
            // The outer watch starts before Start and the inner one after it, so together they
            // bound the counting time from above and below.
            var outer = Stopwatch.StartNew();
            ct.Start();
            var inner = Stopwatch.StartNew();
            Thread.Sleep(30);
            double least = inner.Elapsed.TotalSeconds;
            long running = ct.ReadCount();
            StopAndWait(ct);
            long stopped = ct.ReadCount();
            // After at least the inner elapsed time at 1000 edges per second, the running count
            // must be at least that many, and no more than the count after stopping.
            Assert.InRange(running, (long)(1000 * least), stopped);
            Assert.InRange(stopped, running, (long)(1000 * outer.Elapsed.TotalSeconds) + 1);
            // Once stopped, the count no longer changes between reads.
            Assert.Equal(stopped, ct.ReadCount());
            (ct.CounterMode, ct.StartEdge, ct.StopEdge, ct.Clock.Frequency) = (CounterMode.Measure, EdgeSelect.GateRising, EdgeSelect.GateFalling, 100000);
            ct.Config();
            Assert.Equal(100, ct.ReadCount());   // clock ticks between two input edges: 100 kHz / 1000 Hz
            ct.CounterMode = CounterMode.RateGenerator;
            // ReadCount is refused in rate-generator mode, and 120 is refused as a pulse width.
            Assert.Equal(new[] { WrongCounterMode, NotSupported, NotSupported, NotSupported, InvalidPulseWidth }, new Action[] { () => ct.ReadCount(),
                () => ct.CounterMode = CounterMode.OneShotRepeat, () => ct.GateType = GateType.LowLevel, () => ct.StartEdge = EdgeSelect.TachometerInputRising,
                () => ct.PulseWidth = 120 }.Select(Code).ToArray());

            var qd = d.QuadratureDecoderSubsystem(0);
            foreach (bool x4 in new[] { false, true })
            {
                (qd.X4Scaling, qd.ClockPreScale, qd.IndexMode) = (x4, 300, QuadratureIndexMode.High);
                qd.Config();
                qd.Start();
                long first = qd.ReadCount();
                // Two consecutive reads are 250 cycles apart; with X4 scaling each cycle counts
                // four edges, giving 1000.
                Assert.Equal((x4 ? 4 : 1) * 250, qd.ReadCount() - first);
                StopAndWait(qd);
            }
            Assert.Equal(255, qd.ClockPreScale);

            var tach = d.TachSubsystem(0);
            tach.EdgeType = EdgeType.Falling;
            // One period of 50 Hz at the 12 MHz base clock is 240000 counts.
            Assert.Equal(12000000 / 50, SingleValue(tach).Count);
        }
    }
}
