using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OpenLayers.DeviceCollection;
using Xunit;

// The collection "Coll" of collection.board: "Unit A" (element 0, slave) and "Unit B" (element 1, master) seen as one device.
[Collection("board")]
public class CollectionTests
{
    static readonly string Data = Path.Combine(Path.GetDirectoryName(typeof(CollectionTests).Assembly.Location), "collection.board");
    public CollectionTests() => Environment.SetEnvironmentVariable("OLBOARD_DATA", Data);
    static ErrorCode Code(Action a) => Assert.Throws<OlException>(a).ErrorCode;
    const int Wait = 5000;

    // The "volts" lines of a board's analog input element 0 in the data file.
    static IEnumerable<double> Inputs(string board)
    {
        string b = null, e = null;
        foreach (var f in File.ReadLines(Data).Select(l => l.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length > 0))
            if (f[0] == "board") b = string.Join(" ", f.Skip(1));
            else if (f[0] == "element") e = f[1] + f[2];
            else if (b == board && e == "AI0" && f[0] == "volts") yield return double.Parse(f[2]);
    }
    // The collection's analog inputs: Unit A's 3 channels, then the master's 4.
    static readonly double[] Volts = Inputs("Unit A").Concat(Inputs("Unit B")).ToArray();
    // A 24-bit straight binary reading of v over lo..hi, as volts.
    static double Read(double v, double lo, double hi) => lo + Math.Floor((v - lo) / (hi - lo) * (1 << 24)) * (hi - lo) / (1 << 24);

    [Fact]
    public void Device_manager_names_each_collection_once()
    {
        Assert.True(DeviceMgr.Get().HardwareAvailable());
        // "Plain" is in no collection, "Dup" and "Short" lack a board; the twins share a product code.
        Assert.Equal(new[] { "Coll", "T1", "T2" }, DeviceMgr.Get().GetDeviceNames());
    }

