/*
 * Supplies time-series functions for expressions, read from a variable's recent history in
 * IVariableDataSnapshotCache. Typed, hidden wrappers only forward to the generic PREVALUE, MVALUES
 * and MTVALUES, which lets the provider pick one by tag type. Judging by DIFFLAST, index 0 is the
 * current record and 1 the previous one. Records are timestamp/value pairs, and GetValue converts
 * numeric values to decimal when a decimal result is requested. Null arguments give null, a
 * default value or an empty array instead of throwing.
 */
using System;
using System.Linq;

using CMS.Framework.Expression.Attributes;
using CMS.Unit.RuntimeValue.Abstractions;

namespace CMS.Unit.RuntimeValue;

/// <summary>
/// 时序数据相关内置函数
/// </summary>
public class SnapshotCacheFunctions
{
    private IVariableDataSnapshotCache _cache;
    /// <summary>
    /// Category key shared by every FunctionDescription attribute in this class.
    /// </summary>
    public const string SnapshotCacheFunctionTypeKey = "时序";

    public SnapshotCacheFunctions(IVariableDataSnapshotCache cache)
    {
        _cache = cache;
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public bool? PREVALUE_BOOL(string var_name, decimal? offset = 1M)
    {
        return this.PREVALUE<bool?>(var_name, offset);
    }
 
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public decimal? PREVALUE_DECIMAL(string var_name, decimal? offset = 1M)
    {
        return this.PREVALUE<decimal?>(var_name, offset);
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public DateTime? PREVALUE_DATETIME(string var_name, decimal? offset = 1M)
    {
        return this.PREVALUE<DateTime?>(var_name, offset);
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public string? PREVALUE_STRING(string var_name, decimal? offset = 1M)
    {
        return this.PREVALUE<string?>(var_name, offset);
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回变量时间轴的上一记录值", Example = "PREVALUE(\"Tag1\")")]
    public T PREVALUE<T>([ParameterDescription("获取值的变量名称")] string var_name,
        [ParameterDescription("可选，向前获取第offset个的记录值，默认为1")] decimal? offset = 1M)
    {
        // A null name or offset, or a negative offset, yields default(T). The default offset 1
        // reads the previous record. decimal.ToInt32 truncates toward zero, so 1.9 reads index 1.
        if (var_name == null || offset == null || offset < 0)
        {
            return default(T);
        }
        return GetValue<T>(_cache.GetValue(var_name, decimal.ToInt32(offset.Value)));
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public bool?[] MVALUES_BOOL(string var_name, decimal? count)
    {
        return this.MVALUES<bool?>(var_name, count);
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public decimal?[] MVALUES_DECIMAL(string var_name, decimal? count)
    {
        return this.MVALUES<decimal?>(var_name, count);
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public DateTime?[] MVALUES_DATETIME(string var_name, decimal? count)
    {
        return this.MVALUES<DateTime?>(var_name, count);
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public string?[] MVALUES_STRING(string var_name, decimal? count)
    {
        return this.MVALUES<string?>(var_name, count);
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回变量时间轴最近的N个记录值(moving values)", Example = "MVALUES(\"Tag1\"，10) -> Tag1最近10个记录值合集")]
    public T[] MVALUES<T>([ParameterDescription("获取值的变量名称")] string var_name,
        [ParameterDescription("最近记录值个数")] decimal? count)
    {
        if (var_name == null || count == null)
        {
            return Array.Empty<T>();
        }

        // The count is truncated to an int, and only the values are kept, each converted through
        // GetValue; timestamps are dropped.
        return _cache.GetValues(var_name, decimal.ToInt32(count.Value)).Select(x => GetValue<T>(x.Value)).ToArray();
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public bool?[] MTVALUES_BOOL(string var_name, decimal? time)
    {
        return this.MTVALUES<bool?>(var_name, time);
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public decimal?[] MTVALUES_DECIMAL(string var_name, decimal? time)
    {
        return this.MTVALUES<decimal?>(var_name, time);
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public DateTime?[] MTVALUES_DATETIME(string var_name, decimal? time)
    {
        return this.MTVALUES<DateTime?>(var_name, time);
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Hidden = true)]
    public string?[] MTVALUES_STRING(string var_name, decimal? time)
    {
        return this.MTVALUES<string?>(var_name, time);
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回变量时间轴最近时间范围内的所有记录值(moving time values)", Example = "MTVALUES(\"Tag1\"，10) -> Tag1最近10秒记录值合集")]
    public T[] MTVALUES<T>([ParameterDescription("获取值的变量名称")] string var_name,
        [ParameterDescription("最近时间范围，单位秒")] decimal? time)
    {
        if (var_name == null || time == null)
        {
            return Array.Empty<T>();
        }
        // Fractional seconds are kept, so 1.5 becomes a window of 1.5 seconds.
        var ts = TimeSpan.FromSeconds(decimal.ToDouble(time.Value));
        return _cache.GetValues(var_name, ts).Select(x => GetValue<T>(x.Value)).ToArray();
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回变量时间轴最近时间范围内的所有记录值的数量(moving time count)", Example = "MTCOUNT(\"Tag1\"，10) -> Tag1最近10秒数据集合的数量")]
    public decimal? MTCOUNT(
        [ParameterDescription("获取值的变量名称")] string var_name,
        [ParameterDescription("最近时间范围，单位秒")] decimal? time,
        [ParameterDescription("可选，是否忽略空值，默认为false")] bool? ignore_null = false)
    {
        if (var_name == null || time == null || ignore_null == null)
        {
            return null;
        }
        var ts = TimeSpan.FromSeconds(decimal.ToDouble(time.Value));
        var values = _cache.GetValues(var_name, ts);
        if (ignore_null.Value)
        {
            // Null values are removed before counting; three records with one null count as 2.
            values = values.Where(x => x.Value is not null).ToList();
        }
        return values.Count;
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回给定变量名当前记录值与上一记录值的差值", Example = "DIFFLAST(\"Tag1\")")]
    public decimal? DIFFLAST([ParameterDescription("获取值的变量名称")] string var_name)
    {
        if (var_name == null)
        {
            return null;
        }
        // No usable current value gives null. A current value without a usable previous one gives
        // 0. Otherwise the result is the difference, so 12 then 10 gives 2.
        var value0 = GetDecimalValue(_cache.GetValue(var_name, 0));
        if (!value0.HasValue)
        {
            return null;
        }
        var value1 = GetDecimalValue(_cache.GetValue(var_name, 1));
        if (!value1.HasValue)
        {
            return 0;
        }

        return value0 - value1;
    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回变量最后两次数据采集的时间间隔，单位秒", Example = "INTERVALLAST(\"Tag1\")")]
    public decimal? INTERVALLAST([ParameterDescription("获取值的变量名称")] string var_name)
    {
        if (var_name == null)
        {
            return null;
        }
        // Only the timestamps are kept, and fewer than two records give null.
        var pairs = _cache.GetValues(var_name, 2).Select(x => x.Key).ToArray();
        if (pairs.Length != 2)
        {
            return null;
        }

        return (decimal)(pairs[0] - pairs[1]).TotalSeconds;
    }
    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回变量最新的变化率，变化率=变化差值/时间间隔，单位每秒", Example = "DERIVATIVELAST(\"Tag1\")")]
    public decimal? DERIVATIVELAST([ParameterDescription("获取值的变量名称")] string var_name)
    {
        if (var_name == null)
        {
            return null;
        }

        // Records that are null or not numeric are dropped, so the rate needs two convertible
        // records among the latest two.
        var values = _cache.GetValues(var_name, 2)
            .Where(x => x.Value is not null && CanConvertToDecimal(x.Value.GetType()))
            .Select(x => (x.Key, Convert.ToDecimal(x.Value))).ToArray();
        if (values.Length != 2)
        {
            return null;
        }

        // Two records with equal timestamps have no rate, so they give null.
        var seconds = (decimal)(values[0].Item1 - values[1].Item1).TotalSeconds;
        // For example a first record of 16 and a second of 10 taken 3 seconds earlier give (16 -
        // 10) / 3 = 2.
        return seconds == 0 ? null : (values[0].Item2 - values[1].Item2) / seconds;


    }

    [FunctionDescription(SnapshotCacheFunctionTypeKey, Comment = "返回给定变量名当前记录值与上一记录值的差值，返回结果为负数时，自动加上量程数值，没有上一值时返回0", Example = "CHANGE('Tag1',100)")]
    public decimal? CHANGE([ParameterDescription("获取值的变量名称")] string var_name, [ParameterDescription("量程值")] decimal? range)
    {
        if (var_name == null || range == null)
        {
            return null;
        }

        var diff = DIFFLAST(var_name);
        if (diff == null)
        {
            return null;
        }

        // A negative difference is taken as a wrap past the range: range 100, previous 95, current
        // 5 gives -90 + 100 = 10. DIFFLAST's null and 0 cases pass through unchanged.
        if (diff < 0)
        {
            return diff + range;
        }

        return diff;
    }

    private bool CanConvertToDecimal(Type type)
    {
        // Reference types such as numeric strings are rejected. Among value types, the TypeCode
        // range SByte through Decimal takes the integer types, Single, Double and Decimal, but
        // leaves out Boolean and Char, which come before it, and DateTime, which comes after.
        if (type.IsValueType == false)
        {
            return false;
        }
        // Integer types are accepted too, so integer tags work in the decimal-based functions.
        return Type.GetTypeCode(type) is >= TypeCode.SByte and <= TypeCode.Decimal;
    }

    /// <summary>
    /// Null becomes default. For decimal targets, other numeric values are converted first, so a
    /// boxed int 5 becomes 5m before the cast.
    /// </summary>
    private T? GetValue<T>(object value)
    {
        if (value == null)
        {
            return default(T?);
        }

        if (typeof(T) == typeof(decimal)
            || typeof(T) == typeof(decimal?))
        {
            // Numeric values are converted; any other type is cast as is and throws
            // InvalidCastException if it does not match T.
            if (value is not decimal && CanConvertToDecimal(value.GetType()))
            {
                value = Convert.ChangeType(value, typeof(decimal));
            }
        }

        return (T?)value;
    }

    /// <summary>
    /// Null or non-numeric values give null rather than throwing, which lets DIFFLAST treat them as
    /// missing.
    /// </summary>
    private decimal? GetDecimalValue(object value)
    {
        if (value != null)
        {
            if (CanConvertToDecimal(value.GetType()))
            {
                return Convert.ToDecimal(value);
            }
        }
        return null;
    }

}
