/*
 * Collects counter payloads from the "CMS.RuntimeValue" provider into nine fields, one per counter
 * name. Update drops payloads from other providers or with unknown names, stores the rest through
 * the valueSetter table and then raises Changed. OnceAsync waits until a Changed event finds all
 * nine fields set, Reset clears them, and WriteTo prints the set ones in aligned columns. Every
 * field is read and written with Volatile so payloads stored on one thread are seen by readers on
 * others.
 */
using Diagnostics.Generator.Core.Annotations;
using Diagnostics.Helpers;
using Diagnostics.Helpers.Annotations;
using Microsoft.Diagnostics.Tracing;
using System.Collections;
using System.Diagnostics.Tracing;

namespace CMS.Unit.RuntimeValue.Internals;

[EventPipeProvider("CMS.RuntimeValue", EventLevel.Informational)]
[CounterMapping(ForAnysProviders = true,
    ForProviders = new[] { "CMS.RuntimeValue" },
    WithInterval = true, WithCreator = true, CreatorHasInstance = true)]
internal class RuntimeValueEventCounter : IEventCounter<RuntimeValueEventCounter>, IEventCounterProvider
{
    // Each field holds the latest payload for the counter name in its attribute; it stays null
    // until Update stores one and becomes null again after Reset.
    [CounterItem("runtime-value-changed-total")]
    private ICounterPayload? runtimeValueChangedTotal;
    [CounterItem("runtime-value-changed-pre")]
    private ICounterPayload? runtimeValueChangedPre;

    [CounterItem("runtime-value-write-total")]
    private ICounterPayload? runtimeValueWriteTotal;
    [CounterItem("runtime-value-write-pre")]
    private ICounterPayload? runtimeValueWritePre;

    [CounterItem("runtime-value-read-total")]
    private ICounterPayload? runtimeValueReadTotal;
    [CounterItem("runtime-value-read-pre")]
    private ICounterPayload? runtimeValueReadPre;

    [CounterItem("runtime-value-read-fail")]
    private ICounterPayload? runtimeValueReadFail;
    [CounterItem("runtime-value-write-fail")]
    private ICounterPayload? runtimeValueWriteFail;

    [CounterItem("runtime-value-read-ex-fail")]
    private ICounterPayload? runtimeValueReadExFail;

    // The supported names are the keys of valueSetter, so a new counter needs an entry there, a
    // field, and a branch in TryGetCounterPayload.
    public static IEnumerable<string> SupportEventNames => valueSetter.Keys;
    public static int SupportEventNameCount => valueSetter.Count;
    public static bool IsSupportEventName(string name)
    {
        return valueSetter.ContainsKey(name);
    }

    public ICounterPayload? RuntimeValueChangedTotal => Volatile.Read(ref runtimeValueChangedTotal);
    public ICounterPayload? RuntimeValueChangedPre => Volatile.Read(ref runtimeValueChangedPre);

    public ICounterPayload? RuntimeValueWriteTotal => Volatile.Read(ref runtimeValueWriteTotal);
    public ICounterPayload? RuntimeValueWritePre => Volatile.Read(ref runtimeValueWritePre);

    public ICounterPayload? RuntimeValueReadTotal => Volatile.Read(ref runtimeValueReadTotal);
    public ICounterPayload? RuntimeValueReadPre => Volatile.Read(ref runtimeValueReadPre);

    public ICounterPayload? RuntimeValueReadFail => Volatile.Read(ref runtimeValueReadFail);
    public ICounterPayload? RuntimeValueWriteFail => Volatile.Read(ref runtimeValueWriteFail);

    public ICounterPayload? RuntimeValueReadExFail => Volatile.Read(ref runtimeValueReadExFail);

    public static int? SupportProviderCount => null;
    public static bool ForAnysProviders => true;

    public static IEnumerable<string> ForProviderNames => forProviderNames;
    // Uses the HashSet's default string comparer, so the match is exact and case-sensitive.
    public static bool IsSupportProviderNames(string name)
    {
        return forProviderNames.Contains(name);
    }

    // Each property is a separate volatile read, so the result reflects the fields at the moment
    // each one is checked; OnceAsync uses it to decide when every counter has arrived.
    public bool AllNotNull => RuntimeValueChangedTotal is not null
        && RuntimeValueChangedPre is not null
        && RuntimeValueWriteTotal is not null
        && RuntimeValueWritePre is not null
        && RuntimeValueReadTotal is not null
        && RuntimeValueReadPre is not null
        && RuntimeValueReadFail is not null
        && RuntimeValueWriteFail is not null
        && RuntimeValueReadExFail is not null;
    public IEnumerable<string> EventNames => valueSetter.Keys;
    public int EventNameCount => valueSetter.Count;