    [Fact]
    public void Device_opens_every_board_of_the_collection()
    {
        using (var d = DeviceMgr.Get().GetDevice("Coll"))
        {
            Assert.Equal("Coll", d.DeviceName);
            Assert.Equal(new[] { "Unit A", "Unit B" }, d.CollectionDevices.Select(b => b.DeviceName));
            Assert.Equal(1, d.MasterIndex);
            // Unit B has two analog input elements, Unit A one; beyond analog I/O a collection has none.
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { SubsystemType.AnalogInput, SubsystemType.AnalogOutput, SubsystemType.DigitalInput, SubsystemType.CounterTimer }.Select(d.GetNumSubsystemElements));
            var hi = d.GetHardwareInfo();
            Assert.Equal(new[] { 0x4242, 0xC0FFEE, 2 }, new[] { hi.VendorId, hi.CollectionId, hi.NumberOfDevices });
        }
        Assert.Equal(ErrorCode.CollectionNameMismatch, Code(() => new Device("Dup")));
        Assert.Equal(ErrorCode.CollectionDeviceCountMismatch, Code(() => new Device("Short")));
        Assert.Equal(ErrorCode.CollectionNotFound, Code(() => new Device("Nowhere")));
    }

    [Fact]
    public void Analog_input_spans_both_boards()
    {
        using (var d = new Device("Coll"))
        using (var ai = d.AnalogInputSubsystem(0))
        {
            // Capabilities: flags of both boards ANDed (only the master has programmable gain), channels summed,
            // the first ranges (-10..10 and -5..10) and the excitation currents intersected, the clock limits narrowed.
            Assert.Equal(new[] { 7, 7 }, new[] { ai.NumberOfChannels, ai.MaxSingleEndedChannels });
            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { ai.SupportsContinuous, ai.SupportsSingleValue, ai.SupportsSimultaneousStart, ai.SupportsBinaryEncoding, ai.SupportsProgrammableGain, ai.SupportsTwosCompEncoding });
            Assert.Equal(new[] { -5.0, 10.0 }, new[] { ai.VoltageRange.Low, ai.VoltageRange.High });
            Assert.Equal(new[] { 0.004 }, ai.SupportedExcitationCurrentValues);
            Assert.Equal(new[] { 1.0, 50000.0 }, new[] { ai.Clock.MinFrequency, ai.Clock.MaxFrequency });
            // Physical channels 0-2 are on board 0 (Unit A), 3-6 on board 1 (the master).
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 1 }, Enumerable.Range(0, 7).Select(c => ai.SupportedChannels[c].Name[6] - '0'));

            ai.Clock.Frequency = 20000;
            ai.Trigger.TriggerType = TriggerType.TTLPos;
            ai.ReferenceTrigger.TriggerType = ReferenceTriggerType.TTLPos;
            // Every board takes the clock; the master takes the triggers and the other board follows it over the sync bus.
            var boards = ai.mDevSubsystems.Cast<OpenLayers.Base.AnalogInputSubsystem>().ToArray();
            Assert.All(boards, b => Assert.Equal(20000, b.Clock.Frequency));
            Assert.Equal(OpenLayers.Base.TriggerType.TTLPos, boards[1].Trigger.TriggerType);
            Assert.Equal(OpenLayers.Base.ReferenceTriggerType.SyncBus, boards[0].ReferenceTrigger.TriggerType);
            Assert.Equal(OpenLayers.Base.ReferenceTriggerType.TTLPos, boards[1].ReferenceTrigger.TriggerType);
            ai.Trigger.TriggerType = TriggerType.Software;
            ai.ReferenceTrigger.TriggerType = ReferenceTriggerType.None;

            Assert.Equal(ErrorCode.EmptyChannelList, Code(ai.Config));
            ai.ChannelList.Add(1);
            Assert.Equal(ErrorCode.InvalidChannelList, Code(ai.Config));   // nothing on the master
            ai.ChannelList.Add(5);
            ai.ChannelList.Add(2);
            Assert.Equal(ErrorCode.InvalidChannel, Code(ai.Config));       // channel numbers must not decrease
            Assert.Equal(ErrorCode.InvalidChannel, Code(() => ai.ChannelList.Add(7)));
            ai.ChannelList[2] = new ChannelListEntry(ai.SupportedChannels[6]);   // replaces channel 2 of Unit A
            Assert.Equal(new[] { 1, 2 }, ai.ChannelList.SubsystemChannelCounts);
            Assert.Equal(new[] { 1, 2 }, boards.Select(b => b.ChannelList.Count));
            ai.ChannelList.Clear();
            for (int c = 0; c < 7; c++) ai.ChannelList.Add(c);
            ai.BufferQueue.QueueBuffer(new OlBuffer(10, ai));
            Assert.Equal(ErrorCode.BufferSizeNotMultiple, Code(ai.Config));
            ai.BufferQueue.FreeAllQueuedBuffers();
            // Unit A takes its 60000 samples, Unit B refuses 80000 (FIFO 64 K): Unit A's child is taken back.
            Assert.Equal(ErrorCode.InvalidBufferSize, Code(() => ai.BufferQueue.QueueBuffer(new OlBuffer(140000, ai))));
            Assert.All(boards, b => Assert.Equal(0, b.BufferQueue.QueuedCount));

            ai.DataFlow = DataFlow.SingleValue;
            ai.Config();
            var volts = Volts.Select(v => Math.Round(Read(v, -5, 10), 9)).ToArray();
            Assert.Equal(volts, Enumerable.Range(0, 7).Select(c => Math.Round(ai.GetSingleValueAsVolts(c, 1), 9)));

            // Continuous: each buffer holds both boards' channels interleaved in channel-list order.
            ai.DataFlow = DataFlow.Continuous;
            ai.Clock.Frequency = 50;   // a buffer every 0.2 s: Stop comes well before the queue runs empty
            var done = new BlockingCollection<OlBuffer>();
            var stopped = new AutoResetEvent(false);
            ai.BufferDoneEvent += (s, e) => done.Add(e.OlBuffer);
            ai.QueueStoppedEvent += (s, e) => { if (e.Subsystem == ai) stopped.Set(); };
            for (int i = 0; i < 8; i++) ai.BufferQueue.QueueBuffer(new OlBuffer(70, ai));
            ai.Config();
            ai.Start();
            for (int i = 0; i < 3; i++)
            {
                Assert.True(done.TryTake(out var b, Wait), "BufferDone");
                Assert.Equal(70, b.ValidSamples);
                Assert.Equal(Enumerable.Repeat(volts, 10).SelectMany(v => v), b.GetDataAsVolts().Select(v => Math.Round(v, 9)));
            }
            Assert.True(Task.Run(() => ai.Stop()).Wait(Wait), "Stop returns once the boards have stopped");
            Assert.True(stopped.WaitOne(Wait), "QueueStopped after Stop");
            Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, ai.State);
            ai.Start();
            ai.Abort();
            Assert.True(stopped.WaitOne(Wait), "QueueStopped after Abort");
            Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, ai.State);

            // With SynchronousBufferDone the dispatcher thread hands back every buffer, then raises QueueDone.
            ai.BufferQueue.FreeAllQueuedBuffers();
            while (done.TryTake(out _)) { }
            var queueDone = new ManualResetEvent(false);
            ai.QueueDoneEvent += (s, e) => queueDone.Set();
            ai.SynchronousBufferDone = true;
            for (int i = 0; i < 3; i++) ai.BufferQueue.QueueBuffer(new OlBuffer(70, ai));
            ai.Config();
            ai.Start();
            for (int i = 0; i < 3; i++) Assert.True(done.TryTake(out _, Wait), "BufferDone");
            Assert.True(queueDone.WaitOne(Wait), "QueueDone after the last buffer");
        }
    }

    // Abort, Stop and Dispose in any order end a running collection input without an exception (a board's stop
    // handler, still running when Dispose comes, must not find the board gone).
    [Fact]
    public void A_collection_input_ends_by_Abort_Stop_and_Dispose_in_any_order()
    {
        foreach (var end in new Action<AnalogInputSubsystem>[] { a => a.Abort(), a => a.Stop(), a => { } })
            for (int run = 0; run < 4; run++)
                using (var d = new Device("Coll"))
                {
                    var ai = d.AnalogInputSubsystem(0);
                    ai.ChannelList.Add(0);
                    ai.ChannelList.Add(3);
                    ai.AsynchronousStop = true;
                    ai.Clock.Frequency = 1000;
                    for (int i = 0; i < 4; i++) ai.BufferQueue.QueueBuffer(new OlBuffer(200, ai));
                    ai.Config();
                    ai.Start();
                    end(ai);
                    ai.Dispose();
                    Thread.Sleep(20);
                }
    }

    // What the boards played, from the stand-in's OLBOARD_STREAM file: the raw values of one board's channel.
    static int[] Played(string file, string board, int ch) =>
        File.ReadAllLines(file).Select(l => l.Split(' ')).Where(f => f[0] + " " + f[1] == board && f[4] == ch.ToString()).Select(f => int.Parse(f[5])).ToArray();
    // A 16-bit straight binary output code of v over -10..10.
    static int Code16(double v) => (int)Math.Floor((v + 10) / 20 * 65536);

    [Fact]
    public void Analog_output_spans_both_boards()
    {
        string outputs = Path.GetTempFileName(), stream = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("OLBOARD_OUTPUT", outputs);
        Environment.SetEnvironmentVariable("OLBOARD_STREAM", stream);
        try
        {
            using (var d = new Device("Coll"))
            using (var ao = d.AnalogOutputSubsystem(0))
            {
                Assert.Equal(4, ao.NumberOfChannels);
                ao.ChannelList.Add(1);   // Unit A's channel 1
                ao.ChannelList.Add(2);   // the master's channel 0
                ao.DataFlow = DataFlow.SingleValue;
                ao.Config();
                ao.SetSingleValueAsVolts(0, 2.5);
                ao.SetSingleValueAsVolts(1, -7.25);
                var lines = File.ReadAllLines(outputs);
                Assert.Contains($"Unit A AO 0 1 {Code16(2.5)} 2.500000", lines);
                Assert.Contains($"Unit B AO 0 0 {Code16(-7.25)} -7.250061", lines);

                // Continuous: the scans of each buffer are split between the boards' channels.
                ao.DataFlow = DataFlow.Continuous;
                ao.Clock.Frequency = 1000;
                var io = new ManualResetEvent(false);
                int last = -1;
                ao.IOCompleteEvent += (s, e) => { last = e.LastSampleNumber; io.Set(); };
                var wave = Enumerable.Range(0, 20).Select(k => k * 0.25).ToArray();
                var b = new OlBuffer(20, ao);
                b.PutDataAsVolts(wave);
                ao.BufferQueue.QueueBuffer(b);
                ao.Config();
                ao.Start();
                Assert.True(io.WaitOne(Wait), "IOComplete");
                Assert.Equal(20, last);
                Assert.Equal(wave.Where((v, k) => k % 2 == 0).Select(Code16), Played(stream, "Unit A", 1));
                Assert.Equal(wave.Where((v, k) => k % 2 == 1).Select(Code16), Played(stream, "Unit B", 0));

                // The buffer refilled and queued again plays its new samples, and the run counts only its own.
                io.Reset();
                File.WriteAllText(stream, "");
                b.PutDataAsVolts(wave.Reverse().ToArray());
                ao.BufferQueue.QueueBuffer(b);
                ao.Start();
                Assert.True(io.WaitOne(Wait), "IOComplete");
                Assert.Equal(20, last);
                Assert.Equal(wave.Reverse().Where((v, k) => k % 2 == 0).Select(Code16), Played(stream, "Unit A", 1));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("OLBOARD_OUTPUT", null);
            Environment.SetEnvironmentVariable("OLBOARD_STREAM", null);
            File.Delete(outputs);
            File.Delete(stream);
        }
    }

    [Fact]
    public void Simultaneous_start_starts_input_and_output_of_both_boards()
    {
        string stream = Path.GetTempFileName();
        Environment.SetEnvironmentVariable("OLBOARD_STREAM", stream);
        try
        {
            using (var d = new Device("Coll"))
            using (var ai = d.AnalogInputSubsystem(0))
            using (var ao = d.AnalogOutputSubsystem(0))
            {
                var ss = d.SimultaneousStart;
                Assert.Equal(ErrorCode.NoSubsystemsOnSimultaneousStartList, Code(ss.PreStart));
                ai.ChannelList.Add(0);
                ai.ChannelList.Add(3);
                ao.ChannelList.Add(0);
                ao.ChannelList.Add(3);
                ai.DataFlow = ao.DataFlow = DataFlow.Continuous;
                var done = new BlockingCollection<OlBuffer>();
                var io = new ManualResetEvent(false);
                ai.BufferDoneEvent += (s, e) => done.Add(e.OlBuffer);
                ao.IOCompleteEvent += (s, e) => io.Set();
                ai.BufferQueue.QueueBuffer(new OlBuffer(20, ai));
                var b = new OlBuffer(20, ao);
                b.PutDataAsVolts(Enumerable.Range(0, 20).Select(k => k % 2 == 0 ? 1.0 : -1.0).ToArray());
                ao.BufferQueue.QueueBuffer(b);
                ai.Config();
                ao.Config();
                ss.AddSubsystem(ai);
                ss.AddSubsystem(ao);
                Assert.Equal(new SubsystemBase[] { ai, ao }, ss.GetSubsystemList());
                ss.PreStart();
                Assert.Equal(new[] { SubsystemBase.States.PreStarted, SubsystemBase.States.PreStarted }, new[] { ai.State, ao.State });
                ss.Start();
                Assert.True(done.TryTake(out var got, Wait), "BufferDone");
                var scan = new[] { 0, 3 }.Select(c => Math.Round(Read(Volts[c], -5, 10), 9));
                Assert.Equal(Enumerable.Repeat(scan, 10).SelectMany(v => v), got.GetDataAsVolts().Select(v => Math.Round(v, 9)));
                Assert.True(io.WaitOne(Wait), "IOComplete");
                Assert.Equal(Enumerable.Repeat(Code16(1), 10), Played(stream, "Unit A", 0));
                Assert.Equal(Enumerable.Repeat(Code16(-1), 10), Played(stream, "Unit B", 1));
            }
        }
        finally { Environment.SetEnvironmentVariable("OLBOARD_STREAM", null); File.Delete(stream); }
    }

    [Fact]
    public void Board_errors_reach_the_caller_with_their_code()
    {
        using (var d = new Device("Coll"))
        using (var ai = d.AnalogInputSubsystem(0))
        {
            Assert.Equal(ErrorCode.SubsystemInUse, Code(() => d.AnalogInputSubsystem(0)));
            ai.ChannelList.Add(3);
            ai.DataFlow = DataFlow.SingleValue;
            ai.Config();
            Assert.Equal(ErrorCode.InvalidGain, Code(() => ai.GetSingleValueAsVolts(3, 4)));
            Assert.Equal(ErrorCode.NotConfigured, Code(() => ai.GetSingleValueAsVolts(0, 1)));   // Unit A has no channel listed
            ai.DataFlow = DataFlow.Continuous;
            Assert.Equal(ErrorCode.DataFlowMismatch, Code(() => ai.GetSingleValueAsVolts(3, 1)));
        }
    }
}
