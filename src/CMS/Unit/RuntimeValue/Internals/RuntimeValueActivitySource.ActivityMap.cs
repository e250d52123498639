using System.Diagnostics;
using System.Runtime.CompilerServices;
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Models;
using Diagnostics.Generator.Core.Annotations;

namespace CMS.Unit.RuntimeValue.Internals;

[ActivityMapToEventSourceAttribute(typeof(RuntimeValueEventSource), AutoIncrementHighestId = true)]
internal static partial class RuntimeValueActivitySource
{
    /// <summary>
    /// Root source for the service. Its name is the prefix shared by every other source below, so a
    /// listener matching on the "CMS.RuntimeValue" prefix also picks up the per-step sources. A
    /// listener that compares names exactly gets only this one. The version comes from the assembly
    /// and is null when the assembly carries no version. ActivitySource accepts a null version, so
    /// this never throws.
    /// </summary>
    public readonly static ActivitySource Source = new ActivitySource("CMS.RuntimeValue",
        typeof(RuntimeValueActivitySource).Assembly.GetName().Version?.ToString());

    /// <summary>
    /// Separate source for value conversion. Keeping conversion apart lets a listener sample or
    /// drop it on its own. When no listener has subscribed to this name, StartActivity on it
    /// returns null. The logging methods in this class take a nullable Activity for that reason, so
    /// callers can pass the result straight through.
    /// </summary>
    public readonly static ActivitySource ConvertSource = new ActivitySource("CMS.RuntimeValue.Convert",
        typeof(RuntimeValueActivitySource).Assembly.GetName().Version?.ToString());

    /// <summary>
    /// Source for writes back to tags. The name must match WriteTagSourceName. Renaming one without
    /// the other breaks any subscription built from the constant.
    /// </summary>
    public readonly static ActivitySource WriteTagSource = new ActivitySource("CMS.RuntimeValue.WriteTag",
        typeof(RuntimeValueActivitySource).Assembly.GetName().Version?.ToString());

    /// <summary>
    /// Source for tag reads. The name must match ReadTagSourceName.
    /// </summary>
    public readonly static ActivitySource ReadTagSource = new ActivitySource("CMS.RuntimeValue.ReadTag",
        typeof(RuntimeValueActivitySource).Assembly.GetName().Version?.ToString());

    /// <summary>
    /// Source named with "Readext". The name must match ReadextTagSourceName exactly, including its
    /// casing, because ActivitySource names are compared as plain strings.
    /// </summary>
    public readonly static ActivitySource ReadextTagSource = new ActivitySource("CMS.RuntimeValue.ReadextTag",
        typeof(RuntimeValueActivitySource).Assembly.GetName().Version?.ToString());

    /// <summary>
    /// Source for change notifications. The name must match ChangedSourceName.
    /// </summary>
    public readonly static ActivitySource ChangedSource = new ActivitySource("CMS.RuntimeValue.Changed",
        typeof(RuntimeValueActivitySource).Assembly.GetName().Version?.ToString());

    /// <summary>
    /// This value must stay equal to the name passed to ConvertSource. Listeners that pick sources
    /// by comparing ActivitySource.Name against these constants would stop matching if only one of
    /// the two strings changed. Note that this constant ends in "TagName" while the others end in
    /// "SourceName"; use it as it stands.
    /// </summary>
    public const string ConvertTagName = "CMS.RuntimeValue.Convert";
    /// <summary>
    /// These constants are compile-time values. Code in other assemblies that reads them gets them
    /// copied in at build time, so a rename here only reaches those assemblies after they are
    /// rebuilt. The static sources above hold their own literal strings rather than reading these
    /// constants. Keep each literal and its constant in step by hand.
    /// </summary>
    public const string WriteTagSourceName = "CMS.RuntimeValue.WriteTag";
    /// <summary>
    /// Must stay equal to the name of ReadTagSource.
    /// </summary>
    public const string ReadTagSourceName = "CMS.RuntimeValue.ReadTag";
    /// <summary>
    /// Must stay equal to the name of ReadextTagSource.
    /// </summary>
    public const string ReadextTagSourceName = "CMS.RuntimeValue.ReadextTag";
    /// <summary>
    /// Must stay equal to the name of ChangedSource. The root Source has no matching constant here.
    /// </summary>
    public const string ChangedSourceName = "CMS.RuntimeValue.Changed";

