// Stand-in for the outside library CMS.Framework.Variable (variable definitions and value conversion),
// which no package registry serves. Only the members this unit calls.
namespace CMS.Framework.Variable;

/// <summary>
/// The definition of one variable.
/// </summary>
public class VariableInfo
{
    /// <summary>Id of the variable.</summary>
    public int Id { get; set; }

    /// <summary>Unique name of the variable.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Data type of the value.</summary>
    public VariableDataType DataType { get; set; }

    /// <summary>Whether one value serves all, or each client has its own.</summary>
    public VariableScopeType ScopeType { get; set; }

    /// <summary>The config of the variable's kind (inner, IO, expression, mapping).</summary>
    public object? Config { get; set; }

    /// <summary>The config as <typeparamref name="T"/>, null when it is of another kind.</summary>
    public T? GetConfig<T>() where T : class => Config as T;

    /// <summary>Parses a text into a value of the variable's type.</summary>
    public object? ToValue(string? text) => VarValueConverter.ToValue(text, DataType);

    /// <summary>The text of a value, which <see cref="ToValue"/> reads back.</summary>
    public string? ToDisplayString(object? value) => VarValueConverter.ToText(value is null ? null : VarValueConverter.ToValueCLR(value, DataType));
}

/// <summary>
/// Data types; a flags enum, so masks of families can be tested with HasFlag.
/// </summary>
[Flags]
public enum VariableDataType
{
    None = 0,
    Bool = 1,
    Byte = 2,
    Int16 = 4,
    Int32 = 8,
    Int64 = 16,
    Unsigned = 32,
    Float = 64,
    Double = 128,
    Decimal = 256,
    String = 512,
    Date = 1024,
    Time = 2048,
    Int8 = Byte,
    UInt8 = Byte | Unsigned,
    UInt16 = Int16 | Unsigned,
    UInt32 = Int32 | Unsigned,
    UInt64 = Int64 | Unsigned,
    DateTime = Date | Time,
    AnyBoolMask = Bool,
    BasedBooleanType = Bool,
    AnyDecimalMask = Byte | Int16 | Int32 | Int64 | Unsigned | Float | Double | Decimal,
    BasedDecimalType = AnyDecimalMask,
    BasedDoubleType = Float | Double,
    AnyDateTimeMask = Date | Time,
    BasedDateType = AnyDateTimeMask,
    AnyStringMask = String,
    BasedStringType = String,
}

/// <summary>
/// Kinds of variable, by where the value lives.
/// </summary>
public enum VariableType
{
    ExpressionVariable,
    IoVariable,
    System,
    Siot,
    Inner,
}

/// <summary>
/// Scope of a variable's value.
/// </summary>
public enum VariableScopeType
{
    Global,
    Client,
}
