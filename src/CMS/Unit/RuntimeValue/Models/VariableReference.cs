namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// A place in a module that refers to a variable.
/// </summary>
public class VariableReferenceRecord
{
    /// <summary>The module that refers to the variable.</summary>
    public string Module { get; set; } = string.Empty;

    /// <summary>The kind of reference.</summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>The variable referred to.</summary>
    public string VariableName { get; set; } = string.Empty;
}

/// <summary>
/// A kind of reference a module has.
/// </summary>
public class VariableReferenceTypeItem
{
    /// <summary>The module.</summary>
    public string Module { get; set; } = string.Empty;

    /// <summary>The kind of reference.</summary>
    public string Type { get; set; } = string.Empty;
}
