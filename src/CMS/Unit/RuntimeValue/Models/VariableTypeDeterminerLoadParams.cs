using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Models.Entities;
using CMS.Unit.Variable.Models.Entities;

namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// What a load takes: the variable definitions and their saved values.
/// </summary>
public class VariableTypeDeterminerLoadParams(IReadOnlyList<VarTag> tags, VarData[] data)
{
    /// <summary>The variable definitions.</summary>
    public IReadOnlyList<VarTag> Tags { get; } = tags;

    /// <summary>The saved values.</summary>
    public VarData[] Data { get; } = data;

    /// <summary>The variables of one kind.</summary>
    public IReadOnlyList<VariableInfo> GetVariableInfos(VariableType type)
        => Tags.Where(x => x.Type == type).Select(x => x.ToInfo()).ToList();
}
