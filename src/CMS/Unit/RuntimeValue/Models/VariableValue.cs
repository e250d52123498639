using CMS.Framework.Variable;

namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// The live value of a variable.
/// </summary>
public interface IVariableValue
{
    /// <summary>The value, in the CLR type of the tag's data type.</summary>
    object? Value { get; }

    /// <summary>Quality of the value.</summary>
    DataQuality DataQuality { get; }

    /// <summary>When the value was taken.</summary>
    DateTime UpdateTime { get; }

    /// <summary>The variable.</summary>
    VariableInfo? Tag { get; }

    /// <summary>Read/write mode of the variable.</summary>
    VariableConfig.ReadWriteMode Mode { get; }
}

/// <summary>
/// The live value of a variable.
/// </summary>
public class VariableValue : IVariableValue
{
    /// <inheritdoc/>
    public object? Value { get; set; }

    /// <inheritdoc/>
    public DataQuality DataQuality { get; set; }

    /// <inheritdoc/>
    public DateTime UpdateTime { get; set; }

    /// <inheritdoc/>
    public VariableInfo? Tag { get; set; }

    /// <inheritdoc/>
    public VariableConfig.ReadWriteMode Mode { get; set; }
}
