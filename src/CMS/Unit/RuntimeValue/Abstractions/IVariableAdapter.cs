using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Abstractions;

/// <summary>
/// Serves the reads and writes of one kind of variable.
/// </summary>
public interface IVariableAdapter : IDisposable
{
    /// <summary>Name of the adapter.</summary>
    string Name { get; }

    /// <summary>The variable names it serves.</summary>
    IReadOnlySet<string> SupportVariables { get; }

    /// <summary>Lookup of its variables.</summary>
    IVariableLookup? VariableLookup { get; }

    /// <summary>The variable of that name, or null.</summary>
    VariableInfo? GetTag(string name);

    /// <summary>Read/write mode of the variable, or null.</summary>
    VariableConfig.ReadWriteMode? GetReadWriteMode(string name);

    /// <summary>Reads variables.</summary>
    Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default);

    /// <summary>Writes variables; afterwards the cached values of <paramref name="notifyVariables"/> are sent out again.</summary>
    Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> WriteVariableAsync(IReadOnlyDictionary<string, object?> variables, Guid? traceId = null, IEnumerable<string>? notifyVariables = default, bool force = false, CancellationToken token = default);

    /// <summary>Takes the values a data cache changed.</summary>
    Task ReceivedTagChangedAsync(object? sender, TagChangedEventArgs e);
}
