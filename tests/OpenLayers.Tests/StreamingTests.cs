/*
 * Tests that run continuous acquisition and output on devices from DeviceMgr, with each expected
 * value worked out from the same streaming.board file the board reads. Input and Volts parse that
 * file, so the assertions follow its values rather than fixed numbers. For output, Played reads
 * back the samples the board wrote to this test's temporary stream file. Fill, Signal and Expect
 * attach handlers before queueing and starting, then wait with a bounded timeout. Each test needs
 * the constructor's environment setup before any device is opened, and Dispose releases the device
 * before the stream file is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using OpenLayers.Base;
using Xunit;

// Continuous operation through the library's streaming engine and the board stand-in (streaming.board). The stand-in
// is one per process and takes its data file from the environment, so the board test classes share one collection.
[Collection("board")]
public class StreamingTests : IDisposable
{
    /// <summary>
    /// Timeout in milliseconds for every event wait and for GetOneBuffer; a missing event fails its
    /// test after 5 s instead of hanging.
    /// </summary>
    const int Wait = 5000;
    /// <summary>
    /// One count of a 16-bit code over 20 V is about 0.000305 V; Near accepts a reading up to one
    /// count away on either side.
    /// </summary>
    const double Lsb = 20.0 / 65536;   // 16 bits over +/-10 V
    /// <summary>
    /// Resolved against the test output directory, so it does not depend on the current working
    /// directory.
    /// </summary>
    static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "streaming.board");
    /// <summary>
    /// Read once per process and shared by Input and by the multi-record test, which reads the
    /// trigger line directly.
    /// </summary>
    static readonly string[] Lines = File.ReadAllLines(Data);
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty stream file for
    /// Played to read.
    /// </summary>
    readonly string stream = Path.GetTempFileName();
    readonly Device dev;

    public StreamingTests()
    {
        // Both variables are set before GetDevice, so the device opens with this run's data file
        // and this test's stream file.
        Environment.SetEnvironmentVariable("OLBOARD_DATA", Data);
        Environment.SetEnvironmentVariable("OLBOARD_STREAM", stream);
        dev = DeviceMgr.Get().GetDevice("Stream Board");
    }

    public void Dispose()
    {
        // The device is released first; the stream file it wrote is then removed.
        dev.Dispose();
        File.Delete(stream);
    }

    // "KEY CH V" (ch >= 0) or "KEY V" (ch < 0) of an element in the data file.
    static double Input(string board, string element, string key, int ch = -1)
    {
        // The most recent "board" and "element" headers; a key line only matches while both
        // headers are the ones asked for.
        string b = null, e = null;
        foreach (var line in Lines)
        {
            // Text after '#' is dropped, and a null separator splits on any whitespace, so blank
            // and comment-only lines give no fields.
            var f = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0) continue;
            // Board names can contain spaces, so every field after the keyword is joined back; an
            // element is always two fields, such as "AI 0".
            if (f[0] == "board") b = string.Join(" ", f.Skip(1));
            else if (f[0] == "element") e = f[1] + " " + f[2];
            else if (b == board && e == element && f[0] == key && (ch < 0 || int.Parse(f[1]) == ch))
            {
                // With a channel the value is the third field, otherwise the second: for "volts 1
                // 2.5" and ch 1 the result is 2.5.
                string v = f[ch < 0 ? 1 : 2];
                // A "0x" value is read as a base-16 integer; anything else is read with the
                // invariant culture, so a decimal point parses the same on every locale.
                return v.StartsWith("0x") ? Convert.ToInt64(v.Substring(2), 16) : double.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        // An absent key counts as 0, so a channel with no ramp line reads as a constant voltage.
        return 0;
    }
    /// <summary>
    /// Expected input of a channel at a scan: its constant level plus ramp times scan index. With
    /// volts 1.0 and ramp 0.001, scan 10 gives 1.01.
    /// </summary>
    static double Volts(int ch, long scan = 0) => Input("Stream Board", "AI 0", "volts", ch) + Input("Stream Board", "AI 0", "ramp", ch) * scan;
    static void Near(double expected, double v) => Assert.InRange(v - expected, -Lsb, Lsb);
    /// <summary>
    /// Assert.Throws only passes for exactly OlException, not a subclass; the error code is
    /// returned so tests can compare it.
    /// </summary>
    static ErrorCode Code(Action a) => Assert.Throws<OlException>(a).ErrorCode;
    /// <summary>
    /// Manual-reset, so an event that fires before Expect is called stays signalled and is not
    /// missed.
    /// </summary>
    static ManualResetEvent Signal() => new ManualResetEvent(false);
    static void Expect(WaitHandle h, string what) => Assert.True(h.WaitOne(Wait), what);

    AnalogInputSubsystem Ai(params int[] channels)
    {
        // Entries are added in the order given, so list position and physical channel can differ,
        // as in Ai(0, 3, 2). Callers change further settings before calling Config.
        var ai = dev.AnalogInputSubsystem(0);
        foreach (int c in channels) ai.ChannelList.Add(c);
        ai.Clock.Frequency = 2000;
        return ai;
    }

    AnalogOutputSubsystem Ao()
    {
        var ao = dev.AnalogOutputSubsystem(0);
        // Two entries, so played samples alternate between output channels 0 and 1.
        ao.ChannelList.Add(0);
        ao.ChannelList.Add(1);
        ao.Clock.Frequency = 2000;
        return ao;
    }

    // Queues one buffer, starts and waits until it comes back filled.
    static OlBuffer Fill(AnalogInputSubsystem ai, int size)
    {
        var buf = new OlBuffer(size, ai);
        var done = Signal();
        // The handler is attached before queueing and starting, so a buffer finished at once still
        // sets the signal.
        ai.BufferDoneEvent += (s, e) => done.Set();
        ai.BufferQueue.QueueBuffer(buf);
        ai.Start();
        Expect(done, "BufferDone");
        return buf;
    }

    // The samples the stand-in took out of output buffers, in order: (channel, code, volts).
    List<(int ch, int raw, double volts)> Played() => File.ReadAllLines(stream).Select(l => l.Split(' '))
        .Select(f => (int.Parse(f[f.Length - 3]), int.Parse(f[f.Length - 2]), double.Parse(f[f.Length - 1]))).ToList();

    [Fact]
    public void Continuous_analog_input_hands_back_buffers_of_the_inputs()
    {
        using var ai = Ai(0, 1, 4);
        // Only list entry 1 is at gain 2; its raw code is checked below against twice its input
        // voltage.
        ai.ChannelList[1].Gain = 2;
        ai.Config();
        // Starting with an empty queue is refused with NoQueuedBuffers.
        Assert.Equal(ErrorCode.NoQueuedBuffers, Code(() => ai.Start()));
        var done = new List<OlBuffer>();
        ManualResetEvent all = Signal(), queueDone = Signal();
        // Handlers can run on another thread, so the list is locked; the signal is set when the
        // third buffer comes back.
        ai.BufferDoneEvent += (s, e) => { lock (done) { done.Add(e.OlBuffer); if (done.Count == 3) all.Set(); } };
        ai.QueueDoneEvent += (s, e) => queueDone.Set();
        var bufs = Enumerable.Range(0, 3).Select(i => new OlBuffer(300, ai)).ToArray();
        foreach (var b in bufs) ai.BufferQueue.QueueBuffer(b);
        // The refused buffers below never join the queue, so only the three in bufs are filled and
        // reported.
        Assert.Equal(ErrorCode.BufferAlreadyQueued, Code(() => ai.BufferQueue.QueueBuffer(bufs[0])));
        var freed = new OlBuffer(30, ai);
        freed.Dispose();
        Assert.Equal(ErrorCode.BufferNotAllocated, Code(() => ai.BufferQueue.QueueBuffer(freed)));
        Assert.Equal(ErrorCode.InvalidBufferSize, Code(() => ai.BufferQueue.QueueBuffer(new OlBuffer(2049, ai))));
        ai.Start();
        Expect(all, "BufferDone");
        Expect(queueDone, "QueueDone");
        // Buffers come back in the order they were queued.
        Assert.Equal(bufs, done);
        // Each buffer of 300 samples holds 100 scans of 3 channels, so the scan index runs on
        // across buffers and the ramp on channel 4 continues from one buffer to the next.
        long scan = 0;
        foreach (var b in done)
        {
            Assert.Equal(300, b.ValidSamples);
            var v = Enumerable.Range(0, 3).Select(k => b.GetDataAsVolts(ai.ChannelList[k])).ToArray();
            for (int i = 0; i < 100; i++, scan++)
            {
                Near(Volts(0), v[0][i]);
                Near(Volts(1), v[1][i]);
                Near(Volts(4, scan), v[2][i]);
            }
            // Channel 1 at gain 2: the code of twice its volts on a straight-binary input.
            Assert.Equal((int)Math.Floor((2 * Volts(1) + 10) / 20 * 65536), b.GetDataAsRawUInt16(ai.ChannelList[1])[0]);
            // Sensor value is volts times the channel's SensorGain plus its SensorOffset, read
            // from the channel's supported-channel info.
            var info = ai.SupportedChannels[0];
            Assert.Equal(v[0][0] * info.SensorGain + info.SensorOffset, b.GetDataAsSensor(ai.ChannelList[0])[0], 9);
        }
        // When the queue runs out, the subsystem goes back to ConfiguredForContinuous rather than
        // Initialized.
        Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, ai.State);
        var other = new OlBuffer(30, ai);
        // A buffer made before the range change no longer matches the subsystem and is refused
        // with SubsystemIncompatible.
        ai.VoltageRange = new Range(-5, 5);
        Assert.Equal(ErrorCode.SubsystemIncompatible, Code(() => ai.BufferQueue.QueueBuffer(other)));
    }

    // Buffers that do not hold whole scans: each starts in the channel list where the one before ended, and every
    // entry gets all of its own samples and no others.
    [Fact]
    public void Buffers_of_partial_scans_hand_each_entry_its_own_samples()
    {
        using var ai = Ai(0, 3, 2);
        ai.Clock.Frequency = 1500;
        ai.Config();
        // 240, 241, 239 and 240 samples over 3 entries: the first buffer holds whole scans, the
        // second ends one sample into a scan, and the third and fourth start where the buffer
        // before them ended.
        var bufs = new[] { 240, 241, 239, 240 }.Select(n => new OlBuffer(n, ai)).ToArray();
        var queueDone = Signal();
        ai.QueueDoneEvent += (s, e) => queueDone.Set();
        foreach (var b in bufs) ai.BufferQueue.QueueBuffer(b);
        ai.Start();
        Expect(queueDone, "QueueDone");
        int first = 0;   // the list entry of the buffer's first sample
        foreach (var b in bufs)
        {
            for (int k = 0; k < 3; k++)
            {
                var entry = ai.ChannelList[k];
                var v = b.GetDataAsVolts(entry);
                // Count of sample positions from first with j % 3 == k. The second buffer starts
                // at entry 0 with 241 samples: entry 0 gets 81 and entries 1 and 2 get 80 each.
                Assert.Equal(Enumerable.Range(first, b.ValidSamples).Count(j => j % 3 == k), v.Length);
                // Expected values use the entry's physical channel, since the list holds channels
                // 0, 3 and 2.
                Assert.All(v, x => Near(Volts(entry.PhysicalChannelNumber), x));
                var raw = b.GetDataAsRawUInt16(entry);
                Assert.Equal(v.Length, raw.Length);
                // The byte view of an entry is its UInt16 codes laid out in BitConverter byte
                // order.
                Assert.Equal(raw.SelectMany(BitConverter.GetBytes), b.GetDataAsRawByte(entry));
            }
            // Next start entry: after the second buffer (0 + 241) % 3 = 1, after the third (1 +
            // 239) % 3 = 0.
            first = (first + b.ValidSamples) % 3;
        }
    }

    [Fact]
    public void Stop_and_abort_end_a_run_with_QueueStopped()
    {
        using var ai = Ai(0, 2);
        // Two channels at 200 Hz: the 100-sample buffer is 50 scans, or 0.25 s.
        ai.Clock.Frequency = 200;   // the second buffer lasts 5 s: Stop comes well before it is full
        ai.Config();
        // Auto-reset, so the second wait on stopped needs a new QueueStopped, the one from Abort.
        AutoResetEvent first = new AutoResetEvent(false), stopped = new AutoResetEvent(false);
        ai.BufferDoneEvent += (s, e) => first.Set();
        ai.QueueStoppedEvent += (s, e) => stopped.Set();
        foreach (int n in new[] { 100, 2000, 2000 }) ai.BufferQueue.QueueBuffer(new OlBuffer(n, ai));
        ai.Start();
        Expect(first, "BufferDone");
        ai.Stop();
        Expect(stopped, "QueueStopped after Stop");
        Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, ai.State);
        // The buffer being filled when Stop came and the untouched one after it are both still
        // counted as queued.
        Assert.Equal(2, ai.BufferQueue.QueuedCount);
        // Stopping a subsystem that is not running is refused with NotRunning.
        Assert.Equal(ErrorCode.NotRunning, Code(() => ai.Stop()));
        // Restarts with the two buffers still queued; Abort 20 ms later must also end the run with
        // QueueStopped.
        ai.Start();
        Thread.Sleep(20);
        ai.Abort();
        Expect(stopped, "QueueStopped after Abort");
        Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, ai.State);
    }

    [Fact]
    public void Driver_messages_reach_the_subscribers()
    {
        using var fault = DeviceMgr.Get().GetDevice("Fault Board");
        using var ai = fault.AnalogInputSubsystem(0);
        ai.ChannelList.Add(0);
        ai.Clock.Frequency = 100;
        // With StopOnError off, the test expects GeneralFailure and DeviceRemoved after the
        // run-time error as well.
        ai.StopOnError = false;
        ai.Config();
        ai.BufferQueue.QueueBuffer(new OlBuffer(1000, ai));
        var error = ErrorCode.NoError;
        var got = new[] { Signal(), Signal(), Signal() };
        ai.DriverRunTimeErrorEvent += (s, e) => { error = e.ErrorCode; got[0].Set(); };
        ai.GeneralFailureEvent += (s, e) => got[1].Set();
        ai.DeviceRemovedEvent += (s, e) => got[2].Set();
        ai.Start();
        Expect(got[0], "DriverRunTimeError");
        Assert.Equal(ErrorCode.FifoOverflow, error);
        Expect(got[1], "GeneralFailure");
        Expect(got[2], "DeviceRemoved");
    }

    [Fact]
    public void GetOneBuffer_returns_the_samples_asked_for_or_times_out()
    {
        using var ai = dev.AnalogInputSubsystem(0);
        ai.Clock.Frequency = 1000;
        // No Config call and no channel list: GetOneBuffer takes the channel and a sample count
        // and waits at most Wait ms.
        var b = ai.GetOneBuffer(ai.SupportedChannels[3], 50, Wait);
        Assert.Equal(50, b.ValidSamples);
        Assert.All(b.GetDataAsVolts(), v => Near(Volts(3), v));
        // At 1 Hz, 50 samples take 50 s, so the 200 ms timeout must throw;
        // Assert.Throws<Exception> wants exactly System.Exception.
        ai.Clock.Frequency = 1;
        Assert.Throws<Exception>(() => ai.GetOneBuffer(ai.SupportedChannels[3], 50, 200));
        // A timed-out GetOneBuffer leaves the subsystem Initialized, not running.
        Assert.Equal(SubsystemBase.States.Initialized, ai.State);
        // A driver error while it waits ends the wait with that error.
        using var fault = DeviceMgr.Get().GetDevice("Fault Board");
        using var fai = fault.AnalogInputSubsystem(0);
        fai.Clock.Frequency = 100;
        Assert.Equal(ErrorCode.FifoOverflow, Code(() => fai.GetOneBuffer(fai.SupportedChannels[0], 1000, Wait)));
    }

    [Fact]
    public void MoveFromBufferInprocess_copies_the_latest_samples_of_a_running_input()
    {
        using var ai = Ai(0, 1);
        // Two channels at 250 Hz make 125 scans a second, so the 1000-sample buffer is still
        // filling during the 200 ms sleep below.
        ai.Clock.Frequency = 250;   // the buffer lasts 2 s
        ai.Config();
        var flush = new OlBuffer(40, ai);
        // Copying from the buffer in progress needs a running subsystem.
        Assert.Equal(ErrorCode.NotRunning, Code(() => ai.MoveFromBufferInprocess(flush, 20)));
        ai.BufferQueue.QueueBuffer(new OlBuffer(1000, ai));
        ai.Start();
        Thread.Sleep(200);
        // About 50 scans have been taken by now; 20 of the latest samples are copied into flush
        // while the run goes on.
        ai.MoveFromBufferInprocess(flush, 20);
        Assert.Equal(20, flush.ValidSamples);
        Assert.All(flush.GetDataAsVolts(ai.ChannelList[1]), v => Near(Volts(1), v));
        ai.Abort();
        using var wave = dev.AnalogInputSubsystem(1);   // runs wrapped only
        wave.ChannelList.Add(0);
        wave.Config();
        wave.BufferQueue.QueueBuffer(new OlBuffer(100, wave));
        wave.Start();
        // Subsystem 1 only runs in wrap mode, and copying from its buffer in progress is refused
        // with WrapModeMismatch.
        Assert.Equal(ErrorCode.WrapModeMismatch, Code(() => wave.MoveFromBufferInprocess(new OlBuffer(10, wave), 10)));
        wave.Abort();
    }

    [Fact]
    public void Continuous_analog_output_plays_the_buffers_in_order()
    {
        using var ao = Ao();
        ao.Config();
        // Even positions go to channel 0 and rise by i / 40; odd ones go to channel 1 and fall by
        // i / 50.
        var volts = Enumerable.Range(0, 200).Select(i => i % 2 == 0 ? i / 40.0 : -i / 50.0).ToArray();
        var raw = Enumerable.Range(0, 200).Select(i => (ushort)(i * 300)).ToArray();
        OlBuffer a = new OlBuffer(200, ao), b = new OlBuffer(200, ao);
        a.PutDataAsVolts(volts);
        b.PutDataAsRaw(raw);
        int last = -1;
        ManualResetEvent complete = Signal(), queueDone = Signal();
        ao.IOCompleteEvent += (s, e) => { last = e.LastSampleNumber; complete.Set(); };
        ao.QueueDoneEvent += (s, e) => queueDone.Set();
        ao.BufferQueue.QueueBuffer(a);
        ao.BufferQueue.QueueBuffer(b);
        ao.Start();
        Expect(queueDone, "QueueDone");
        Expect(complete, "IOComplete");
        // LastSampleNumber counts the samples of both buffers: 2 × 200 = 400.
        Assert.Equal(400, last);
        var played = Played();
        Assert.Equal(400, played.Count);
        for (int i = 0; i < 400; i++) Assert.Equal(i % 2, played[i].ch);
        for (int i = 0; i < 200; i++) Near(volts[i], played[i].volts);
        // Codes above 32767 come back as signed values: 120 × 300 = 36000 is played as -29536, so
        // the expected value is cast to short.
        for (int i = 0; i < 200; i++) Assert.Equal((short)raw[i], played[200 + i].raw);
        Assert.Equal(SubsystemBase.States.ConfiguredForContinuous, ao.State);
    }

    [Fact]
    public void A_wrapped_output_buffer_plays_again_until_stopped()
    {
        using var ao = Ao();
        Assert.True(ao.SupportsWrapSingle);
        ao.WrapSingleBuffer = true;
        ao.Config();
        var raw = Enumerable.Range(0, 100).Select(i => (ushort)(i * 7)).ToArray();
        var buf = new OlBuffer(100, ao);
        buf.PutDataAsRaw(raw);
        int dones = 0;
        OlBuffer reused = null;
        ManualResetEvent often = Signal(), stopped = Signal(), again = Signal();
        // Each pass over the wrapped buffer raises BufferDone; the count is kept atomically and
        // the signal is set on the eighth pass.
        ao.BufferDoneEvent += (s, e) => { if (Interlocked.Increment(ref dones) == 8) often.Set(); };
        ao.BufferReusedEvent += (s, e) => { reused = e.OlBuffer; again.Set(); };
        ao.QueueStoppedEvent += (s, e) => stopped.Set();
        ao.BufferQueue.QueueBuffer(buf);
        ao.Start();
        Expect(often, "BufferDone, again and again");
        Expect(again, "BufferReused");
        Assert.Same(buf, reused);
        ao.Stop();
        Expect(stopped, "QueueStopped");
        var played = Played();
        // At least 8 passes of 100 samples, and every pass starts again at the beginning of the
        // buffer.
        Assert.True(played.Count >= 800);
        for (int i = 0; i < played.Count; i++) Assert.Equal(raw[i % 100], played[i].raw);
    }

    [Fact]
    public void SimultaneousStart_starts_input_and_output_together()
    {
        var ss = dev.SimultaneousStart;
        // PreStart with an empty list is refused with NoSubsystemsOnSimultaneousStartList.
        Assert.Equal(ErrorCode.NoSubsystemsOnSimultaneousStartList, Code(() => ss.PreStart()));
        using var ai = Ai(0);
        using var ao = Ao();
        ai.Config();
        ao.Config();
        ManualResetEvent inDone = Signal(), outDone = Signal();
        ai.BufferDoneEvent += (s, e) => inDone.Set();
        ao.IOCompleteEvent += (s, e) => outDone.Set();
        ai.BufferQueue.QueueBuffer(new OlBuffer(100, ai));
        var ob = new OlBuffer(100, ao);
        ob.PutDataAsVolts(new double[100]);
        ao.BufferQueue.QueueBuffer(ob);
        ss.AddSubsystem(ai);
        ss.AddSubsystem(ao);
        ss.AddSubsystem(ai);
        // Adding the input a second time leaves a single entry; the list keeps the order of first
        // addition.
        Assert.Equal(new SubsystemBase[] { ai, ao }, ss.GetSubsystemList());
        ss.PreStart();
        // PreStart arms the listed subsystems; the following Start then begins both.
        Assert.Equal(SubsystemBase.States.PreStarted, ai.State);
        ss.Start();
        Expect(inDone, "input BufferDone");
        Expect(outDone, "output IOComplete");
        // The output buffer of 100 zero-volt samples is played once, in full.
        Assert.Equal(100, Played().Count);
        ss.Clear();
        Assert.Empty(ss.GetSubsystemList());
        Assert.Equal(ErrorCode.NoSubsystemsOnSimultaneousStartList, Code(() => ss.PreStart()));
    }

    [Fact]
    public void Triggered_scans_come_at_the_retrigger_frequency()
    {
        using var ai = Ai(0, 1);
        var ts = ai.TriggeredScan;
        Assert.True(ai.SupportsTriggeredScan);
        // One more than MaxMultiScanCount is refused, and a negative threshold is refused as a
        // retrigger source.
        Assert.Equal(ErrorCode.BadMultiScanCount, Code(() => ts.MultiScanCount = (short)(ts.MaxMultiScanCount + 1)));
        Assert.Equal(ErrorCode.BadRetriggerSource, Code(() => ts.RetriggerSource = TriggerType.ThresholdNeg));
        // 5000 Hz reads back as MaxRetriggerFreq.
        ts.RetriggerFrequency = 5000;
        Assert.Equal(ts.MaxRetriggerFreq, ts.RetriggerFrequency);
        ts.Enabled = true;
        ts.MultiScanCount = 4;
        ts.RetriggerFrequency = 50;
        ai.Config();
        // 5 bursts of 4 scans: the fifth comes 4 retrigger periods after the start.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // 40 samples over 2 channels are 20 scans, five bursts of 4; the last burst comes 4
        // periods of 20 ms, 80 ms, after the first.
        var buf = Fill(ai, 40);
        Assert.True(clock.ElapsedMilliseconds >= 4 * 1000 / 50, clock.ElapsedMilliseconds + " ms");
        Assert.All(buf.GetDataAsVolts(ai.ChannelList[1]), v => Near(Volts(1), v));
    }

    [Fact]
    public void A_reference_trigger_ends_the_run_after_the_post_trigger_scans()
    {
        using var ai = Ai(0, 1);
        var rt = ai.ReferenceTrigger;
        // A negative TTL reference trigger is refused with NotSupported on this input.
        Assert.Equal(ErrorCode.NotSupported, Code(() => rt.TriggerType = ReferenceTriggerType.TTLNeg));
        ai.DataFlow = DataFlow.ContinuousPrePostTrigger;
        rt.TriggerType = ReferenceTriggerType.TTLPos;
        rt.PostTriggerScanCount = 50;
        ai.Config();
        // Each 50-sample buffer holds 25 scans of the two channels.
        var bufs = Enumerable.Range(0, 5).Select(i => new OlBuffer(50, ai)).ToArray();
        var done = new List<OlBuffer>();
        OlBuffer pre = null;
        int last = -1;
        ManualResetEvent complete = Signal(), three = Signal(), preDone = Signal();
        ai.BufferDoneEvent += (s, e) => { lock (done) { done.Add(e.OlBuffer); if (done.Count == 3) three.Set(); } };
        ai.PreTriggerBufferDoneEvent += (s, e) => { pre = e.OlBuffer; preDone.Set(); };
        ai.IOCompleteEvent += (s, e) => { last = e.LastSampleNumber; complete.Set(); };
        foreach (var b in bufs) ai.BufferQueue.QueueBuffer(b);
        ai.Start();
        Expect(complete, "IOComplete");
        Expect(three, "BufferDone");
        Expect(preDone, "PreTriggerBufferDone");
        // The external trigger comes at the time in the data file: 50 scans before it, 50 after.
        double before = Input("Stream Board", "AI 0", "trigger") * ai.Clock.Frequency / 2;
        Assert.Equal(50, before);
        // Run length in samples: (50 pre + 50 post scans) × 2 channels = 200.
        Assert.Equal((int)(before + 50) * 2, last);
        // The 50 pre-trigger scans fill buffers 0 and 1; buffer 1, the last buffer before the
        // trigger, comes back through PreTriggerBufferDone.
        Assert.Same(bufs[1], pre);
        Assert.Equal(50, pre.ValidSamples);
        // Buffers 0, 2 and 3 come back through BufferDone, the last two holding the 50
        // post-trigger scans; buffer 4 stays queued.
        Assert.Equal(new[] { 0, 2, 3 }, done.Select(b => Array.IndexOf(bufs, b)).OrderBy(i => i));
        Assert.Equal(1, ai.BufferQueue.QueuedCount);
        Assert.All(bufs[3].GetDataAsVolts(ai.ChannelList[0]), v => Near(Volts(0), v));

        // A threshold trigger on channel 0, above the level from the first scan.
        complete.Reset();
        // complete was reset above, so this wait needs a new IOComplete; the second run uses plain
        // Continuous flow with a rising threshold trigger on channel 0.
        ai.DataFlow = DataFlow.Continuous;
        rt.TriggerType = ReferenceTriggerType.ThresholdPos;
        rt.ThresholdTriggerChannel = 0;
        // A quarter volt under channel 0's constant input, so the level is already exceeded at the
        // first scan.
        rt.Level = Volts(0) - 0.25;
        rt.PostTriggerScanCount = 25;
        ai.Config();
        ai.BufferQueue.QueueBuffer(new OlBuffer(50, ai));
        ai.Start();
        Expect(complete, "IOComplete of the threshold trigger");
        // 25 post-trigger scans × 2 channels = 50, with no scans counted before the trigger.
        Assert.Equal(50, last);
    }

    // 45 post-trigger scans do not fill the last buffer: it comes back with the samples taken; the one after stays queued.
    [Fact]
    public void The_last_buffer_of_a_reference_triggered_run_comes_back_partly_filled()
    {
        using var ai = Ai(0, 1);
        // The data flow stays at its default; only the trigger type and the post-trigger count
        // change.
        ai.ReferenceTrigger.TriggerType = ReferenceTriggerType.TTLPos;
        ai.ReferenceTrigger.PostTriggerScanCount = 45;
        ai.Config();
        var bufs = Enumerable.Range(0, 5).Select(i => new OlBuffer(50, ai)).ToArray();
        var done = new List<OlBuffer>();
        int last = -1;
        ManualResetEvent complete = Signal(), four = Signal();
        ai.BufferDoneEvent += (s, e) => { lock (done) { done.Add(e.OlBuffer); if (done.Count == 4) four.Set(); } };
        ai.IOCompleteEvent += (s, e) => { last = e.LastSampleNumber; complete.Set(); };
        foreach (var b in bufs) ai.BufferQueue.QueueBuffer(b);
        ai.Start();
        Expect(complete, "IOComplete");
        Expect(four, "BufferDone of the last buffer");
        // 50 scans before the trigger and 45 after: 190 samples, the last 40 in the fourth buffer.
        Assert.Equal((int)(Input("Stream Board", "AI 0", "trigger") * ai.Clock.Frequency / 2 + 45) * 2, last);
        // Events may arrive out of order, so buffers are sorted by queue position before comparing
        // with the first four.
        Assert.Equal(bufs.Take(4), done.OrderBy(b => Array.IndexOf(bufs, b)));
        // 190 samples at 50 per buffer fill three buffers, and the last 40 go into the fourth.
        Assert.Equal(new[] { 50, 50, 50, 40 }, bufs.Take(4).Select(b => b.ValidSamples));
        for (int k = 0; k < 2; k++)
        {
            var v = bufs[3].GetDataAsVolts(ai.ChannelList[k]);
            // The fourth buffer's 40 samples are 20 scans, 20 values per channel.
            Assert.Equal(20, v.Length);
            Assert.All(v, x => Near(Volts(k), x));
        }
        Assert.Equal(1, ai.BufferQueue.QueuedCount);
    }

    // Each edge of the external trigger takes a record of MultiScanCount scans, the trigger delay later, until
    // NumRecordsToAcquire are taken; the timestamps are the scans the triggers came in.
    [Fact]
    public void Multi_record_acquisition_takes_a_record_at_each_trigger()
    {
        using (var wave = dev.AnalogInputSubsystem(1))
            Assert.Equal(ErrorCode.NotSupported, Code(() => wave.MultiRecordAcquisition.Enabled = true));
        using var ai = Ai(0, 1);
        var mr = ai.MultiRecordAcquisition;
        ai.Trigger.TriggerType = TriggerType.TTLPos;
        ai.TriggeredScan.MultiScanCount = 4;
        (mr.Enabled, mr.NumRecordsToAcquire, mr.TriggerDelayInSamples) = (true, 3, 10);
        ai.Config();
        int last = -1;
        ManualResetEvent complete = Signal(), done = Signal();
        ai.IOCompleteEvent += (s, e) => { last = e.LastSampleNumber; complete.Set(); };
        ai.BufferDoneEvent += (s, e) => done.Set();
        // 24 samples is exactly 3 records × 4 scans × 2 channels, so this one buffer holds the
        // whole run.
        var buf = new OlBuffer(24, ai);
        ai.BufferQueue.QueueBuffer(buf);
        ai.BufferQueue.QueueBuffer(new OlBuffer(24, ai));   // the run ends with the records, not with the queue
        ai.Start();
        Expect(complete, "IOComplete");
        Expect(done, "BufferDone");
        Assert.Equal(3 * 4 * 2, last);
        Assert.Equal(1, ai.BufferQueue.QueuedCount);
        for (int k = 0; k < 2; k++) Assert.All(buf.GetDataAsVolts(ai.ChannelList[k]), v => Near(Volts(k), v));
        // Edge times in seconds from the first "trigger" line of the data file, comments stripped.
        var edges = Lines.First(l => l.StartsWith("trigger ")).Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
            .Skip(1).Select(t => double.Parse(t, System.Globalization.CultureInfo.InvariantCulture));
        // Each edge becomes a sample index at a whole scan: floor(t × scans per second) × 2. An
        // edge at 0.0123 s at 2000 Hz gives 12 scans, sample 24.
        var at = edges.Take(3).Select(t => (ulong)(Math.Floor(t * ai.Clock.Frequency / 2) * 2)).ToArray();
        // Asking for 5 timestamps from index 0 returns the 3 records taken; here the out value is
        // 0, and below it is 1 for start index 1.
        Assert.Equal(at, mr.GetTimeStampsAsSamples(0, 5, out int reached));
        Assert.Equal(0, reached);
        // Seconds are the sample timestamps divided by the clock frequency.
        Assert.Equal(at.Skip(1).Select(s => s / ai.Clock.Frequency), mr.GetTimeStampsAsSeconds(1, 2, out reached));
        Assert.Equal(1, reached);
    }

    [Fact]
    public void Digital_input_and_counter_events_come_from_the_edges()
    {
        using var di = dev.DigitalInputSubsystem(0);
        Assert.True(di.SupportsInterruptOnChange);
        // Only bit 0 raises a change event; the mask reads back as 1.
        di.WriteInterruptOnChangeMask(0x01);
        Assert.Equal(1u, di.ReadInterruptOnChangeMask());
        di.Config();
        var values = new List<uint>();
        ManualResetEvent three = Signal(), stopped = Signal();
        di.InterruptOnChangeEvent += (s, e) => { lock (values) { values.Add(e.NewValue); if (values.Count == 3) three.Set(); } };
        di.QueueStoppedEvent += (s, e) => stopped.Set();
        di.Start();
        Expect(three, "InterruptOnChange");
        di.Stop();
        Expect(stopped, "QueueStopped");
        // Bit 0 toggles; the other bits keep the data file's input.
        uint input = (uint)Input("Stream Board", "DI 0", "input");
        lock (values)
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(input & ~1u, values[i] & ~1u);
                // Consecutive events differ only in bit 0.
                if (i > 0) Assert.Equal(1u, values[i] ^ values[i - 1]);
            }
        using var ct = dev.CounterTimerSubsystem(0);
        List<uint> counts = new List<uint>(), measured = new List<uint>();
        var got = new AutoResetEvent(false);
        // Counts are locked since handlers may run on another thread; got is set only at the third
        // event, so later events do not signal it.
        ct.EventDoneEvent += (s, e) => { lock (counts) { counts.Add(e.Count); if (counts.Count == 3) got.Set(); } };
        ct.MeasureDoneEvent += (s, e) => { lock (measured) measured.Add(e.Count); got.Set(); };
        ct.CounterMode = CounterMode.OneShotRepeat;
        ct.Config();
        ct.Start();
        Expect(got, "EventDone");
        ct.Abort();
        // OneShotRepeat reports counts 1, 2 and 3 in order.
        lock (counts) Assert.Equal(new uint[] { 1, 2, 3 }, counts.Take(3));
        ct.CounterMode = CounterMode.Measure;
        // Measure mode counts one gate period in clock ticks: a 250 Hz gate at 100 kHz gives 400.
        ct.Clock.Frequency = 100000;
        ct.Config();
        ct.Start();
        Expect(got, "MeasureDone");
        ct.Abort();
        // One period of the gate input, counted with the clock.
        Assert.Equal((uint)Math.Round(ct.Clock.Frequency / Input("Stream Board", "CT 0", "rate")), measured.Single());
    }

    [Fact]
    public void Sensor_readings_come_from_a_filled_buffer()
    {
        using var sensors = DeviceMgr.Get().GetDevice("Sensor Board");
        using (var ai = sensors.AnalogInputSubsystem(0))
        {
            var ch = ai.SupportedChannels;
            // Channels are configured for their sensors through SupportedChannels before being
            // added to the channel list.
            ch[0].MultiSensorType = IOType.StrainGage;
            ch[0].StrainGageGageFactor = 2;
            ch[0].StrainGageBridgeConfiguration = StrainGageBridgeConfiguration.FullBridgeBending;
            ch[1].MultiSensorType = IOType.Rtd;
            ch[1].ThermocoupleType = ThermocoupleType.J;
            ch[2].MultiSensorType = IOType.Resistance;
            ch[3].MultiSensorType = IOType.Current;
            for (int i = 0; i < 4; i++) ai.ChannelList.Add(i);
            ai.Clock.Frequency = 400;
            ai.Config();
            var buf = Fill(ai, 40);
            // Expected values are cast to float because the driver sends floats, so the exact
            // comparisons below see the same rounding.
            double In(string key, int c) => (float)Input("Sensor Board", "AI 0", key, c);   // the driver sends floats
            var l = ai.ChannelList;
            // Full bridge, bending: microstrain = -1e6 Vr / GF, Vr = volts / excitation.
            Assert.All(buf.GetDataAsStrain(l[0]), v => Assert.Equal(-1e6 * In("volts", 0) / ai.ExcitationVoltageValue / 2, v, 6));
            // Celsius is compared exactly; Kelvin is the same value plus 273.15, to 9 decimal
            // places.
            Assert.All(buf.GetDataAsTemperatureDouble(l[1], TemperatureUnit.Celsius), v => Assert.Equal(In("temp", 1), v));
            Assert.All(buf.GetDataAsTemperatureDouble(l[1], TemperatureUnit.Kelvin), v => Assert.Equal(In("temp", 1) + 273.15, v, 9));
            Assert.All(buf.GetDataAsResistance(l[2]), v => Assert.Equal(In("ohms", 2), v));
            Assert.All(buf.GetDataAsCurrent(l[3]), v => Assert.Equal(In("amps", 3), v));
            // 40 samples over 4 entries leave 10 per entry.
            Assert.Equal(10, buf.GetDataAsCurrent(l[3]).Length);
        }
        using (var ai = sensors.AnalogInputSubsystem(1))
        {
            ai.ChannelList.Add(0);
            // Add returns the new entry, which is kept for the RPM conversion.
            var tach = ai.ChannelList.Add(2);
            ai.Clock.Frequency = 1000;
            ai.Config();
            var buf = Fill(ai, 20);
            // Periods in counts of the tachometer's clock: 60 * rate / pulses per revolution.
            double rate = Input("Sensor Board", "TACH 0", "rate");
            // The second argument is 2 pulses per revolution: a rate of 50 gives 60 × 50 / 2 =
            // 1500 rpm.
            Assert.All(buf.GetDataAsRpm(tach, 2), v => Assert.Equal(60 * rate / 2, v, 6));
            Assert.All(buf.GetDataAsVolts(ai.ChannelList[0]), v => Assert.Equal(Input("Sensor Board", "AI 1", "volts", 0), v, 5));
        }
    }
}
