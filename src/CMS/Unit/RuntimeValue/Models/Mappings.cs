using CMS.Framework.Expression;
using CMS.Framework.Variable;

namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// An IO point (<see cref="Tag"/>) that stands for a wired variable (<see cref="MappedTag"/>).
/// </summary>
public class IoMapping(VariableInfo mappedTag, VariableInfo tag, VariableConfig.ReadWriteMode mode)
{
    /// <summary>The wired variable.</summary>
    public VariableInfo MappedTag { get; } = mappedTag;

    /// <summary>The point.</summary>
    public VariableInfo Tag { get; } = tag;

    /// <summary>Read/write mode of the point.</summary>
    public VariableConfig.ReadWriteMode Mode { get; } = mode;
}

/// <summary>
/// An expression variable, its built expression and the variables the expression reads, in the order of
/// its parameters.
/// </summary>
public class ExpressionMapping(VariableInfo tag, IExpression expression, IReadOnlyList<string> variables)
{
    /// <summary>The expression variable.</summary>
    public VariableInfo Tag { get; } = tag;

    /// <summary>The built expression.</summary>
    public IExpression Expression { get; } = expression;

    /// <summary>The variables the expression reads.</summary>
    public IReadOnlyList<string> Variables { get; } = variables;
}
