/*
 * Checks that reads and writes are reported through the unit's diagnostics. These are stopped
 * activities with tags and events, EventSource events and polling counters, and delay measurements
 * on the meter. The counter sample types that turn EventCounters payloads into a
 * RuntimeValueEventCounter are checked too. Each test attaches its own listener after loading,
 * because listeners see the whole process. Counters are awaited by polling with WaitForAsync.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Diagnostics.Tracing;
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Internals;
using Diagnostics.Helpers;
using static CMS.Unit.RuntimeValue.Tests.Cell;

namespace CMS.Unit.RuntimeValue.Tests;

public class DiagnosticsTests
{
    /// <summary>An in-process listener on the CMS.RuntimeValue sources, counters every 0.2 s.</summary>
    private sealed class EventRecorder : EventListener
    {
        public List<EventWrittenEventArgs> Events { get; } = [];

        public List<EventWrittenEventArgs> Counters(string source)
        {
            lock (Events) return Events.Where(x => x.EventName == "EventCounters" && x.EventSource.Name == source).ToList();
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            // Enables every source whose name starts with CMS.RuntimeValue, which also takes in
            // the test's own CMS.RuntimeValue.Tests.Other source. Counters publish only when
            // EventCounterIntervalSec is given; here they publish every 0.2 s.
            if (eventSource.Name.StartsWith("CMS.RuntimeValue"))
                EnableEvents(eventSource, EventLevel.Verbose, EventKeywords.All, new Dictionary<string, string?> { ["EventCounterIntervalSec"] = "0.2" });
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            // Events can arrive on the counter timer thread, so the list is locked here and in
            // Counters.
            lock (Events) Events.Add(eventData);
        }
    }

    /// <summary>
    /// A second source publishing a counter of the same name, runtime-value-read-total, whose value
    /// is always 1. It lets the sample test check that payloads from other sources are ignored.
    /// </summary>
    [EventSource(Name = "CMS.RuntimeValue.Tests.Other")]
    private sealed class OtherSource : EventSource
    {
        private readonly PollingCounter counter;

        public OtherSource() => counter = new PollingCounter("runtime-value-read-total", this, () => 1);
    }

    /// <summary>Test double of a counter session.</summary>
    private sealed class CounterFeed : ICounterResult
    {
        public event EventHandler<ICounterPayload>? PayloadReceived;

        public void Send(IEnumerable<EventWrittenEventArgs> events)
        {
            // Turns each recorded EventCounters event into one CounterPayload for the subscriber.
            foreach (var e in events) PayloadReceived?.Invoke(this, new CounterPayload(e));
        }
    }

    private static async Task WaitForAsync(Func<bool> done)
    {
        // Polls up to 100 times, 100 ms apart, then asserts. A condition that never holds fails
        // after about 10 s instead of hanging.
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(100);
        Assert.True(done());
    }

    [Fact]
    public async Task Activities_TraceReadsAndWrites()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"));
        var root = await cell.LoadAsync();
        // The recorder starts after loading, so only the activities of the read and write below
        // are recorded.
        using var recorder = new ActivityRecorder();

        var read = await root.ReadVariableAsync(["A"]);
        await cell.WriteAsync("A", 2);

        var readTag = recorder.Stopped.Single(x => x.OperationName == "CMS.RuntimeValue.ReadTag");
        // The read result's TraceId is the ReadTag activity's trace id in string form.
        Assert.Equal(read.TraceId, readTag.TraceId.ToString());
        Assert.Equal("A", readTag.GetTagItem("variable"));
        Assert.NotNull(readTag.GetTagItem("siotTraceId"));
        Assert.NotNull(readTag.GetTagItem("origin.traceid"));
        var writeTag = recorder.Stopped.Single(x => x.OperationName == "CMS.RuntimeValue.WriteTag");
        // Only the first five events are compared: taking the lock, the inner set, releasing the
        // lock and completion, in this order.
        Assert.Equal(["StartGetLock", "GotLock", "InnerSetValue", "ReleasedLock", "InnerSetValueComplated"], writeTag.Events.Select(x => x.Name).Take(5));
        Assert.Equal("Success(1/1)", writeTag.GetTagItem("result"));
    }

    [Fact]
    public async Task EventSource_WritesEventsAndCounters()
    {
        var a = Inner("A", VariableDataType.Int32, "1");
        using var cell = new Cell(a);
        var root = await cell.LoadAsync();
        using var recorder = new EventRecorder();
        // Waiting for a first counter payload makes sure the source is enabled before the write,
        // so its events are captured. before holds the read total at that point.
        await WaitForAsync(() => recorder.Counters("CMS.RuntimeValue").Count > 0);
        var before = TotalReads(recorder);

        await cell.WriteAsync("A", 2);
        List<EventWrittenEventArgs> events;
        // Events are copied right after the write, before the reads below add more, keeping only
        // ids from 301 to 309.
        lock (recorder.Events) events = recorder.Events.Where(x => x.EventId > 300 && x.EventId < 310).ToList();
        for (var i = 0; i < 3; i++) await root.ReadVariableAsync(["A"]);

        Assert.Equal([303, 304, 307, 305, 309], events.Select(x => x.EventId));
        // events[2] is event 307. After its first field it carries the tag Id, the name, the old
        // text "1" and the new text "2".
        Assert.Equal([a.Id, "A", "1", "2"], events[2].Payload!.Skip(1));
        Assert.Equal([1, 1, 2], events[4].Payload!.Skip(1).Select(Convert.ToInt32));
        // Counters are polled on a timer, so the three reads appear in runtime-value-read-total
        // only on a later tick. The test waits until the total is exactly before + 3.
        await WaitForAsync(() => TotalReads(recorder) == before + 3);
    }

    private static double TotalReads(EventRecorder recorder)
        => recorder.Counters("CMS.RuntimeValue").Select(x => new CounterPayload(x)).Last(x => x.Name == "runtime-value-read-total").Value;

    [Fact]
    public async Task DelayMeter_RecordsMilliseconds()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"));
        var root = await cell.LoadAsync();
        var delays = new List<(string, double)>();
        using var listener = new MeterListener
        {
            InstrumentPublished = (instrument, l) => { if (instrument.Meter.Name == DelayMeter.MeterName) l.EnableMeasurementEvents(instrument); },
        };
        listener.SetMeasurementEventCallback<double>((instrument, value, _, _) => delays.Add((instrument.Name, value)));
        listener.Start();

        var watch = Stopwatch.StartNew();
        for (var i = 0; i < 3; i++) await root.ReadVariableAsync(["A"]);
        await cell.WriteAsync("A", 2);
        watch.Stop();

        Assert.Equal(["read.delay", "read.delay", "read.delay", "write.delay"], delays.Select(x => x.Item1));
        // Delays are in milliseconds, so each must lie between 0 and the stopwatch time of all
        // four calls.
        Assert.All(delays, x => Assert.InRange(x.Item2, 0, watch.Elapsed.TotalMilliseconds));
    }

    [Fact]
    public async Task SampleCreator_CountsTheProvidersCounters()
    {
        using var other = new OtherSource();
        using var recorder = new EventRecorder();
        // Waits for at least nine CMS.RuntimeValue counter payloads and at least one payload from
        // the other source.
        await WaitForAsync(() => recorder.Counters("CMS.RuntimeValue").Count >= 9 && recorder.Counters(other.Name).Count > 0);
        var feed = new CounterFeed();
        using var sample = RuntimeValueEventSampleCreator.Instance.GetSample(feed)!;
        var counter = (RuntimeValueEventCounter)sample.Counter;
        var changed = 0;
        counter.Changed += (_, _) => changed++;

        // Payloads from another source, even under a matching counter name, must neither raise
        // Changed nor set RuntimeValueReadTotal.
        feed.Send(recorder.Counters(other.Name));
        Assert.Equal(0, changed);
        Assert.Null(counter.RuntimeValueReadTotal);

        // OnceAsync is taken before sending, so the change caused by the nine payloads below is
        // not missed.
        var once = counter.OnceAsync();
        feed.Send(recorder.Counters("CMS.RuntimeValue").Take(9));
        await once.WaitAsync(TimeSpan.FromSeconds(5));
        // ToString writes one non-empty line per counter, nine in all.
        Assert.Equal(9, counter.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains("Total read ", counter.ToString());
    }

    [Fact]
    public async Task IntervalCounter_RaisesOncePerTick()
    {
        using var recorder = new EventRecorder();
        await WaitForAsync(() => recorder.Counters("CMS.RuntimeValue").Count >= 9);
        // With a 300 ms interval, nine updates sent together and then 800 ms of waiting must raise
        // Changed exactly once. Later ticks with no new payloads do not raise it again.
        using var counter = new IntervalRuntimeValueEventCounter(TimeSpan.FromMilliseconds(300));
        var changed = 0;
        counter.Changed += (_, _) => Interlocked.Increment(ref changed);
        await Task.Delay(100);

        foreach (var e in recorder.Counters("CMS.RuntimeValue").Take(9)) counter.Update(new CounterPayload(e));
        await Task.Delay(800);

        Assert.Equal(1, changed);
    }
}
