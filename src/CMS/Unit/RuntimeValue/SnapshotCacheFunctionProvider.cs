/*
 * Turns the time-series functions named in an expression into calls on the snapshot-cache function
 * object. PrepareFunction prefixes the function with this provider's name "snapshot". For
 * PREVALUE, MVALUES and MTVALUES, it also takes the first double-quoted argument as a tag name,
 * looks the tag up through IVariableQueryService and appends a type suffix. The suffix matches the
 * hidden typed methods of SnapshotCacheFunctions, and GetFunctionContext supplies the instance
 * those names are invoked on.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using CMS.Framework.Expression.Abstractions;
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.Variable.Abstractions;
using CMS.Unit.Variable.Models.Entities;

using Microsoft.Extensions.DependencyInjection;

namespace CMS.Unit.RuntimeValue;

/// <summary>基于值缓存数据的简单表达式函数
/// 当无法解析的函数使用时，会带着原函数和函数所作用片段，传递该Provider
/// 该Provider会检查调用的函数类型，返回调用依据
/// </summary>
public class SnapshotCacheFunctionProvider : IExpressionFunctionProvider
{
    private IVariableDataSnapshotCache _cache;
    public string Name { get; } = "snapshot";
    /// <summary>
    /// Captures the text between the first pair of double quotes, so PREVALUE("Tag1", 2) yields
    /// Tag1; single-quoted names are not matched.
    /// </summary>
    private static readonly Regex ParameterRegex = new(@"""([^""]*)""", RegexOptions.Compiled);


    public SnapshotCacheFunctionProvider(IVariableDataSnapshotCache cache)
    {
        _cache = cache;
    }
    public object GetFunctionContext()
    {
        return new SnapshotCacheFunctions(_cache);
    }

    /// <summary>
    /// Returns at most one name, taken from the first quoted string; when the segment has no quoted
    /// text the result is empty.
    /// </summary>
    public string[] DetectFunctionParameter(string funtion, string functionSegment, IServiceProvider serviceProvider)
    {
        //使用正则表达式匹配字符串内的变量名
        var match = ParameterRegex.Match(functionSegment);
        if (match.Success)
        {
            return new string[] { match.Groups[1].Value };
        }
        return Array.Empty<string>();
    }


    public string PrepareFunction(string function, string functionSegment, IServiceProvider serviceProvider)
    {
        //根据变量类型调用对应的方法，使用枚举判断变量类型
        string resultFunctionName = Name + "." + function;

        if (function == "PREVALUE"
            || function == "MVALUES"
            || function == "MTVALUES")
        {
            var parames = DetectFunctionParameter(function, functionSegment, serviceProvider);
            // With no detected name the unsuffixed name is returned, so the generic method is
            // called.
            if (parames.Length == 1)
            {
                var tagName = parames[0];
                var varQuerySvc = serviceProvider.GetRequiredService<IVariableQueryService>();
                // The asynchronous lookups are waited on synchronously because this method must
                // return a plain string.
                var check = varQuerySvc.CheckTagNameExistAsync(tagName).GetAwaiter().GetResult();
                if (check)
                {
                    var tags = varQuerySvc.FindTagByNamesAsync(new List<string>() { tagName }).GetAwaiter().GetResult();
                    if (tags != null && tags.Count > 0)
                    {
                        VarTag tag = tags[0];
                        // HasFlag is true when every bit of the tag's type is set in the mask.
                        // Each mask is tested on its own and matches append in order, so a type
                        // inside none of them keeps the generic name.
                        if (VariableDataType.AnyBoolMask.HasFlag(tag.DataType))
                        {
                            resultFunctionName += "_BOOL";
                        }
                        if (VariableDataType.AnyDecimalMask.HasFlag(tag.DataType))
                        {
                            resultFunctionName += "_DECIMAL";
                        }
                        if (VariableDataType.AnyDateTimeMask.HasFlag(tag.DataType))
                        {
                            resultFunctionName += "_DATETIME";
                        }
                        if (VariableDataType.AnyStringMask.HasFlag(tag.DataType))
                        {
                            resultFunctionName += "_STRING";
                        }
                    }
                }
            }
        }
        return resultFunctionName;
    }

}
