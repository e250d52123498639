using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Abstractions;

/// <summary>
/// The root adapter: loads a variable set and serves it.
/// </summary>
public interface IVariableTypeDeterminer : IVariableAdapter
{
    /// <summary>Raised after a load.</summary>
    event EventHandler<IVariableTypeDeterminer>? OnLoaded;

    /// <summary>All loaded variables by name.</summary>
    IReadOnlyDictionary<string, VariableInfo> AllTags { get; }

    /// <summary>Loads a variable set.</summary>
    Task LoadAsync(VariableTypeDeterminerLoadParams loadParams);

    /// <summary>Saves exit values and unloads.</summary>
    Task UnloadAsync();

    /// <summary>The value of a text for a variable; the text itself for an unknown name.</summary>
    object? ToValue(string name, string input);
}