    // Clears every payload without raising Changed, so a waiting OnceAsync is not woken by a
    // reset.
    public void Reset()
    {
        Volatile.Write(ref runtimeValueChangedTotal, null);
        Volatile.Write(ref runtimeValueChangedPre, null);

        Volatile.Write(ref runtimeValueWriteTotal, null);
        Volatile.Write(ref runtimeValueWritePre, null);

        Volatile.Write(ref runtimeValueReadTotal, null);
        Volatile.Write(ref runtimeValueReadPre, null);

        Volatile.Write(ref runtimeValueReadFail, null);
        Volatile.Write(ref runtimeValueWriteFail, null);

        Volatile.Write(ref runtimeValueReadExFail, null);
    }

    // Maps each counter name to a setter that stores a payload in the matching field; Update looks
    // names up here, and the keys also serve as the list of supported event names.
    private static readonly IReadOnlyDictionary<string, Action<RuntimeValueEventCounter, ICounterPayload>> valueSetter = new Dictionary<string, Action<RuntimeValueEventCounter, ICounterPayload>>
    {
        ["runtime-value-changed-total"] = (t, p) => Volatile.Write(ref t.runtimeValueChangedTotal, p),
        ["runtime-value-changed-pre"] = (t, p) => Volatile.Write(ref t.runtimeValueChangedPre, p),

        ["runtime-value-write-total"] = (t, p) => Volatile.Write(ref t.runtimeValueWriteTotal, p),
        ["runtime-value-write-pre"] = (t, p) => Volatile.Write(ref t.runtimeValueWritePre, p),

        ["runtime-value-read-total"] = (t, p) => Volatile.Write(ref t.runtimeValueReadTotal, p),
        ["runtime-value-read-pre"] = (t, p) => Volatile.Write(ref t.runtimeValueReadPre, p),

        ["runtime-value-read-fail"] = (t, p) => Volatile.Write(ref t.runtimeValueReadFail, p),
        ["runtime-value-write-fail"] = (t, p) => Volatile.Write(ref t.runtimeValueWriteFail, p),

        ["runtime-value-read-ex-fail"] = (t, p) => Volatile.Write(ref t.runtimeValueReadExFail, p),
    };

    private static readonly HashSet<string> forProviderNames =
        [
            "CMS.RuntimeValue",
        ];

    #region IEventCounter
    #region event
    public event EventHandler? Changed;
    #endregion
    // Returns true for any known name even when its payload is still null, so a caller must check
    // payload as well; for example, "runtime-value-read-fail" before any update gives true with a
    // null payload, while an unknown name gives false.
    public bool TryGetCounterPayload(string name, out ICounterPayload? payload)
    {
        if (name == "runtime-value-changed-total") { payload = RuntimeValueChangedTotal; return true; }
        if (name == "runtime-value-changed-pre") { payload = RuntimeValueChangedPre; return true; }
        if (name == "runtime-value-write-total") { payload = RuntimeValueWriteTotal; return true; }
        if (name == "runtime-value-write-pre") { payload = RuntimeValueWritePre; return true; }
        if (name == "runtime-value-read-total") { payload = RuntimeValueReadTotal; return true; }
        if (name == "runtime-value-read-pre") { payload = RuntimeValueReadPre; return true; }
        if (name == "runtime-value-read-fail") { payload = RuntimeValueReadFail; return true; }
        if (name == "runtime-value-write-fail") { payload = RuntimeValueWriteFail; return true; }

        if (name == "runtime-value-read-ex-fail") { payload = RuntimeValueReadExFail; return true; }

        payload = null;
        return false;
    }
    public async Task OnceAsync(CancellationToken token = default)
    {
        // Without RunContinuationsAsynchronously, the code after the await may run on the thread
        // that raises Changed.
        var taskSource = new TaskCompletionSource();
        // The registration is disposed when the wait ends, so a long-lived token does not keep
        // this completion source.
        using var registration = token.CanBeCanceled ? token.Register(() => taskSource.TrySetCanceled()) : default;
        // The check runs only when Changed fires, so if all payloads are already present when
        // OnceAsync starts, it still waits for the next update.
        EventHandler handler = (_, __) =>
        {
            if (AllNotNull) taskSource.TrySetResult();
        };

        Changed += handler;
        try
        {
            await taskSource.Task;
        }
        finally
        {
            // Unsubscribing in finally removes the handler on both completion and cancellation, so
            // handlers do not pile up on the event.
            Changed -= handler;
        }
    }
    #endregion

