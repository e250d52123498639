using CMS.Framework.Variable;

namespace CMS.Unit.RuntimeValue.Abstractions;

/// <summary>
/// Looks up the variables an adapter serves.
/// </summary>
public interface IVariableLookup
{
    /// <summary>Whether the lookup is in use.</summary>
    bool Support { get; }

    /// <summary>All its variables.</summary>
    IEnumerable<VariableInfo> Lookup();

    /// <summary>The variable of that name, or null.</summary>
    VariableInfo? FindTag(string name, StringComparison comparison = StringComparison.Ordinal)
        => Lookup().FirstOrDefault(x => string.Equals(x.Name, name, comparison));

    /// <summary>All its variables by name; the first of a name wins.</summary>
    IReadOnlyDictionary<string, VariableInfo> GetTagMap()
        => Lookup().DistinctBy(x => x.Name).ToDictionary(x => x.Name);
}
