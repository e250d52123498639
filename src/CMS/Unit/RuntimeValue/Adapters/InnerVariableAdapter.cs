/*
 * Keeps an in-memory set of "inner" variables, one box per name, and serves reads and writes
 * against them. LoadValues and LoadClientValues set starting values from each variable's
 * InnerVariableConfig (a user-set value or the last exit value) and push them into the global or
 * per-client data cache of the base class. WriteVariable and ReadVariableAsync share one lock and
 * respect each variable's read/write mode. Each reports a per-name result plus an overall Success,
 * Partial or Fail code. The async overrides wrap the synchronous calls in completed tasks.
 */
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Internals;
using CMS.Unit.RuntimeValue.Models;
using System.Collections.Immutable;
using System.Text.Json;

namespace CMS.Unit.RuntimeValue.Adapters;

public class InnerVariableAdapter :
    VariableAdapterBase,
    IVariableLookup
{
    /// <summary>
    /// Only WriteVariable and ReadVariableAsync take this lock, so box values set by the Load
    /// methods are not guarded by it.
    /// </summary>
    private readonly object locker = new object();
    private readonly ImmutableHashSet<string> supportVariables;

    /// <summary>
    /// Keys are fixed in the constructor. DangerouGetVariableBox hands out this same instance, so
    /// any change a caller makes affects every lookup here.
    /// </summary>
    private readonly Dictionary<string, InnerVariableBox> variableBoxes;

    public InnerVariableAdapter(IReadOnlyList<VariableInfo> varables, IVariableDataCachePool dataCache) : base(dataCache)
    {
        // Grouping by name first keeps ToDictionary from throwing on duplicate names. If two
        // entries are both named "a", the box is built from the later one.
        variableBoxes = varables.GroupBy(x => x.Name).ToDictionary(x => x.Key, x => new InnerVariableBox(x.Key, x.Last()));

        // Mirrors the dictionary keys at construction time and is never rebuilt afterwards.
        supportVariables = ImmutableHashSet.CreateRange(variableBoxes.Keys);
    }

    public override string Name => "inner";

    public override IReadOnlySet<string> SupportVariables => supportVariables;

    public override IVariableLookup VariableLookup => this;

    public bool Support => true;

    public override VariableInfo? GetTag(string name)
    {
        return GetBox(name)?.Tag;
    }

    /// <summary>
    /// Returns null for an unknown name, so GetTag and GetReadWriteMode yield null rather than
    /// throwing.
    /// </summary>
    private InnerVariableBox? GetBox(string name)
    {
        variableBoxes.TryGetValue(name, out InnerVariableBox? box);
        return box;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public Dictionary<string, InnerVariableBox> DangerouGetVariableBox()
    {
        return variableBoxes;
    }

    /// <summary>
    ///     加载初始化值
    /// </summary>
    public InnerVariableAdapter LoadValues(Models.Entities.VarData[] data)
    {
        // Only Global-scope variables are loaded here. Client-scope ones are loaded per client by
        // LoadClientValues.
        var innerscope = variableBoxes.Where(x => x.Value.Tag.ScopeType == VariableScopeType.Global);
        var lvs = new Dictionary<string, IVariableValue>();
        foreach (var item in innerscope)
        {
            // A variable without an InnerVariableConfig is skipped completely: its box is
            // untouched and nothing is cached for it.
            var config = item.Value.Tag.GetConfig<InnerVariableConfig>();
            if (config is not null)
            {
                //和订阅的权限无关，INNER永远是可读写的

                //用户默认值
                object? value;
                // No exception handling here, unlike the client path. A conversion error ends the
                // load, leaving earlier boxes updated and nothing written to the cache.
                switch (config.InitType)
                {
                    case InitValueType.User:
                        value = VarValueConverter.ToValue(config.SetValue, item.Value.Tag.DataType);
                        break;
                    case InitValueType.LastValue:
                        // Uses the first VarData with a matching Id. If there is none, null is
                        // passed to the converter.
                        value = VarValueConverter.ToValue(data.FirstOrDefault(x => x.Id == item.Value.Tag.Id)?.ExitValue, item.Value.Tag.DataType);
                        break;
                    // Any other init type leaves the box's current value as it is and adds nothing
                    // to the cache batch.
                    default:
                        //默认值为空
                        continue;

                }

                // This quality is the one OnWriteAndNotifying keeps, so loaded values are not
                // filtered out.
                item.Value.value = new VariableValue
                {
                    DataQuality = DataQuality.GoodPostLocalOverwrite,
                    Value = value,
                    Tag = item.Value.Tag,
                    UpdateTime = DateTime.Now
                };
                lvs[item.Key] = item.Value.value;
            }
        }

        // All loaded global values are written in one batch that shares a single timestamp.
        WriteValueToAutoDataCache(lvs, DateTime.Now);
        return this;

    }

    /// <summary>
    /// 加载初始化值
    /// </summary>
    public InnerVariableAdapter LoadClientValues(string[] clientIds, Models.Entities.VarData[] data)
    {
        // Each client id reloads every Client-scope variable and writes its own cache batch.
        clientIds.ToList().ForEach(x =>
        {
            LoadClientValues(x, data);
        });
        return this;
    }

    public InnerVariableAdapter LoadClientValues(string clientId, Models.Entities.VarData[] data)
    {
        var clientScopeVariables = variableBoxes.Where(x => x.Value.Tag.ScopeType == VariableScopeType.Client);
        var lvs = new Dictionary<string, IVariableValue>();
        foreach (var item in clientScopeVariables)
        {
            var config = item.Value.Tag.GetConfig<InnerVariableConfig>();
            if (config is not null)
            {
                //和订阅的权限无关，INNER永远是可读写的

                //用户默认值
                object? value;
                // A conversion failure gives a null value that is still stored and cached with
                // good quality.
                try
                {
                    switch (config.InitType)
                    {
                        case InitValueType.User:
                            value = VarValueConverter.ToValue(config.SetValue, item.Value.Tag.DataType);
                            break;
                        case InitValueType.LastValue:
                            var exitClientValue = data.FirstOrDefault(x => x.Id == item.Value.Tag.Id)?.ExitClientValue;
                            // ExitClientValue maps client ids to values. A missing map or missing
                            // client entry gives null.
                            value = VarValueConverter.ToValue(exitClientValue?.GetValueOrDefault(clientId), item.Value.Tag.DataType);
                            break;
                        default:
                            continue;

                    }
                }
                catch
                {
                    value = null;
                }
                item.Value.value = new VariableValue
                {
                    DataQuality = DataQuality.GoodPostLocalOverwrite,
                    Value = value,
                    Tag = item.Value.Tag,
                    UpdateTime = DateTime.Now
                };

                lvs[item.Key] = item.Value.value;
            }
        }
        WriteValueToDataCache(clientId, lvs, DateTime.Now);
        return this;
    }
    /// <summary>
    /// Passing force as true lets a write go through even when the variable's mode is read-only.
    /// </summary>
    public virtual ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>> WriteVariable(IReadOnlyDictionary<string, object> variables, string traceId, bool force = false)
    {
        var ret = new Dictionary<string, DataQuality?>();
        int count = 0;

        RuntimeValueActivitySource.StartGetLock(traceId, JsonSerializer.Serialize(variables));
        lock (locker)
        {
            RuntimeValueActivitySource.GotLock(traceId);
            foreach (var var in variables)
            {
                if (variableBoxes.TryGetValue(var.Key, out var box))
                {
                    //自动模式不开启强制写入，则拒绝写入
                    if (!force && box.InnerConfig.ReadWriteMode == ReadWriteMode.Redaonly)
                    {
                        RuntimeValueActivitySource.InnerVairableNotFoundOrReadWriteonly(traceId, var.Key, box.InnerConfig.ReadWriteMode);
                        continue;
                    }
                    // The previous value is kept only for the trace record.
                    string prev = box.value?.Value?.ToString();
                    try
                    {
                        // ToValueCLR runs before the assignment, so if it throws, the box keeps
                        // its previous value and the name is marked BadOfflineOrInaccess.
                        box.value = new VariableValue
                        {
                            DataQuality = DataQuality.GoodPostLocalOverwrite,
                            Tag = box.Tag,
                            UpdateTime = DateTime.Now,
                            //value可能为引擎里的值（不是uint/int/string），这个值和LastValue和User是独立的
                            Value = VarValueConverter.ToValueCLR(var.Value, box.Tag.DataType)
                        };
                        ret[var.Key] = DataQuality.GoodPostLocalOverwrite;
                        count++;
                        RuntimeValueActivitySource.InnerSetValue(traceId, box.Tag.Id, box.Tag.Name, prev, box.value?.Value?.ToString());
                    }
                    catch (Exception ex)
                    {
                        ret[var.Key] = DataQuality.BadOfflineOrInaccess;
                        RuntimeValueActivitySource.InnerSetValueFail(traceId, box.Tag.Id, box.Tag.Name, prev, var.Value?.ToString(), ex.ToString());
                    }

                }
                else
                {
                    // Unknown names are marked BadOutOfRange and are not counted as written.
                    ret[var.Key] = DataQuality.BadOutOfRange;
                    RuntimeValueActivitySource.InnerVairableNotFoundOrReadWriteonly(traceId, var.Key, ReadWriteMode.Readwrite);
                }
            }
        }
        RuntimeValueActivitySource.ReleasedLock(traceId);

        // For example, 3 names with 2 written gives Partial, and 0 written gives Fail. An empty
        // input also has a count of 0 and so returns Fail.
        var statusCode = ReadWriteCodeResult.Success;
        if (count != variables.Count) statusCode = ReadWriteCodeResult.Partial;
        if (count == 0) statusCode = ReadWriteCodeResult.Fail;

        RuntimeValueActivitySource.InnerSetValueComplated(traceId, count, variables.Count, statusCode);
        return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>
        {
            Code = statusCode,
            Content = ret
        };
    }

    /// <summary>
    /// Entries that do not have GoodPostLocalOverwrite quality are removed before the base class
    /// notifies. The key list is copied with ToList first, because removing keys while enumerating
    /// the dictionary would throw.
    /// </summary>
    protected override void OnWriteAndNotifying(Dictionary<string, IVariableValue> map, ref DateTime now)
    {
        //工艺内部变量不会推送DataQuality不好的情况，将其剔除
        foreach (var item in map.Where(x => x.Value.DataQuality != DataQuality.GoodPostLocalOverwrite).Select(x => x.Key).ToList())
        {
            map.Remove(item);
        }
    }

    protected override Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> OnWriteVariableAsync(IReadOnlyDictionary<string, object> variables, Guid? traceId = null, bool force = false, CancellationToken token = default)
    {
        // A null traceId becomes an empty string for tracing.
        return Task.FromResult(WriteVariable(variables, traceId?.ToString() ?? string.Empty, force));
    }

    public ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>> ReadVariableAsync(IReadOnlyList<string> names, string traceId)
    {
        return ReadVariableAsync(names, traceId, false);
    }
    /// <summary>
    /// When readFromCache is false, the box's own value is returned. When it is true, Global
    /// variables are read from DataCachePool.Default and Client variables from
    /// GetDataCache(Client). A cache miss is traced and not counted.
    /// </summary>
    public ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>> ReadVariableAsync(IReadOnlyList<string> names, string traceId, bool readFromCache)
    {
        var dict = new Dictionary<string, IVariableValue>();
        int count = 0;
        RuntimeValueActivitySource.StartGetLock(traceId, JsonSerializer.Serialize(names));
        lock (locker)
        {
            RuntimeValueActivitySource.GotLock(traceId);
            foreach (var name in names)
            {
                // Unknown names and write-only variables get no entry in the result.
                if (variableBoxes.TryGetValue(name, out var box) && box.InnerConfig.ReadWriteMode != ReadWriteMode.Writeonly)
                {
                    if (readFromCache)
                    {
                        IVariableValue? v = null;//缓存中的Value
                        if (box.Tag.ScopeType == VariableScopeType.Global && DataCachePool.Default.Raws.TryGetValue(name, out v))
                        {
                            dict[name] = v;
                            count++;
                            continue;
                        }
                        else if (box.Tag.ScopeType == VariableScopeType.Client)
                        {
                            // The result is a nullable bool: null when GetDataCache returns null,
                            // which is why it is compared with true.
                            var ret = GetDataCache(VariableScopeType.Client)?.Raws.TryGetValue(name, out v);
                            if (ret == true)
                            {
                                dict[name] = v;
                                count++;
                                continue;
                            }
                        }

                        RuntimeValueActivitySource.InnerVairableNotFoundOrReadWriteonly(traceId, name, box?.InnerConfig?.ReadWriteMode ?? ReadWriteMode.Readwrite);
                    }
                    else
                    {
                        dict[name] = box.Value;
                        count++;
                    }

                }
                else
                {
                    RuntimeValueActivitySource.InnerVairableNotFoundOrReadWriteonly(traceId, name, box?.InnerConfig?.ReadWriteMode ?? ReadWriteMode.Readwrite);
                }
            }
        }
        RuntimeValueActivitySource.ReleasedLock(traceId);
        var statusCode = ReadWriteCodeResult.Success;
        // Uses the same counting rules as WriteVariable, measured against the number of requested
        // names.
        if (count != names.Count) statusCode = ReadWriteCodeResult.Partial;
        if (count == 0) statusCode = ReadWriteCodeResult.Fail;
        return new ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>
        {
            Code = statusCode,
            Content = dict
        };
    }

    /// <summary>
    /// Always reads box values, never the caches.
    /// </summary>
    public override Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
    {
        return Task.FromResult(ReadVariableAsync(names, traceId?.ToString()));
    }

    /// <summary>
    ///     返回在多个adpter时可使用的运行时变量
    /// </summary>
    public IEnumerable<VariableInfo> Lookup() => variableBoxes.Values.Select(box => box.Tag);

    public override ReadWriteMode? GetReadWriteMode(string name)
    {
        // Null when the name is unknown or its box has no InnerConfig.
        return GetBox(name)?.InnerConfig?.ReadWriteMode;
    }
}
