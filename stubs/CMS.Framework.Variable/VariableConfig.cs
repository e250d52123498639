// Stand-in for the outside library CMS.Framework.Variable (the configs of the variable kinds), which no
// package registry serves.
namespace CMS.Framework.Variable.VariableConfig;

/// <summary>How a variable may be read and written.</summary>
public enum ReadWriteMode
{
    Normal,
    Read,
    Write,
    Redaonly,
    Readwrite,
    Writeonly,
    None,
    Output,
    Input,
    OnlyRead,
}

/// <summary>Where an inner variable's value comes from at load.</summary>
public enum InitValueType
{
    User,
    LastValue,
    BackgroundHisValue,
}

/// <summary>How a written IO value is rounded to its digits.</summary>
public enum ReadWriteRule
{
    RoundToZero,
    RoundAwayFromZero,
    Ceiling,
}

/// <summary>Config of an inner or system variable.</summary>
public class InnerVariableConfig
{
    /// <summary>Read/write mode.</summary>
    public ReadWriteMode ReadWriteMode { get; set; }

    /// <summary>Where the value comes from at load.</summary>
    public InitValueType InitType { get; set; }

    /// <summary>The user's initial value as text.</summary>
    public string? SetValue { get; set; }
}

/// <summary>Config of a variable on the remote IoT server.</summary>
public class IOVariableConfig
{
    /// <summary>Read/write mode (Output: read, Input: write, None: both).</summary>
    public ReadWriteMode ReadWriteMode { get; set; }

    /// <summary>Scaling of the value.</summary>
    public double? Zoom { get; set; }

    /// <summary>Decimals a written value is rounded to.</summary>
    public int? Digit { get; set; }

    /// <summary>How a written value is rounded.</summary>
    public ReadWriteRule ReadWriteRule { get; set; }
}

/// <summary>Config of a variable computed by an expression.</summary>
public class ExpressionVariableConfig
{
    /// <summary>The expression.</summary>
    public string? Expression { get; set; }
}

/// <summary>Config of an IO point that stands for another variable.</summary>
public class MappingVariableConfig
{
    /// <summary>Name of the wired variable.</summary>
    public string? MappingVariable { get; set; }

    /// <summary>Read/write mode of the point.</summary>
    public ReadWriteMode ReadWriteMode { get; set; }
}
