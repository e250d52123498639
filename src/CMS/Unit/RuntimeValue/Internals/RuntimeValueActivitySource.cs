/*
 * Reports runtime-value processing events two ways at once. Each method first writes its event to
 * the RuntimeValueEventSource instance, then, only when an Activity is present, records the same
 * arguments on it as an ActivityEvent through AddEvent. The string-only overloads pass
 * Activity.Current, so they trace into whichever activity is ambient on the calling flow. Some
 * methods also stamp activity-level tags, so the span itself carries the latest trace id,
 * variables, expression or result. Nothing is shared between calls except the activity and the
 * event source, so order matters only in that a later tag of the same key replaces an earlier one.
 */
using System.Diagnostics;
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Internals;

/// <summary>
/// The half of the activity map that a source generator would write: each method writes its event to
/// <see cref="RuntimeValueEventSource"/> and, when there is an activity, adds an event named after the
/// method with the arguments as tags and sets the activity tags its mapping names.
/// </summary>
internal static partial class RuntimeValueActivitySource
{
    /// <summary>Adds an event with the arguments and the additional tags as its tags.</summary>
    private static void AddEvent(Activity activity, string name, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, params (string Name, object? Value)[] args)
    {
        // Arguments become the event tags in order. The collection sets by key, so a later
        // argument of the same name replaces an earlier one. An argument whose value is null is
        // removed rather than stored.
        var tags = new ActivityTagsCollection(args.Select(x => KeyValuePair.Create(x.Name, x.Value)));
        // Null additionTags means no extra tags. Extra tags go in after the arguments, so one with
        // a matching key wins: traceId=t1 from the arguments plus extra traceId=t2 leaves t2 on
        // the event.
        foreach (var tag in additionTags ?? [])
        {
            // Setting null through this indexer removes the key, so an extra tag with a null value
            // deletes the same-named argument from the event.
            tags[tag.Key] = tag.Value;
        }
        // The event keeps the timestamp the caller passed, not the time this line runs.
        activity.AddEvent(new ActivityEvent(name, timestamp, tags));
    }

    /// <summary>
    /// Opens the processing record. Besides the event, the trace id goes onto the activity itself,
    /// so the whole span can be found by it.
    /// </summary>
    public static partial void BeginProcessChangeData(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        // The event-source write comes before the null check, so it happens even when no activity
        // is being recorded. Every method below keeps this order.
        RuntimeValueEventSource.Instance.BeginProcessChangeData(traceId);
        // With no activity there is nothing more to record. The same early return guards the
        // activity work in each method below.
        if (activity is null) return;
        // The event is named with nameof, so renaming a method also renames the event that
        // listeners see.
        AddEvent(activity, nameof(BeginProcessChangeData), timestamp, additionTags, ("traceId", traceId));
        // SetTag replaces any earlier traceId tag on this activity, so a second begin on the same
        // span leaves the newer id.
        activity.SetTag("traceId", traceId);
    }

