using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Abstractions;

/// <summary>
/// The current values of variables; every write is announced through <see cref="TagChanged"/>.
/// </summary>
public interface IVariableDataCache
{
    /// <summary>The current values by name.</summary>
    IReadOnlyDictionary<string, IVariableValue> Raws { get; }

    /// <summary>Raised once a write, with every value written.</summary>
    event EventHandler<TagChangedEventArgs>? TagChanged;

    /// <summary>Stores the values and raises <see cref="TagChanged"/>.</summary>
    void WriteAndNotify(IReadOnlyDictionary<string, IVariableValue?> values, object? sender, DateTime now);

    /// <summary>Removes every value.</summary>
    void Clear();
}

/// <summary>
/// The data cache shared by all (<see cref="Default"/>) and one per client.
/// </summary>
public interface IVariableDataCachePool
{
    /// <summary>The cache of Global values.</summary>
    IVariableDataCache Default { get; }

    /// <summary>The client the current call runs for, kept per async flow; set by the host.</summary>
    string? CurrentClientId { get; set; }

    /// <summary>The cache of a client.</summary>
    IVariableDataCache GetDataCache(string clientId);
}

/// <summary>
/// The recent values of each variable, newest first.
/// </summary>
public interface IVariableDataSnapshotCache
{
    /// <summary>Records a value at its update time.</summary>
    void AddValue(string name, IVariableValue value);

    /// <summary>The value <paramref name="index"/> records back (0 is the newest), or null.</summary>
    object? GetValue(string name, int index);

    /// <summary>The newest <paramref name="count"/> records, by time.</summary>
    IReadOnlyList<KeyValuePair<DateTime, object?>> GetValues(string name, int count);

    /// <summary>The records not older than now less <paramref name="span"/>, by time.</summary>
    IReadOnlyList<KeyValuePair<DateTime, object?>> GetValues(string name, TimeSpan span);

    /// <summary>Removes every record.</summary>
    void Clear();
}