    #region RaiseChanged
    protected void RaiseChanged()
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Copy
    // MemberwiseClone is a shallow copy: the copy shares the same payload objects and also takes
    // over the current Changed subscribers.
    public RuntimeValueEventCounter Copy()
    {
        return (RuntimeValueEventCounter)MemberwiseClone();
    }
    #endregion

    #region Update
    // A payload is stored only if it carries a TraceEvent or WrittenEventArgs, its provider name
    // (from TraceEvent, else from EventSource) is in forProviderNames, and its name has a setter;
    // for example, "runtime-value-read-total" from "CMS.RuntimeValue" lands in
    // runtimeValueReadTotal and raises Changed, while the same name from another provider is
    // dropped.
    public void Update(ICounterPayload payload)
    {
        if (payload.TraceEvent is null && payload.WrittenEventArgs is null) return;
        if (!forProviderNames.Contains(payload.TraceEvent?.ProviderName ?? payload.EventSource.Name)) return;
        if (payload.Name is null) return;
        if (!valueSetter.TryGetValue(payload.Name, out var setter)) return;
        setter(this, payload);
        OnUpdated(payload);
    }
    // Called after every stored payload; an override that does not call the base stops Changed
    // from firing, and OnceAsync then never completes.
    protected virtual void OnUpdated(ICounterPayload payload)
    {
        RaiseChanged();
    }
    #endregion

    #region WriteTo
    // Each property is read once into a local, so the null check and the printed values use the
    // same payload even if Update runs at the same time.
    public virtual void WriteTo(TextWriter tw)
    {
        var max = 0;

        var runtimeValueChangedTotal = RuntimeValueChangedTotal;
        var runtimeValueChangedPre = RuntimeValueChangedPre;

        var runtimeValueWriteTotal = RuntimeValueWriteTotal;
        var runtimeValueWritePre = RuntimeValueWritePre;

        var runtimeValueReadTotal = RuntimeValueReadTotal;
        var runtimeValueReadPre = RuntimeValueReadPre;

        var runtimeValueReadFail = RuntimeValueReadFail;
        var runtimeValueWriteFail = RuntimeValueWriteFail;

        var runtimeValueReadExFail = RuntimeValueReadExFail;

        // The column width is the longest display name among the set payloads; with names of 10
        // and 5 characters, max is 10.
        max = Math.Max(max, runtimeValueChangedTotal?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueChangedPre?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueWriteTotal?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueWritePre?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueReadTotal?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueReadPre?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueReadFail?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueWriteFail?.DisplayName?.Length ?? 0);
        max = Math.Max(max, runtimeValueReadExFail?.DisplayName?.Length ?? 0);
        // The format is built per call; with max 10 it becomes "{0,-10} {1} {2}", which
        // left-aligns the name in 10 columns before the value and unit.
        if (runtimeValueChangedTotal is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueChangedTotal.DisplayName, runtimeValueChangedTotal.Value, runtimeValueChangedTotal.Unit);
        if (runtimeValueChangedPre is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueChangedPre.DisplayName, runtimeValueChangedPre.Value, runtimeValueChangedPre.Unit);
        if (runtimeValueWriteTotal is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueWriteTotal.DisplayName, runtimeValueWriteTotal.Value, runtimeValueWriteTotal.Unit);
        if (runtimeValueWritePre is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueWritePre.DisplayName, runtimeValueWritePre.Value, runtimeValueWritePre.Unit);
        if (runtimeValueReadTotal is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueReadTotal.DisplayName, runtimeValueReadTotal.Value, runtimeValueReadTotal.Unit);
        if (runtimeValueReadPre is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueReadPre.DisplayName, runtimeValueReadPre.Value, runtimeValueReadPre.Unit);
        if (runtimeValueReadFail is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueReadFail.DisplayName, runtimeValueReadFail.Value, runtimeValueReadFail.Unit);
        if (runtimeValueWriteFail is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueWriteFail.DisplayName, runtimeValueWriteFail.Value, runtimeValueWriteFail.Unit);
        if (runtimeValueReadExFail is not null)
            tw.WriteLine($"{{0,-{max}}} {{1}} {{2}}", runtimeValueReadExFail.DisplayName, runtimeValueReadExFail.Value, runtimeValueReadExFail.Unit);
    }
    #endregion

    #region ToString
    // Returns an empty string when no payload is set, because WriteTo skips every null counter.
    public override string ToString()
    {
        var sw = new StringWriter();
        WriteTo(sw);
        return sw.ToString();
    }
    #endregion
}