    /// <summary>
    /// 开始处理,Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(1, ArgTagNames = new[] { "traceId" }, ArgTags = new[] { nameof(traceId) })]
    public static partial void BeginProcessChangeData(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 重复Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(2, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeDunplicateTraceId(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 无更改要求或已取消Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(3, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestCancel(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 未收到更改请求Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(4, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestDechannel(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 开始转换,Id:{traceId},TagId:{tagId},TagName:{tagName},Type:{type},From:{from},Quality:{quality}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagId"></param>
    /// <param name="tagName"></param>
    /// <param name="type"></param>
    /// <param name="from"></param>
    /// <param name="quality"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(5, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestBeginConvertTag(
        Activity? activity,
        string traceId,
        int tagId,
        string tagName,
        int type,
        string from,
        int quality,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 收到只读的标签，跳过处理，Id:{traceId},TagId:{tagId},TagName:{tagName}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagId"></param>
    /// <param name="tagName"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(6, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestReceivedReadonlyTag(
        Activity? activity,
        string traceId,
        int tagId,
        string tagName,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 转换失败,Id:{traceId},Exception:{exception}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="exception"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(7, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestConvertAnyFail(
        Activity? activity,
        string traceId,
        string exception,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 标签未发现，请检查标签名是否正确，Id:{traceId},TagName:{tagName}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagName"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(8, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestTagNotFound(
        Activity? activity,
        string traceId,
        string tagName,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 无法转换为系统可读值，请检查数据库中的设置和线路配置是否正常，Id:{traceId},TagId:{tagId},TagName:{tagName},Exception:{exception}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagId"></param>
    /// <param name="tagName"></param>
    /// <param name="exception"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(9, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestTagToClrFail(
        Activity? activity,
        string traceId,
        int tagId,
        string tagName,
        string exception,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 处理完成,Id:{traceId},GotResultCount:{gotResultCount}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="gotResultCount"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(10, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeRequestEndProcessed(
        Activity? activity,
        string traceId,
        int gotResultCount,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 信号处理时发生了错误，Id:{traceId},Exception:{exception}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="exception"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(98, TraceIdArgName = nameof(traceId))]
    public static partial void ProcessChangeDataError(
        Activity? activity,
        string traceId,
        string exception,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 处理完成，Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(99, TraceIdArgName = nameof(traceId))]
    public static partial void EndProcessChangeData(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 获得可以写入的标签列表，Id:{traceId},Tags:[{tagJson}]
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagJson"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(301, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagJson) }, ArgTagNames = new[] { "variables" })]
    public static partial void PreparedVariables(
        Activity? activity,
        string traceId,
        string tagJson,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 获得可以写入的标签列表为空，Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(302, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId))]
    public static partial void VariableWasNothing(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 开始获取锁，Id:{traceId},Tags:[{tagJson}]
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagJson"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(303, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagJson) }, ArgTagNames = new[] { "variables" })]
    public static partial void StartGetLock(
        Activity? activity,
        string traceId,
        string tagJson,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 已经获得锁，Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(304, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId))]
    public static partial void GotLock(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 已经释放锁，Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(305, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId))]
    public static partial void ReleasedLock(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 无法获取变量或可读写设置不正确，Id:{traceId},TagName:{tagName},Mode:{mode}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagName"></param>
    /// <param name="mode"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(306, ActivityToLevel = ActivityLevelType.None, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagName), nameof(mode) })]
    public static partial void InnerVairableNotFoundOrReadWriteonly(
        Activity? activity,
        string traceId,
        string tagName,
        VariableConfig.ReadWriteMode mode,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 写入标签,Id:{traceId},TagId:{id},TagName:{name},old:{oldValue},new:{newValue}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="id"></param>
    /// <param name="name"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(307, ActivityToLevel = ActivityLevelType.Verbose, TraceIdArgName = nameof(traceId))]
    public static partial void InnerSetValue(
        Activity? activity,
        string traceId,
        int id,
        string name,
        string? oldValue,
        string? newValue,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 写入标签失败,Id:{traceId},TagId:{id},TagName:{name},old:{oldValue},new:{newValue},Exception:{exception}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="id"></param>
    /// <param name="name"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    /// <param name="exception"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(308, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(id), nameof(name) })]
    public static partial void InnerSetValueFail(
        Activity? activity,
        string traceId,
        int id,
        string name,
        string? oldValue,
        string? newValue,
        string exception,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 写入标签,Id:{traceId},Result:{result}({succeed}/{total})
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="succeed"></param>
    /// <param name="total"></param>
    /// <param name="result"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(309, TraceIdArgName = nameof(traceId), ArgTagNames = new[] { "result" }, ArgTags = new[] { nameof(result), nameof(succeed), nameof(total) })]
    public static partial void InnerSetValueComplated(
        Activity? activity,
        string traceId,
        int succeed,
        int total,
        ReadWriteCodeResult result,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 开始使用系统值,Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(310, ActivityToLevel = ActivityLevelType.Verbose, TraceIdArgName = nameof(traceId))]
    public static partial void InnerAsSystem(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 表达式求值器修改了内部环境变量,Id:{traceId},Name:{name},Value:{value}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(320, ActivityToLevel = ActivityLevelType.Verbose, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(name), nameof(value) })]
    public static partial void ExpressionSetVariable(
        Activity? activity,
        string traceId,
        string name,
        string value,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 表达式求值失败,Id:{traceId},TagName:{tagName},Expression:{expression},Exception:{exception}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagName"></param>
    /// <param name="expression"></param>
    /// <param name="exception"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(321, ActivityToLevel = ActivityLevelType.Warning, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagName), nameof(expression) })]
    public static partial void ExpressionEvalFail(
        Activity? activity,
        string traceId,
        string tagName,
        string expression,
        string exception,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 表达式求值成功,Id:{traceId},TagName:{tagName},Expression:{expression},Result:{result}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagName"></param>
    /// <param name="expression"></param>
    /// <param name="result"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(322, ActivityToLevel = ActivityLevelType.Verbose, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagName), nameof(expression), nameof(result) })]
    public static partial void ExpressionEvalSucceed(
        Activity? activity,
        string traceId,
        string tagName,
        string expression,
        string result,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 未找到表达式,Id:{traceId},TagName:{tagName}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagName"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(323, ActivityToLevel = ActivityLevelType.Verbose, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagName) })]
    public static partial void ExpressionNotFound(
        Activity? activity,
        string traceId,
        string tagName,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 写入标签,Id:{traceId},TagJson:[{tagJson}]
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagJson"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(324, ActivityToLevel = ActivityLevelType.Verbose, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagJson) })]
    public static partial void ExpressionWrite(
        Activity? activity,
        string traceId,
        string tagJson,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 标签发生变化,Id:{traceId},Tag:[{tagJson}]
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="tagJson"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(325, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId), ArgTags = new[] { nameof(tagJson) })]
    public static partial void ExpressionReceivedTagChanged(
        Activity? activity,
        string traceId,
        string tagJson,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 所收到的标签发生变化；表达式中无使用这些变量；请检查原因，Id:{traceId}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(326, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId))]
    public static partial void ExpressionReceivedSkip(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 使用表达式计算,Id:{traceId},Name:{names}
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="names"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(327, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId), ArgTags = new[] { "names" })]
    public static partial void ExpressionReceivedStartCalcValue(
        Activity? activity,
        string traceId,
        string names,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// 表达式计算完毕
    /// </summary>
    /// <param name="activity"></param>
    /// <param name="traceId"></param>
    /// <param name="timestamp"></param>
    /// <param name="additionTags"></param>
    /// <param name="filePath"></param>
    /// <param name="lineNumber"></param>
    /// <param name="memberName"></param>
    [ActivityMapToEvent(328, ActivityToLevel = ActivityLevelType.Debug, TraceIdArgName = nameof(traceId))]
    public static partial void ExpressionReceivedCalcComplated(
        Activity? activity,
        string traceId,
        DateTimeOffset timestamp = default,
        IEnumerable<KeyValuePair<string, object?>>? additionTags = null,
        [CallerFilePath] string? filePath = null,
        [CallerMemberName] string? memberName = null,
        [CallerLineNumber] int lineNumber = 0);
}
