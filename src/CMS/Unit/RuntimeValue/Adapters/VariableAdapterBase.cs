using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Adapters;

/// <summary>
/// Base of the adapters: a write goes to <see cref="OnWriteVariableAsync"/>, and what it wrote is put
/// into the data cache.
/// </summary>
public abstract class VariableAdapterBase(IVariableDataCachePool dataCachePool) : IVariableAdapter
{
    /// <summary>The data caches.</summary>
    public IVariableDataCachePool DataCachePool { get; } = dataCachePool;

    /// <inheritdoc/>
    public abstract string Name { get; }

    /// <inheritdoc/>
    public abstract IReadOnlySet<string> SupportVariables { get; }

    /// <inheritdoc/>
    public abstract IVariableLookup? VariableLookup { get; }

    /// <inheritdoc/>
    public abstract VariableInfo? GetTag(string name);

    /// <inheritdoc/>
    public abstract VariableConfig.ReadWriteMode? GetReadWriteMode(string name);

    /// <inheritdoc/>
    public abstract Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default);

    /// <inheritdoc/>
    public virtual async Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> WriteVariableAsync(IReadOnlyDictionary<string, object?> variables, Guid? traceId = null, IEnumerable<string>? notifyVariables = default, bool force = false, CancellationToken token = default)
    {
        var result = await OnWriteVariableAsync(variables, traceId, force, token);
        if (result.Content is not null && NeedCacheWriteAndNotify(variables, result))
        {
            var now = DateTime.Now;
            var values = new Dictionary<string, IVariableValue>();
            foreach (var (name, quality) in result.Content)
            {
                if (quality is not DataQuality dataQuality || GetTag(name) is not VariableInfo tag) continue;
                object? value;
                try
                {
                    value = VarValueConverter.ToValueCLR(variables.GetValueOrDefault(name), tag.DataType);
                }
                catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
                {
                    value = null;
                }
                values[name] = new VariableValue { Value = value, DataQuality = dataQuality, Tag = tag, UpdateTime = now };
            }
            WriteValueToAutoDataCache(values, now);
        }
        return result;
    }

    /// <summary>Writes the variables.</summary>
    protected abstract Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> OnWriteVariableAsync(IReadOnlyDictionary<string, object?> variables, Guid? traceId = null, bool force = false, CancellationToken token = default);

    /// <summary>Whether what a write returned a quality for goes into the data cache.</summary>
    protected virtual bool NeedCacheWriteAndNotify(IReadOnlyDictionary<string, object?> variables, ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>> result) => true;

    /// <summary>Called before values go into a data cache; may drop values or change the time.</summary>
    protected virtual void OnWriteAndNotifying(Dictionary<string, IVariableValue> map, ref DateTime now)
    {
        // By default every value is written as it is.
    }

    /// <summary>Writes Client-scope values to the cache of the current client, the rest to the default cache.</summary>
    protected void WriteValueToAutoDataCache(Dictionary<string, IVariableValue> map, DateTime now)
    {
        foreach (var scope in map.GroupBy(x => x.Value.Tag?.ScopeType ?? VariableScopeType.Global))
        {
            if (GetDataCache(scope.Key) is IVariableDataCache cache)
            {
                WriteValueToDataCache(cache, scope.ToDictionary(), now);
            }
        }
    }

    /// <summary>Writes values to the cache of a client.</summary>
    protected void WriteValueToDataCache(string clientId, Dictionary<string, IVariableValue> map, DateTime now)
        => WriteValueToDataCache(DataCachePool.GetDataCache(clientId), map, now);

    private void WriteValueToDataCache(IVariableDataCache cache, Dictionary<string, IVariableValue> map, DateTime now)
    {
        OnWriteAndNotifying(map, ref now);
        cache.WriteAndNotify(map!, this, now);
    }

    /// <summary>The cache of a scope: Global the default one, Client the current client's (null when none).</summary>
    protected IVariableDataCache? GetDataCache(VariableScopeType scope)
        => scope == VariableScopeType.Client
            ? DataCachePool.CurrentClientId is string clientId ? DataCachePool.GetDataCache(clientId) : null
            : DataCachePool.Default;

    /// <inheritdoc/>
    public Task ReceivedTagChangedAsync(object? sender, TagChangedEventArgs e) => OnReceivedTagChangedAsync(sender, e);

    /// <summary>Takes the values a data cache changed.</summary>
    protected virtual Task OnReceivedTagChangedAsync(object? sender, TagChangedEventArgs args) => Task.CompletedTask;

    /// <inheritdoc/>
    public virtual void Dispose() => GC.SuppressFinalize(this);
}

/// <summary>
/// An adapter that serves a fixed list of variables.
/// </summary>
public abstract class KnowsVariableAdapter : VariableAdapterBase
{
    private readonly IReadOnlySet<string> supportVariables;

    /// <summary>Serves <paramref name="variables"/>.</summary>
    protected KnowsVariableAdapter(IReadOnlyList<VariableInfo> variables, IVariableDataCachePool dataCache) : base(dataCache)
    {
        Variables = variables;
        DicVariables = variables.DistinctBy(x => x.Name).ToDictionary(x => x.Name);
        supportVariables = DicVariables.Keys.ToHashSet();
    }

    /// <summary>The variables.</summary>
    public IReadOnlyList<VariableInfo> Variables { get; }

    /// <summary>The variables by name.</summary>
    public IReadOnlyDictionary<string, VariableInfo> DicVariables { get; }

    /// <inheritdoc/>
    public override IReadOnlySet<string> SupportVariables => supportVariables;
}
