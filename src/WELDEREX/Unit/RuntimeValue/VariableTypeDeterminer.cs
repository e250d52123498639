/*
 * Builds a root group of variable adapters from load parameters, and wraps reads and writes with
 * tracing and timing. LoadAsync disposes existing adapters and clears the cache. It then adds
 * adapters for expression, IO mapping, system, SIOT and inner variables, loads their starting
 * values and listens for new clients. Expression variables are resolved against the loaded tags
 * and built to a result type chosen from the tag's data type; any that fail are dropped.
 * UnloadAsync saves background-history exit values, writes default values for every supported
 * variable, then unsubscribes, clears both caches and disposes the adapters. Tag changes in the
 * cache are copied into the snapshot cache before being handed on to ReceivedTagChangedAsync.
 */
using CMS.Framework.Expression;
using CMS.Framework.Expression.Abstractions;
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Adapters;
using CMS.Unit.RuntimeValue.Internals;
using CMS.Unit.RuntimeValue.Models;
using CMS.Unit.RuntimeValue.Models.Entities;
using CMS.Unit.Variable.Models.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;

namespace WELDEREX.Unit.RuntimeValue;

/// <summary>
/// Root adapter group, named "root" through the base constructor; its adapters are added only by
/// LoadAsync and removed by UnloadAsync.
/// </summary>
public class VariableTypeDeterminer : VariableAdapterGroup, IVariableTypeDeterminer
{
    /// <summary>
    /// Supplies client ids at load and unload, and raises ClientAdded, which loads inner values for
    /// each new client.
    /// </summary>
    private readonly ClientInfoService clientInfoService;
    /// <summary>
    /// Prepares expression text, finds the parameter names it uses and builds the typed expression
    /// for each expression variable.
    /// </summary>
    private readonly IExpressionInterpreter interpreter;

    public VariableTypeDeterminer(
        IVariableDataCache cache,
        IVariableDataCachePool cachePool,
        ISiotRemote siotRemote,
        ILogger<VariableTypeDeterminer> logger,
        IServiceProvider serviceProvider,
        ClientInfoService clientInfoService,
        IExpressionInterpreter interpreter,
        IVariableDataSnapshotCache timedCache) : base("root")
    {
        ServiceProvider = serviceProvider;
        Logger = logger;
        Cache = cache;
        CachePool = cachePool;
        SiotRemote = siotRemote;
        SnapshotCache = timedCache;
        this.clientInfoService = clientInfoService;
        this.interpreter = interpreter;

        // Subscribed for the object's lifetime, so every tag change in the cache also reaches the
        // snapshot cache through OnCacheTagChanged.
        cache.TagChanged += OnCacheTagChanged;
    }

    public IServiceProvider ServiceProvider { get; }

    public ILogger<VariableTypeDeterminer> Logger { get; }

    /// <summary>
    /// Null before LoadAsync runs and again after UnloadAsync.
    /// </summary>
    public VariableTypeDeterminerLoadParams LoadParams => loadParams;

    public IVariableDataCache Cache { get; }

    public IVariableDataCachePool CachePool { get; }

    public IVariableDataSnapshotCache SnapshotCache { get; }

    public ISiotRemote SiotRemote { get; }

    public event EventHandler<IVariableTypeDeterminer>? OnLoaded;

    /// <summary>
    /// Kept so OnClientAdded can load a new client's inner values from the same Data that LoadAsync
    /// used.
    /// </summary>
    private VariableTypeDeterminerLoadParams? loadParams;

