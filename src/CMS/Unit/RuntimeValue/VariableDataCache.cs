/*
 * Keeps the live values of variables in memory, with one shared cache and a lazily made cache per
 * client id, and a separate history of recent values per name. A write stores every given value
 * and then raises one change event that lists each value with the one it replaced. The history
 * lists stay newest first, and each is locked on its own list object.
 */
using System.Collections.Concurrent;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue;

/// <summary>
/// The current values of variables in memory.
/// </summary>
public class VariableDataCache : IVariableDataCache
{
    private readonly object locker = new();
    private readonly ConcurrentDictionary<string, IVariableValue> raws = new();

    /// <inheritdoc/>
    public IReadOnlyDictionary<string, IVariableValue> Raws => raws;

    /// <inheritdoc/>
    public event EventHandler<TagChangedEventArgs>? TagChanged;

    /// <inheritdoc/>
    public void WriteAndNotify(IReadOnlyDictionary<string, IVariableValue?> values, object? sender, DateTime now)
    {
        var changeds = new List<TagChangedItem>(values.Count);
        // The lock pairs each stored value with the exact old value it replaced when writers
        // overlap.
        lock (locker)
        {
            foreach (var (name, value) in values)
            {
                raws.TryGetValue(name, out var old);
                raws[name] = value!;
                // Every given name is listed, even when its value did not change.
                changeds.Add(new TagChangedItem(name, old, value));
            }
        }
        if (changeds.Count > 0)
        {
            // Raised outside the lock so that handlers can read or write the cache without
            // blocking other writers.
            TagChanged?.Invoke(sender, new TagChangedEventArgs(changeds));
        }
    }

    /// <inheritdoc/>
    public void Clear() => raws.Clear();
}

/// <summary>
/// The default data cache and one per client.
/// </summary>
public class VariableDataCachePool : IVariableDataCachePool
{
    private readonly ConcurrentDictionary<string, IVariableDataCache> clientCaches = new();
    /// <summary>
    /// AsyncLocal carries the client id along one async flow only, so setting it in one request
    /// leaves other flows unchanged.
    /// </summary>
    private readonly AsyncLocal<string?> currentClientId = new();

    /// <inheritdoc/>
    public IVariableDataCache Default { get; } = new VariableDataCache();

    /// <inheritdoc/>
    public string? CurrentClientId
    {
        get => currentClientId.Value;
        set => currentClientId.Value = value;
    }

    /// <inheritdoc/>
    public IVariableDataCache GetDataCache(string clientId) => clientCaches.GetOrAdd(clientId, _ => new VariableDataCache());
}

/// <summary>
/// The recent values of each variable, newest first by update time, at most <c>capacity</c> a name.
/// </summary>
public class VariableDataSnapshotCache(int capacity) : IVariableDataSnapshotCache
{
    private readonly ConcurrentDictionary<string, List<KeyValuePair<DateTime, object?>>> records = new();

    /// <inheritdoc/>
    public void AddValue(string name, IVariableValue value)
    {
        var list = records.GetOrAdd(name, _ => []);
        lock (list)
        {
            // A second value at the same update time replaces the first.
            list.RemoveAll(x => x.Key == value.UpdateTime);
            var index = list.FindIndex(x => x.Key < value.UpdateTime);
            // This inserts before the first older entry, which keeps newest first; inserting 10:02
            // into [10:03, 10:01] gives index 1 and [10:03, 10:02, 10:01].
            list.Insert(index < 0 ? list.Count : index, new(value.UpdateTime, value.Value));
            // The oldest entries beyond capacity are dropped.
            if (list.Count > capacity) list.RemoveRange(capacity, list.Count - capacity);
        }
    }

    /// <inheritdoc/>
    public object? GetValue(string name, int index)
    {
        var values = GetValues(name, index + 1);
        // Index 0 is the newest value; a negative or too large index gives null.
        return index >= 0 && index < values.Count ? values[index].Value : null;
    }

    /// <inheritdoc/>
    public IReadOnlyList<KeyValuePair<DateTime, object?>> GetValues(string name, int count)
        => Select(name, list => list.Take(count));

    /// <inheritdoc/>
    public IReadOnlyList<KeyValuePair<DateTime, object?>> GetValues(string name, TimeSpan span)
    {
        var from = DateTime.Now - span;
        // Since the list is newest first, TakeWhile stops at the first value older than the
        // window.
        return Select(name, list => list.TakeWhile(x => x.Key >= from));
    }

    private List<KeyValuePair<DateTime, object?>> Select(string name, Func<List<KeyValuePair<DateTime, object?>>, IEnumerable<KeyValuePair<DateTime, object?>>> take)
    {
        if (!records.TryGetValue(name, out var list)) return [];
        lock (list)
        {
            // The copy is made under the list's lock, so callers get a list that later writes do
            // not touch.
            return take(list).ToList();
        }
    }

    /// <inheritdoc/>
    public void Clear() => records.Clear();
}
