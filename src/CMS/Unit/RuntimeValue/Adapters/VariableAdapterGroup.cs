using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Adapters;

/// <summary>
/// A list of adapters that is itself an adapter: each name goes to the first adapter that serves it.
/// </summary>
public class VariableAdapterGroup(string name) : List<IVariableAdapter>, IVariableAdapter, IVariableLookup
{
    /// <inheritdoc/>
    public string Name { get; } = name;

    /// <inheritdoc/>
    public IReadOnlySet<string> SupportVariables => this.SelectMany(x => x.SupportVariables).ToHashSet();

    /// <inheritdoc/>
    public IVariableLookup? VariableLookup => this;

    /// <inheritdoc/>
    public bool Support => true;

    /// <summary>The child adapter of that name, or null.</summary>
    public IVariableAdapter? GetAdapterByName(string name) => this.FirstOrDefault(x => x.Name == name);

    /// <summary>The child adapter that serves the name, or null.</summary>
    private IVariableAdapter? FindAdapter(string name) => this.FirstOrDefault(x => x.SupportVariables.Contains(name));

    /// <inheritdoc/>
    public VariableInfo? GetTag(string name) => FindAdapter(name)?.GetTag(name);

    /// <inheritdoc/>
    public VariableConfig.ReadWriteMode? GetReadWriteMode(string name) => FindAdapter(name)?.GetReadWriteMode(name);

    /// <inheritdoc/>
    public IEnumerable<VariableInfo> Lookup()
        => this.Select(x => x.VariableLookup).OfType<IVariableLookup>().Where(x => x.Support).SelectMany(x => x.Lookup());

    /// <inheritdoc/>
    public virtual async Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
    {
        var content = new Dictionary<string, IVariableValue>();
        var codes = new List<ReadWriteCodeResult>();
        var routes = Route(names, out var allKnown);
        foreach (var (adapter, adapterNames) in routes)
        {
            var result = await adapter.ReadVariableAsync(adapterNames, traceId, token);
            codes.Add(result.Code);
            foreach (var item in result.Content ?? new Dictionary<string, IVariableValue>())
            {
                content[item.Key] = item.Value;
            }
        }
        return new ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>> { Code = MergeCode(codes, allKnown), Content = content };
    }

    /// <inheritdoc/>
    public virtual async Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> WriteVariableAsync(IReadOnlyDictionary<string, object?> variables, Guid? traceId = null, IEnumerable<string>? notifyVariables = default, bool force = false, CancellationToken token = default)
    {
        var content = new Dictionary<string, DataQuality?>();
        var codes = new List<ReadWriteCodeResult>();
        Dictionary<string, VarValueCheckResult>? checkResults = null;
        var routes = Route(variables.Keys, out var allKnown);
        foreach (var (adapter, adapterNames) in routes)
        {
            var result = await adapter.WriteVariableAsync(adapterNames.ToDictionary(x => x, x => variables[x]), traceId, null, force, token);
            codes.Add(result.Code);
            foreach (var item in result.Content ?? new Dictionary<string, DataQuality?>())
            {
                content[item.Key] = item.Value;
            }
            foreach (var item in result.CheckResults ?? [])
            {
                (checkResults ??= [])[item.Key] = item.Value;
            }
        }
        NotifyCachedValues(notifyVariables);
        return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>> { Code = MergeCode(codes, allKnown), Content = content, CheckResults = checkResults };
    }

    /// <summary>Sends the cached values of the names out again, so listeners see them after a write.</summary>
    private void NotifyCachedValues(IEnumerable<string>? names)
    {
        if (names is null || this.OfType<VariableAdapterBase>().FirstOrDefault()?.DataCachePool.Default is not IVariableDataCache cache) return;
        var values = names.Where(cache.Raws.ContainsKey).ToDictionary(x => x, x => (IVariableValue?)cache.Raws[x]);
        if (values.Count > 0)
        {
            cache.WriteAndNotify(values, this, DateTime.Now);
        }
    }

    /// <summary>Splits names by the adapter that serves them; <paramref name="allKnown"/> says whether every name had one.</summary>
    private List<(IVariableAdapter Adapter, List<string> Names)> Route(IEnumerable<string> names, out bool allKnown)
    {
        var routes = new List<(IVariableAdapter Adapter, List<string> Names)>();
        allKnown = true;
        foreach (var name in names)
        {
            var adapter = FindAdapter(name);
            if (adapter is null)
            {
                allKnown = false;
                continue;
            }
            var route = routes.FirstOrDefault(x => x.Adapter == adapter);
            if (route.Adapter is null)
            {
                routes.Add(route = (adapter, []));
            }
            route.Names.Add(name);
        }
        return routes;
    }

    /// <summary>
    /// One adapter with every name: its code as is. Else Succeed when every adapter succeeded and every
    /// name was known, Fail when every adapter failed or no name was known, else Partial.
    /// </summary>
    private static ReadWriteCodeResult MergeCode(List<ReadWriteCodeResult> codes, bool allKnown)
    {
        if (codes.Count == 1 && allKnown) return codes[0];
        if (codes.All(x => x is ReadWriteCodeResult.Fail or ReadWriteCodeResult.Failed or ReadWriteCodeResult.Forbid or ReadWriteCodeResult.Unknown)) return ReadWriteCodeResult.Fail;
        if (allKnown && codes.All(x => x is ReadWriteCodeResult.Succeed or ReadWriteCodeResult.Success or ReadWriteCodeResult.NoAction)) return ReadWriteCodeResult.Succeed;
        return ReadWriteCodeResult.Partial;
    }

    /// <inheritdoc/>
    public Task ReceivedTagChangedAsync(object? sender, TagChangedEventArgs e)
        => Task.WhenAll(this.ToList().Select(x => x.ReceivedTagChangedAsync(sender, e)));

    /// <summary>Disposes every child adapter.</summary>
    public void Dispose()
    {
        ForEach(x => x.Dispose());
        GC.SuppressFinalize(this);
    }
}