    /// <summary>
    /// 匯入變數
    /// </summary>
    /// <param name="loadParams"></param>
    /// <returns></returns>
    /// <exception cref="System.NotSupportedException"></exception>
    public Task LoadAsync(VariableTypeDeterminerLoadParams loadParams)
    {
        this.loadParams = loadParams;

        // Adapters from an earlier load are disposed and removed first, so a second LoadAsync
        // replaces them instead of adding duplicates.
        foreach (var item in this)
        {
            item.Dispose();
        }
        this.Clear();
        this.Cache.Clear();

        //ExpressionVariableTag
        //取得所有Expresionu解析後結果，Tag不存在則回傳否則回傳字串
        //取得有要求的Expresen Tag
        var expressionTags = loadParams.GetVariableInfos(VariableType.ExpressionVariable).Select(x =>
        {
            // A missing config or expression is passed on as an empty string rather than skipped.
            var expresion = interpreter.PrepareExpression(x.GetConfig<VariableConfig.ExpressionVariableConfig>()?.Expression ?? string.Empty, ServiceProvider);
            //find names in expression
            var parameters = new List<VarTag>();
            // Each detected name must equal a loaded tag's Name exactly. For example, an
            // expression that uses A and B when only A is loaded returns null here, and the
            // variable is left out.
            var parameterNames = interpreter.DetectParameter(expresion, ServiceProvider);
            foreach (var parameter in parameterNames)
            {
                var tag = loadParams.Tags.FirstOrDefault(id => id.Name == parameter);
                if (tag is null)
                {
                    return null;
                }

                parameters.Add(tag);
            }

            // Parameter types follow each tag's data type. A tag whose type is in no group throws
            // NotSupportedException, which is not caught and leaves LoadAsync when the query runs.
            var exParameters = parameters
                .Select(x => GetExpressionVerifyParameter(x)).ToArray();

            // Null when the build throws or the variable's own type matches no group; the Where
            // below drops it.
            var exp = GetExpression(x, interpreter, expresion, exParameters);
            if (exp is null) return null;

            return new ExpressionMapping(x, exp, parameterNames);
        })
            .Where(x => x != null)
            .Select(x => x!);

        // The lazy query above runs only here, once, through ToArray.
        var expressionVariableAdapter = new ExpressionVariableAdapter(expressionTags.ToArray(), this, CachePool);
        this.Add(expressionVariableAdapter);

        //IO Map Variable
        //***.IO.***
        var ioMappingTags = loadParams.GetVariableInfos(VariableType.IoVariable);
        // Skips entries with no config, a blank MappingVariable, or a MappingVariable that names
        // no loaded tag. The Select can therefore use the null-forgiving operator, and with
        // duplicate names the first tag wins.
        this.Add(new IoMappingVariableAdapter(
                                            ioMappingTags
                                            //filter bad config
                                            .Where(x =>
                                            {
                                                if (x.Config is null) return false;
                                                var mappingConfig = x.GetConfig<VariableConfig.MappingVariableConfig>();
                                                if (string.IsNullOrWhiteSpace(mappingConfig.MappingVariable)) return false;
                                                if (loadParams.Tags.FirstOrDefault(e => e.Name == mappingConfig.MappingVariable) == null) return false;
                                                return true;
                                            })
                                            //transform to model
                                            .Select(x =>
                                            {
                                                var mappingConfig = x.GetConfig<VariableConfig.MappingVariableConfig>();
                                                return new IoMapping(
                                                    loadParams.Tags.FirstOrDefault(e => e.Name == mappingConfig.MappingVariable)!.ToInfo(),
                                                    x,
                                                    mappingConfig.ReadWriteMode);
                                            }).ToArray(),
                                            this, CachePool));

        //system
        //匯入實作為SystemVariableAdapter
        //***.SYSTEM.***
        this.Add(new SystemVariableAdapter(loadParams.GetVariableInfos(VariableType.System), CachePool));

        //siot
        //從Client(SIOT)中判斷變數是否存在
        //如不存在之變數
        //***.CLIENT.***
        var siotVariableAdapter = new SiotVariableAdapter(loadParams.GetVariableInfos(VariableType.Siot), CachePool, SiotRemote);
        this.Add(siotVariableAdapter);

        //Inner
        //所有內部變數
        //***.Inner.***
        var innerVariableAdapter = new InnerVariableAdapter(loadParams.GetVariableInfos(VariableType.Inner), CachePool);
        this.Add(innerVariableAdapter);

        //init adapter
        expressionVariableAdapter.LoadValues();
        siotVariableAdapter.LoadValues();

        //init
        innerVariableAdapter
                    .LoadValues(loadParams.Data)
                    .LoadClientValues(clientInfoService.GetAllClientInfo().Select(x => x.Id).ToArray(), loadParams.Data);

        // Removed first, so loading twice without unloading attaches the handler once; it is
        // removed in UnloadAsync.
        clientInfoService.ClientAdded -= OnClientAdded;
        clientInfoService.ClientAdded += OnClientAdded;
        // Raised synchronously after the handler is attached, with the determiner as both sender
        // and argument.
        this.OnLoaded?.Invoke(this, this);

        // All loading is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing when no adapter is named "inner". After unload, loadParams is null, so an empty
    /// data array is used.
    /// </summary>
    private void OnClientAdded(object? sender, ClientChangedEventArgs e)
    {
        (this.GetAdapterByName("inner") as InnerVariableAdapter)?.LoadClientValues(e.Info.Id, loadParams?.Data ?? Array.Empty<VarData>());
    }

    /// <summary>
    /// 取得Expression工廠
    /// </summary>
    /// <param name="tag"></param>
    /// <param name="expression"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private IExpression? GetExpression(VariableInfo tag, IExpressionInterpreter interpreter, string expression, params ExpressionParameter[] parameters)
    {
        // A build exception is logged with the tag name and becomes null, so one bad expression
        // does not stop the load.
        try
        {
            //Type DoubleBased
            if (VariableDataType.BasedDoubleType.HasFlag(tag.DataType))
            {
                // HasFlag is true when every bit of tag.DataType lies inside the group mask. A
                // double-based type gets its expression wrapped in TRUNC and then goes on to
                // whichever later group contains it, because this branch does not return. The
                // first group that matches decides the result type.
                expression = $"this.TRUNC({expression})";
            }

            //Type BooleanBased
            if (VariableDataType.BasedBooleanType.HasFlag(tag.DataType))
            {
                return interpreter.Build(expression, typeof(bool?), parameters);
            }

            //Type DecimalBased
            if (VariableDataType.BasedDecimalType.HasFlag(tag.DataType))
            {
                return interpreter.Build(expression, typeof(decimal?), parameters);
            }

            //Type DateBased
            if (VariableDataType.BasedDateType.HasFlag(tag.DataType))
            {
                return interpreter.Build(expression, typeof(DateTime?), parameters);
            }

            //Type String
            if (VariableDataType.BasedStringType.HasFlag(tag.DataType))
            {
                return interpreter.Build(expression, typeof(string), parameters);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "fail to build the expression of {Name}", tag.Name);
            return null;
        }

        // Reached when the type lies in none of the groups, so the variable is dropped rather than
        // raising an error.
        return null;
    }

    /// <summary>
    /// 取得用於Expression驗證用參數
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    /// <exception cref="System.NotSupportedException"></exception>
    private ExpressionParameter GetExpressionVerifyParameter(VarTag tag)
    {
        //Type BooleanBased
        if (VariableDataType.BasedBooleanType.HasFlag(tag.DataType))
        {
            // The default value is null for each nullable type; only the name and type are used to
            // check the expression.
            return new ExpressionParameter(tag.Name, typeof(bool?), default);
        }

        //Type DecimalBased
        if (VariableDataType.BasedDecimalType.HasFlag(tag.DataType))
        {
            return new ExpressionParameter(tag.Name, typeof(decimal?), default);
        }

        //Type DateBased
        if (VariableDataType.BasedDateType.HasFlag(tag.DataType))
        {
            return new ExpressionParameter(tag.Name, typeof(DateTime?), default);
        }

        //Type String
        if (VariableDataType.BasedStringType.HasFlag(tag.DataType))
        {
            return new ExpressionParameter(tag.Name, typeof(string), default);
        }

        throw new NotSupportedException(tag.DataType.ToString());
    }

    /// <summary>
    /// convert value string to object
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public object? ToValue(string name, string input)
    {
        // Uses a culture-sensitive comparison. An unknown name, or a tag that is not a
        // VariableInfo, returns the input string unchanged.
        if ((this as IVariableLookup).FindTag(name, StringComparison.CurrentCulture) is VariableInfo tag)
        {
            return tag.ToValue(input);
        }
        return input;
    }

    public override async Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
    {
        // A trace id is made when the caller gives none, so the activity always carries one.
        traceId ??= Guid.NewGuid();
        using Activity? activity = RuntimeValueActivitySource.ReadTagSource.StartActivity("CMS.RuntimeValue.ReadTag", ActivityKind.Internal, default(ActivityContext),
            new KeyValuePair<string, object>[]
            {
                new ("siotTraceId", traceId.ToString()),
            });

        // Taken before the counters and the base read; the elapsed milliseconds are added to
        // readDelay.
        var delayProfile = Stopwatch.GetTimestamp();

        RuntimeValueEventSource.Instance.IncrementIncRead();
        RuntimeValueEventSource.Instance.IncrementTotalRead();

        activity?.SetTag("variable", string.Join(",", names));
        activity?.SetTag("origin.traceid", traceId);
        var result = await base.ReadVariableAsync(names, traceId, token);
        DelayMeter.readDelay.Add(Stopwatch.GetElapsedTime(delayProfile).TotalMilliseconds);
        // StartActivity returns null when nothing listens to the source, and then TraceId is set
        // to null.
        result.TraceId = activity?.TraceId.ToString();
        return result;
    }

    public override async Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> WriteVariableAsync(IReadOnlyDictionary<string, object?> variables, Guid? traceId = null, IEnumerable<string>? notifyVariables = default, bool force = false, CancellationToken token = default)
    {
        traceId ??= Guid.NewGuid();
        using Activity? activity = RuntimeValueActivitySource.WriteTagSource.StartActivity("CMS.RuntimeValue.WriteTag", ActivityKind.Internal, default(ActivityContext),
            new KeyValuePair<string, object>[]
            {
                new ("siotTraceId", traceId.ToString())
            });

        var delayProfile = Stopwatch.GetTimestamp();

        RuntimeValueEventSource.Instance.IncrementIncWrite();
        RuntimeValueEventSource.Instance.IncrementTotalWrite();

        activity?.SetTag("origin.traceid", traceId);
        foreach (var item in variables)
        {
            // Each written value becomes its own activity tag, named variable.<name>.
            activity?.SetTag($"variable.{item.Key}", item.Value);
        }
        var result = await base.WriteVariableAsync(variables, traceId, notifyVariables, force, token);
        DelayMeter.writeDelay.Add(Stopwatch.GetElapsedTime(delayProfile).TotalMilliseconds);
        if (result is not null)
        {
            result.TraceId = activity?.TraceId.ToString();
        }
        return result;
    }

    public async Task UnloadAsync()
    {
        //Save BackgroundHisValue

        if (this.GetAdapterByName("inner") is InnerVariableAdapter innerVariableAdapter)
        {
            // The repository is resolved in a scope that is disposed when the save ends.
            using var scope = this.ServiceProvider.CreateScope();
            var varDataRepo = scope.ServiceProvider.GetRequiredService<IVarDataRepository>();
            var box = innerVariableAdapter.DangerouGetVariableBox();

            var changed = new List<VarData>();
            foreach (var item in box)
            {
                // Only inner variables whose init type is BackgroundHisValue have their exit value
                // saved.
                if (item.Value is not null && item.Value.InnerConfig.InitType == VariableConfig.InitValueType.BackgroundHisValue)
                {
                    // The record is expected to exist; the null-forgiving operator below assumes
                    // it.
                    var data = await varDataRepo.GetByIdAsync(item.Value.Tag.Id);
                    if (item.Value.Tag.ScopeType == VariableScopeType.Global)
                    {
                        // Global-scope variables keep one exit value, taken from the default
                        // cache's raw value and stored in display-string form.
                        data!.ExitValue = item.Value.Tag.ToDisplayString(this.CachePool.Default.Raws.GetValueOrDefault(item.Key)?.Value);
                    }
                    else
                    {
                        // Client-scope variables store one exit value per known client, keyed by
                        // client id. Only clients present at unload are written; existing entries
                        // for other ids are left as they were.
                        var clientIds = clientInfoService.GetAllClientInfo();
                        data!.ExitClientValue ??= new();
                        foreach (var clientId in clientIds)
                        {
                            var cache = CachePool.GetDataCache(clientId.Id);
                            data.ExitClientValue[clientId.Id] = item.Value.Tag.ToDisplayString(cache.Raws.GetValueOrDefault(item.Key)?.Value);
                        }
                    }
                    changed.Add(data!);
                }
            }

            // All changed records are saved in one call, which is made even when the list is
            // empty.
            await varDataRepo.UpdateRangeAsync(changed);
        }

        // OrderBy is stable. Adapters that are neither mapping nor expression reset first (0),
        // then expression (1), then IO mapping last (2). Each supported variable is written as
        // default with a change notice, the adapter as source and local time.
        foreach (var item in this.OrderBy(x => x is IoMappingVariableAdapter ? 2 : (x is ExpressionVariableAdapter ? 1 : 0)))
        {
            // The default of IVariableValue is null, so every supported variable is written as
            // null.
            this.Cache.WriteAndNotify(item.SupportVariables.ToDictionary(x => x, x => default(IVariableValue)!), item, DateTime.Now);
        }

        // Cleared before the handler is detached and the caches emptied; LoadParams then reads
        // null.
        this.loadParams = null;
        clientInfoService.ClientAdded -= OnClientAdded;
        this.Cache.Clear();
        this.SnapshotCache.Clear();
        // Adapters are disposed before the list is cleared.
        ForEach(x => x.Dispose());
        this.Clear();
    }

    /// <summary>
    /// Rebuilt from the lookup on each access rather than stored.
    /// </summary>
    public IReadOnlyDictionary<string, VariableInfo> AllTags => (this as IVariableLookup).GetTagMap();


    /// <summary>
    /// Sys cache tag change event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void OnCacheTagChanged(
        object? sender,
        TagChangedEventArgs e)
    {
        // The handler is async void, so it catches every exception itself; an exception left to
        // escape could not be observed by the caller.
        try
        {
            foreach (var item in e.Changeds)
            {
                // Changes with a null New value are not added to the snapshot cache.
                if (item.New is not null)
                {
                    this.SnapshotCache.AddValue(item.Name, item.New);
                }
            }

            await ReceivedTagChangedAsync(sender, e);
        }
        catch (Exception wex)
        {
            try
            {
                // The event arguments are logged as JSON. If serializing them throws, the original
                // error is logged with its message instead, along with the JSON error.
                this.Logger.LogError(wex, JsonConvert.SerializeObject(e));
            }
            catch (Exception jsonE)
            {
                this.Logger.LogError(wex, wex.Message);
                this.Logger.LogError(jsonE, "fail to convert to json");
            }
        }
    }
}