    public static partial void ProcessChangeDunplicateTraceId(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        // The duplicate, cancel and dechannel methods that follow record an event only and set no
        // activity tag.
        RuntimeValueEventSource.Instance.ProcessChangeDunplicateTraceId(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeDunplicateTraceId), timestamp, additionTags, ("traceId", traceId));
    }

    public static partial void ProcessChangeRequestCancel(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestCancel(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestCancel), timestamp, additionTags, ("traceId", traceId));
    }

    public static partial void ProcessChangeRequestDechannel(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestDechannel(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestDechannel), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>
    /// type and quality arrive as ints and go to both the event source and the event tags
    /// unchanged, in the same order as the parameters.
    /// </summary>
    public static partial void ProcessChangeRequestBeginConvertTag(Activity? activity, string traceId, int tagId, string tagName, int type, string from, int quality, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestBeginConvertTag(traceId, tagId, tagName, type, from, quality);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestBeginConvertTag), timestamp, additionTags, ("traceId", traceId), ("tagId", tagId), ("tagName", tagName), ("type", type), ("from", from), ("quality", quality));
    }

    /// <summary>
    /// Records which read-only tag was met, by id and name, as event tags only. The activity's own
    /// tags are left as they were.
    /// </summary>
    public static partial void ProcessChangeRequestReceivedReadonlyTag(Activity? activity, string traceId, int tagId, string tagName, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestReceivedReadonlyTag(traceId, tagId, tagName);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestReceivedReadonlyTag), timestamp, additionTags, ("traceId", traceId), ("tagId", tagId), ("tagName", tagName));
    }

    /// <summary>
    /// The exception arrives as a string, so both outputs carry its text rather than an exception
    /// object.
    /// </summary>
    public static partial void ProcessChangeRequestConvertAnyFail(Activity? activity, string traceId, string exception, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestConvertAnyFail(traceId, exception);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestConvertAnyFail), timestamp, additionTags, ("traceId", traceId), ("exception", exception));
    }

    public static partial void ProcessChangeRequestTagNotFound(Activity? activity, string traceId, string tagName, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestTagNotFound(traceId, tagName);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestTagNotFound), timestamp, additionTags, ("traceId", traceId), ("tagName", tagName));
    }

    /// <summary>
    /// Like the conversion failure above, this carries the exception as text, and it adds the tag
    /// id and name to the event only.
    /// </summary>
    public static partial void ProcessChangeRequestTagToClrFail(Activity? activity, string traceId, int tagId, string tagName, string exception, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestTagToClrFail(traceId, tagId, tagName, exception);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestTagToClrFail), timestamp, additionTags, ("traceId", traceId), ("tagId", tagId), ("tagName", tagName), ("exception", exception));
    }

    /// <summary>
    /// gotResultCount goes onto the event as an int tag, next to the trace id.
    /// </summary>
    public static partial void ProcessChangeRequestEndProcessed(Activity? activity, string traceId, int gotResultCount, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeRequestEndProcessed(traceId, gotResultCount);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeRequestEndProcessed), timestamp, additionTags, ("traceId", traceId), ("gotResultCount", gotResultCount));
    }

    public static partial void ProcessChangeDataError(Activity? activity, string traceId, string exception, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ProcessChangeDataError(traceId, exception);
        if (activity is null) return;
        AddEvent(activity, nameof(ProcessChangeDataError), timestamp, additionTags, ("traceId", traceId), ("exception", exception));
    }

    /// <summary>
    /// Closes the record that BeginProcessChangeData opens. It sets no activity tag, so the traceId
    /// tag stays as the start set it.
    /// </summary>
    public static partial void EndProcessChangeData(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.EndProcessChangeData(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(EndProcessChangeData), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>
    /// Also stamps the activity's variables tag. StartGetLock writes the same key, so whichever of
    /// the two runs later on an activity leaves its JSON there.
    /// </summary>
    public static partial void PreparedVariables(Activity? activity, string traceId, string tagJson, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.PreparedVariables(traceId, tagJson);
        if (activity is null) return;
        AddEvent(activity, nameof(PreparedVariables), timestamp, additionTags, ("traceId", traceId), ("tagJson", tagJson));
        activity.SetTag("variables", tagJson);
    }

    /// <summary>Records the PreparedVariables event on <see cref="Activity.Current"/>.</summary>
    public static void PreparedVariables(string traceId, string tagJson) => PreparedVariables(Activity.Current, traceId, tagJson);

    /// <summary>
    /// Event only. No activity tag marks that there was nothing to process.
    /// </summary>
    public static partial void VariableWasNothing(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.VariableWasNothing(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(VariableWasNothing), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>Records the VariableWasNothing event on <see cref="Activity.Current"/>.</summary>
    public static void VariableWasNothing(string traceId) => VariableWasNothing(Activity.Current, traceId);

    /// <summary>
    /// Overwrites the variables tag that PreparedVariables may have set on the same activity, with
    /// the JSON passed here.
    /// </summary>
    public static partial void StartGetLock(Activity? activity, string traceId, string tagJson, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.StartGetLock(traceId, tagJson);
        if (activity is null) return;
        AddEvent(activity, nameof(StartGetLock), timestamp, additionTags, ("traceId", traceId), ("tagJson", tagJson));
        activity.SetTag("variables", tagJson);
    }

    /// <summary>Records the StartGetLock event on <see cref="Activity.Current"/>.</summary>
    public static void StartGetLock(string traceId, string tagJson) => StartGetLock(Activity.Current, traceId, tagJson);

    /// <summary>
    /// GotLock and ReleasedLock carry only the trace id. Together with StartGetLock they show on
    /// the event timeline how long the lock was awaited and held.
    /// </summary>
    public static partial void GotLock(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.GotLock(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(GotLock), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>Records the GotLock event on <see cref="Activity.Current"/>.</summary>
    public static void GotLock(string traceId) => GotLock(Activity.Current, traceId);

    public static partial void ReleasedLock(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ReleasedLock(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(ReleasedLock), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>Records the ReleasedLock event on <see cref="Activity.Current"/>.</summary>
    public static void ReleasedLock(string traceId) => ReleasedLock(Activity.Current, traceId);

    /// <summary>
    /// Besides the event, tagName and mode become activity tags, with mode stored as the enum
    /// value. The tagName key is shared with the expression methods, so the last call on the
    /// activity decides it.
    /// </summary>
    public static partial void InnerVairableNotFoundOrReadWriteonly(Activity? activity, string traceId, string tagName, VariableConfig.ReadWriteMode mode, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.InnerVairableNotFoundOrReadWriteonly(traceId, tagName, mode);
        if (activity is null) return;
        AddEvent(activity, nameof(InnerVairableNotFoundOrReadWriteonly), timestamp, additionTags, ("traceId", traceId), ("tagName", tagName), ("mode", mode));
        activity.SetTag("tagName", tagName);
        activity.SetTag("mode", mode);
    }

    /// <summary>Records the InnerVairableNotFoundOrReadWriteonly event on <see cref="Activity.Current"/>.</summary>
    public static void InnerVairableNotFoundOrReadWriteonly(string traceId, string tagName, VariableConfig.ReadWriteMode mode) => InnerVairableNotFoundOrReadWriteonly(Activity.Current, traceId, tagName, mode);

    /// <summary>
    /// oldValue and newValue may be null. A null one is dropped from the event tags rather than
    /// stored, because the tag collection removes keys set to null.
    /// </summary>
    public static partial void InnerSetValue(Activity? activity, string traceId, int id, string name, string? oldValue, string? newValue, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.InnerSetValue(traceId, id, name, oldValue, newValue);
        if (activity is null) return;
        AddEvent(activity, nameof(InnerSetValue), timestamp, additionTags, ("traceId", traceId), ("id", id), ("name", name), ("oldValue", oldValue), ("newValue", newValue));
    }

    /// <summary>Records the InnerSetValue event on <see cref="Activity.Current"/>.</summary>
    public static void InnerSetValue(string traceId, int id, string name, string? oldValue, string? newValue) => InnerSetValue(Activity.Current, traceId, id, name, oldValue, newValue);

    /// <summary>
    /// Only this failure path stamps id and name on the activity. The success path above records
    /// the event alone.
    /// </summary>
    public static partial void InnerSetValueFail(Activity? activity, string traceId, int id, string name, string? oldValue, string? newValue, string exception, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.InnerSetValueFail(traceId, id, name, oldValue, newValue, exception);
        if (activity is null) return;
        AddEvent(activity, nameof(InnerSetValueFail), timestamp, additionTags, ("traceId", traceId), ("id", id), ("name", name), ("oldValue", oldValue), ("newValue", newValue), ("exception", exception));
        activity.SetTag("id", id);
        activity.SetTag("name", name);
    }

    /// <summary>Records the InnerSetValueFail event on <see cref="Activity.Current"/>.</summary>
    public static void InnerSetValueFail(string traceId, int id, string name, string? oldValue, string? newValue, string exception) => InnerSetValueFail(Activity.Current, traceId, id, name, oldValue, newValue, exception);

    /// <summary>
    /// The activity tag packs three values into one string: result Partial with succeed 2 and total
    /// 3 gives Partial(2/3). The event keeps them as separate tags.
    /// </summary>
    public static partial void InnerSetValueComplated(Activity? activity, string traceId, int succeed, int total, ReadWriteCodeResult result, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.InnerSetValueComplated(traceId, succeed, total, result);
        if (activity is null) return;
        AddEvent(activity, nameof(InnerSetValueComplated), timestamp, additionTags, ("traceId", traceId), ("succeed", succeed), ("total", total), ("result", result));
        activity.SetTag("result", $"{result}({succeed}/{total})");
    }

    /// <summary>Records the InnerSetValueComplated event on <see cref="Activity.Current"/>.</summary>
    public static void InnerSetValueComplated(string traceId, int succeed, int total, ReadWriteCodeResult result) => InnerSetValueComplated(Activity.Current, traceId, succeed, total, result);

    /// <summary>
    /// Event only, carrying the trace id and nothing else.
    /// </summary>
    public static partial void InnerAsSystem(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.InnerAsSystem(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(InnerAsSystem), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>Records the InnerAsSystem event on <see cref="Activity.Current"/>.</summary>
    public static void InnerAsSystem(string traceId) => InnerAsSystem(Activity.Current, traceId);

    /// <summary>
    /// name and value are stamped on the activity too, replacing any earlier tags with those keys,
    /// such as the name set by InnerSetValueFail.
    /// </summary>
    public static partial void ExpressionSetVariable(Activity? activity, string traceId, string name, string value, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionSetVariable(traceId, name, value);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionSetVariable), timestamp, additionTags, ("traceId", traceId), ("name", name), ("value", value));
        activity.SetTag("name", name);
        activity.SetTag("value", value);
    }

    /// <summary>
    /// Stamps tagName and expression on the activity, but not the exception, which stays on the
    /// event only.
    /// </summary>
    public static partial void ExpressionEvalFail(Activity? activity, string traceId, string tagName, string expression, string exception, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionEvalFail(traceId, tagName, expression, exception);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionEvalFail), timestamp, additionTags, ("traceId", traceId), ("tagName", tagName), ("expression", expression), ("exception", exception));
        activity.SetTag("tagName", tagName);
        activity.SetTag("expression", expression);
    }

    /// <summary>Records the ExpressionEvalFail event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionEvalFail(string traceId, string tagName, string expression, string exception) => ExpressionEvalFail(Activity.Current, traceId, tagName, expression, exception);

    /// <summary>
    /// Sets the same keys as the failure path plus result. A success after a failure on one
    /// activity overwrites tagName and expression and adds result.
    /// </summary>
    public static partial void ExpressionEvalSucceed(Activity? activity, string traceId, string tagName, string expression, string result, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionEvalSucceed(traceId, tagName, expression, result);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionEvalSucceed), timestamp, additionTags, ("traceId", traceId), ("tagName", tagName), ("expression", expression), ("result", result));
        activity.SetTag("tagName", tagName);
        activity.SetTag("expression", expression);
        activity.SetTag("result", result);
    }

    /// <summary>Records the ExpressionEvalSucceed event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionEvalSucceed(string traceId, string tagName, string expression, string result) => ExpressionEvalSucceed(Activity.Current, traceId, tagName, expression, result);

    /// <summary>
    /// Sets tagName on the activity, so the name of the missing expression replaces any tagName an
    /// earlier call left.
    /// </summary>
    public static partial void ExpressionNotFound(Activity? activity, string traceId, string tagName, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionNotFound(traceId, tagName);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionNotFound), timestamp, additionTags, ("traceId", traceId), ("tagName", tagName));
        activity.SetTag("tagName", tagName);
    }

    /// <summary>Records the ExpressionNotFound event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionNotFound(string traceId, string tagName) => ExpressionNotFound(Activity.Current, traceId, tagName);

    /// <summary>
    /// ExpressionWrite and ExpressionReceivedTagChanged both write the tagJson key. It is separate
    /// from the variables key used by PreparedVariables and StartGetLock, so the two kinds do not
    /// overwrite each other.
    /// </summary>
    public static partial void ExpressionWrite(Activity? activity, string traceId, string tagJson, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionWrite(traceId, tagJson);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionWrite), timestamp, additionTags, ("traceId", traceId), ("tagJson", tagJson));
        activity.SetTag("tagJson", tagJson);
    }

    /// <summary>Records the ExpressionWrite event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionWrite(string traceId, string tagJson) => ExpressionWrite(Activity.Current, traceId, tagJson);

    public static partial void ExpressionReceivedTagChanged(Activity? activity, string traceId, string tagJson, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionReceivedTagChanged(traceId, tagJson);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionReceivedTagChanged), timestamp, additionTags, ("traceId", traceId), ("tagJson", tagJson));
        activity.SetTag("tagJson", tagJson);
    }

    /// <summary>Records the ExpressionReceivedTagChanged event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionReceivedTagChanged(string traceId, string tagJson) => ExpressionReceivedTagChanged(Activity.Current, traceId, tagJson);

    /// <summary>
    /// Event only. A skipped change leaves the activity tags as they were.
    /// </summary>
    public static partial void ExpressionReceivedSkip(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionReceivedSkip(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionReceivedSkip), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>Records the ExpressionReceivedSkip event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionReceivedSkip(string traceId) => ExpressionReceivedSkip(Activity.Current, traceId);

    /// <summary>
    /// names is one string, stored as given both on the event and as the names activity tag.
    /// </summary>
    public static partial void ExpressionReceivedStartCalcValue(Activity? activity, string traceId, string names, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionReceivedStartCalcValue(traceId, names);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionReceivedStartCalcValue), timestamp, additionTags, ("traceId", traceId), ("names", names));
        activity.SetTag("names", names);
    }

    /// <summary>Records the ExpressionReceivedStartCalcValue event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionReceivedStartCalcValue(string traceId, string names) => ExpressionReceivedStartCalcValue(Activity.Current, traceId, names);

    /// <summary>
    /// Ends the calculation record with the trace id only, so it must be matched to its start event
    /// by that id.
    /// </summary>
    public static partial void ExpressionReceivedCalcComplated(Activity? activity, string traceId, DateTimeOffset timestamp, IEnumerable<KeyValuePair<string, object?>>? additionTags, string? filePath, string? memberName, int lineNumber)
    {
        RuntimeValueEventSource.Instance.ExpressionReceivedCalcComplated(traceId);
        if (activity is null) return;
        AddEvent(activity, nameof(ExpressionReceivedCalcComplated), timestamp, additionTags, ("traceId", traceId));
    }

    /// <summary>Records the ExpressionReceivedCalcComplated event on <see cref="Activity.Current"/>.</summary>
    public static void ExpressionReceivedCalcComplated(string traceId) => ExpressionReceivedCalcComplated(Activity.Current, traceId);
}
