// Stand-in for the outside library CMS.Framework.Variable (value conversion), which no package registry
// serves. Texts are read and written in the invariant culture.
using System.Globalization;

namespace CMS.Framework.Variable;

/// <summary>
/// Result of checking a text against a data type: whether it is a value of the type within its range,
/// the parsed value, and the range.
/// </summary>
public record struct VarValueCheckResult(bool Succeed, object? Value, object? Max, object? Min);

/// <summary>
/// Converts texts and values to the CLR type of a <see cref="VariableDataType"/>.
/// </summary>
public static class VarValueConverter
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>The CLR type that holds values of <paramref name="type"/>.</summary>
    public static Type GetClrType(VariableDataType type) => type switch
    {
        VariableDataType.Bool => typeof(bool),
        VariableDataType.Int8 => typeof(sbyte),
        VariableDataType.UInt8 => typeof(byte),
        VariableDataType.Int16 => typeof(short),
        VariableDataType.UInt16 => typeof(ushort),
        VariableDataType.Int32 => typeof(int),
        VariableDataType.UInt32 => typeof(uint),
        VariableDataType.Int64 => typeof(long),
        VariableDataType.UInt64 => typeof(ulong),
        VariableDataType.Float => typeof(float),
        VariableDataType.Double => typeof(double),
        VariableDataType.Decimal => typeof(decimal),
        VariableDataType.String => typeof(string),
        VariableDataType.Date or VariableDataType.Time or VariableDataType.DateTime => typeof(DateTime),
        _ => throw new NotSupportedException(type.ToString()),
    };

    /// <summary>Parses a text; null or empty gives null, a text that is no value of the type throws.</summary>
    public static object? ToValue(string? text, VariableDataType type)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var clr = GetClrType(type);
        if (clr == typeof(bool) && text.Trim() is "1" or "0") return text.Trim() == "1";
        return Convert.ChangeType(text, clr, Invariant);
    }

    /// <summary>Converts a value of any type to the CLR type of <paramref name="type"/>; throws when it does not fit.</summary>
    public static object? ToValueCLR(object? value, VariableDataType type)
    {
        if (value is null) return null;
        if (value is string text) return ToValue(text, type);
        var clr = GetClrType(type);
        if (clr == typeof(string)) return ToText(value);
        return Convert.ChangeType(value, clr, Invariant);
    }

    /// <summary>Fits a computed value to the CLR type of <paramref name="type"/>; throws when it does not fit.</summary>
    public static object? FitValueToDataType(object? value, VariableDataType type) => ToValueCLR(value, type);

    /// <summary>Whether the text converts to a value of the type.</summary>
    public static bool CheckConvert(string? text, VariableDataType type)
    {
        if (text is null) return false;
        try
        {
            ToValue(text, type);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException)
        {
            return false;
        }
    }

    /// <summary>
    /// Checks a text against the type's range scaled by <paramref name="zoom"/> (Int16 with zoom 0.1:
    /// -3276.8 .. 3276.7). Value is the parsed value, a decimal when zoomed; Max and Min are the scaled
    /// bounds, null for non-numeric types.
    /// </summary>
    public static VarValueCheckResult Check(string? text, VariableDataType type, double? zoom)
    {
        var clr = GetClrType(type);
        var scaled = zoom is not null && zoom != 1;
        if (clr == typeof(float) || clr == typeof(double))
        {
            var bound = clr == typeof(float) ? float.MaxValue : double.MaxValue;
            var max = bound * (zoom ?? 1);
            var min = -bound * (zoom ?? 1);
            if (!double.TryParse(text, NumberStyles.Float, Invariant, out var d) || d > Math.Max(max, min) || d < Math.Min(max, min))
                return new VarValueCheckResult(false, null, max, min);
            return new VarValueCheckResult(true, scaled ? (decimal)d : ToValue(text, type), max, min);
        }
        if (clr == typeof(decimal) || (clr.IsPrimitive && clr != typeof(bool)))
        {
            var factor = (decimal)(zoom ?? 1);
            var max = Convert.ToDecimal(clr.GetField("MaxValue")!.GetValue(null), Invariant) * factor;
            var min = Convert.ToDecimal(clr.GetField("MinValue")!.GetValue(null), Invariant) * factor;
            if (!decimal.TryParse(text, NumberStyles.Float, Invariant, out var m) || m > Math.Max(max, min) || m < Math.Min(max, min)
                || (!scaled && !CheckConvert(text, type)))
                return new VarValueCheckResult(false, null, max, min);
            return new VarValueCheckResult(true, scaled ? m : ToValue(text, type), max, min);
        }
        return CheckConvert(text, type)
            ? new VarValueCheckResult(true, ToValue(text, type), null, null)
            : new VarValueCheckResult(false, null, null, null);
    }

    /// <summary>The text the remote IoT server takes for a value; a text value (bool as "1"/"0") is sent as is.</summary>
    public static string? ToSiotValue(string? text, object? value, VariableDataType type)
        => value is null or string ? (value as string ?? text) : ToText(ToValueCLR(value, type));

    /// <summary>The invariant text of a value.</summary>
    public static string? ToText(object? value) => value switch
    {
        null => null,
        DateTime d => d.ToString("o", Invariant),
        IFormattable f => f.ToString(null, Invariant),
        _ => value.ToString(),
    };
}
