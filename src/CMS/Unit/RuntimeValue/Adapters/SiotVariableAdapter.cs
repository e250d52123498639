using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Internals;
using CMS.Unit.RuntimeValue.Models;
using WELDEREX.SIOT.Client;
using System.Text.Json;

namespace CMS.Unit.RuntimeValue.Adapters;

/// <summary>
/// Siot变量适配器
/// </summary>
public class SiotVariableAdapter : KnowsVariableAdapter
    , IVariableLookup
{
    /// <inheritdoc/>
    public override string Name => "siot";

    /// <summary>
    /// 变量微调配置表
    /// </summary>
    private readonly Dictionary<string, IOVariableConfig?> variableConfigMap = new Dictionary<string, IOVariableConfig?>();

    /// <summary>
    /// 标记位读写模式
    /// </summary>
    public SiotTagReadTagMode ReadTagMode { get; set; } = SiotTagReadTagMode.Proposal;

    /// <summary>
    /// 构造Siot变量适配器
    /// </summary>
    /// <param name="varables"></param>
    /// <param name="dataCache"></param>
    /// <param name="siotRemote"></param>
    public SiotVariableAdapter(IReadOnlyList<VariableInfo> varables
        , IVariableDataCachePool dataCache
        , ISiotRemote siotRemote)
        : base(varables, dataCache)
    {
        // Builds the per-name config table once from the variable list; a repeated name keeps the
        // config of its last entry, and a variable without an IOVariableConfig is stored with a
        // null entry rather than left out.
        foreach (var v in varables)
        {
            variableConfigMap[v.Name] = v.GetConfig<IOVariableConfig>();
        }
        SiotRemote = siotRemote;
    }

    /// <summary>
    /// 远程Siot接口
    /// </summary>
    public ISiotRemote SiotRemote { get; }

    /// <summary>
    /// 支持变量
    /// </summary>
    public bool Support => true;


    ///<inheritdoc/>
    public override IVariableLookup? VariableLookup => this;

    /// <summary>
    /// 危险，获得变量未经修正的配置
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public IOVariableConfig? DangerousGetVariableConfig(string name)
    {
        // Returns null both for a name that is not in the table and for a name whose stored config
        // is null, so callers cannot tell the two cases apart.
        if (!variableConfigMap.TryGetValue(name, out var ioVariableConfig)) return null;
        return ioVariableConfig;
    }

    /// <summary>
    /// 获得符合条件的变量
    /// </summary>
    /// <param name="names"></param>
    /// <param name="mode"></param>
    /// <returns></returns>
    private IReadOnlyList<string> GetAvailableVariables(IEnumerable<string> names, ReadWriteMode? mode)
    {
        // Filters names down to those that may take part in the requested direction: unknown
        // names, names with a null config and any call with a null mode are dropped. A config of
        // ReadWriteMode.None accepts every mode; any other config must equal the requested mode.
        // Example: a config of Output passes a read (Output) but is dropped from a write (Input).
        List<string> availableNames = new List<string>();
        foreach (var name in names)
        {
            if (!variableConfigMap.TryGetValue(name, out var config))
                continue;
            if (config == null) continue;
            if (mode == null)
                continue;
            if (config.ReadWriteMode != ReadWriteMode.None)
                if (mode != config.ReadWriteMode) continue;
            availableNames.Add(name);
        }
        return availableNames;
    }

    /// <summary>
    /// 异步读取变量
    /// </summary>
    /// <param name="names">变量</param>
    /// <param name="traceId">追踪ID</param>
    /// <param name="token">任务取消信号</param>
    /// <returns>读操作结果</returns>
    public override async Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(
        IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
    {
        // The incoming list is replaced by the filtered one, so only Output or None variables with
        // a config are sent to the remote; a missing trace ID is replaced by a fresh Guid.
        names = GetAvailableVariables(names, ReadWriteMode.Output);
        var result = await SiotRemote.ReadTagsAsync(names, ReadTagMode, traceId ?? Guid.NewGuid());
        return new ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>()
        {
            Code = result.Code,
            Content = result.Content.ToDictionary(x => x.Key, IVariableValue (x) => ConvertValue(x))
        };
        // Looks up the VariableInfo for each returned key and lets it turn the raw tag data into a
        // typed value, carrying the remote quality and the tag along.
        IVariableValue ConvertValue(KeyValuePair<string, SiotTagValue> x)
        {
            var tag = GetTag(x.Key);
            return new VariableValue
            {
                Value = tag.ToValue(x.Value.Data),
                DataQuality = x.Value.Quality,
                Tag = tag
            };
        }
    }

    ///<inheritdoc/>
    protected override bool NeedCacheWriteAndNotify(
          IReadOnlyDictionary<string, object?> variables
        , ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>> result) => false;

    /// <summary>
    /// 异步写入变量
    /// </summary>
    /// <param name="variables">变量</param>
    /// <param name="traceId">追踪ID</param>
    /// <param name="force">强制写入</param>
    /// <param name="token">任务取消信号</param>
    /// <returns>写操作结果</returns>
    protected override async Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> OnWriteVariableAsync(
          IReadOnlyDictionary<string, object?> variables
        , Guid? traceId = null
        , bool force = false
        , CancellationToken token = default)
    {
        // A write with no eligible Input or None variables returns Succeed with an empty result
        // and never calls the remote.
        var availableNames = GetAvailableVariables(variables.Keys, ReadWriteMode.Input);
        if (availableNames.Count == 0)
            return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>()
            {
                Code = ReadWriteCodeResult.Succeed,
                Content = new Dictionary<string, DataQuality?>(0)
            };

        // tagQualities collects Illegal marks for rejected values and later the remote write
        // qualities; writeValues holds the converted payload sent to Siot; checkResults keeps the
        // validation outcome of every configured variable for the caller.
        Dictionary<string, DataQuality?> tagQualities = new Dictionary<string, DataQuality?>();
        Dictionary<string, string?> writeValues = new Dictionary<string, string?>();
        Dictionary<string, VarValueCheckResult> checkResults = new Dictionary<string, VarValueCheckResult>();
        foreach (var kv in variables.Where(x => availableNames.Contains(x.Key)))
        {
            var tag = GetTag(kv.Key);
            // A name with no VariableInfo is skipped without any quality entry, so it is absent
            // from the result.
            if (tag == null) continue;

            try
            {
                // Stays null when the variable has no config, which sends the value down the
                // unchecked path below.
                VarValueCheckResult? varValueCheckResult = null;
                if (variableConfigMap.TryGetValue(kv.Key, out var ioConfig)
                    && ioConfig != null)
                {
                    //过滤缩放
                    if (ioConfig.Zoom == null || ioConfig.Zoom == 1)
                    {
                        // Without scaling, a value that cannot be converted to the tag's type is
                        // still run through Check to get its value and limits, but the result is
                        // forced to failed.
                        if (VarValueConverter.CheckConvert(kv.Value?.ToString(), tag.DataType) == false)
                        {
                            varValueCheckResult =
                                   VarValueConverter.Check(kv.Value?.ToString(), tag.DataType, ioConfig.Zoom);
                            varValueCheckResult = new VarValueCheckResult(
                                    false
                                    , varValueCheckResult.Value.Value
                                    , varValueCheckResult.Value.Max
                                    , varValueCheckResult.Value.Min
                                    );
                        }
                    }
                    // Reached when a zoom other than 1 is set or the unscaled value converted;
                    // Check then validates against the tag type with the zoom applied.
                    if (varValueCheckResult == null)
                    {
                        varValueCheckResult =
                           VarValueConverter.Check(kv.Value?.ToString(), tag.DataType, ioConfig.Zoom);
                    }

                    if (varValueCheckResult != null)
                    {
                        if (varValueCheckResult.Value.Succeed)
                        {
                            // Digit rounding is only applied to successful checks on tags whose
                            // type shares any flag with the numeric set.
                            if (ioConfig.Digit.HasValue)
                            {
                                if (
                        (tag.DataType & (VariableDataType.Byte |
                                       VariableDataType.Int16 |
                                       VariableDataType.Int32 |
                                       VariableDataType.Int64 |
                                       VariableDataType.Unsigned |
                                       VariableDataType.Float |
                                       VariableDataType.Double |
                                       VariableDataType.Decimal)) != 0)
                                {
                                    var rawValue = varValueCheckResult.Value;
                                    // The checked value is taken as decimal so that scaling and
                                    // rounding below happen without binary floating-point error.
                                    var raw = (decimal)Convert.ChangeType(rawValue.Value!, typeof(decimal))!;
                                    // For integer-like or decimal tags with a zoom, the value is
                                    // cut toward zero to a whole multiple of the zoom. Example:
                                    // 7.3 with zoom 0.5 gives 7.3 / 0.5 = 14.6, truncated to 14,
                                    // times 0.5 = 7.0; -7.3 gives -7.0. The HasFlag test needs
                                    // every flag of the tag type to be inside the mask, so Float
                                    // or Double tags are not truncated.
                                    if (ioConfig.Zoom != null && ioConfig.Zoom != 1)
                                    {
                                        if ((VariableDataType.Byte |
                                            VariableDataType.Int16 |
                                            VariableDataType.Int32 |
                                            VariableDataType.Int64 |
                                            VariableDataType.Unsigned |
                                            VariableDataType.Decimal).HasFlag(tag.DataType))
                                        {
                                            raw = Math.Truncate(raw / (decimal)ioConfig.Zoom.Value) * (decimal)ioConfig.Zoom.Value;
                                        }
                                    }

                                    if (ioConfig.Digit is int digitInt)
                                    {
                                        // Rounds to Digit decimals according to the configured
                                        // rule.
                                        switch (ioConfig.ReadWriteRule)
                                        {
                                            case ReadWriteRule.RoundToZero:
                                                // ToZero rounds every value toward zero, not only
                                                // midpoints: 2.567 at 2 digits gives 2.56, -2.567
                                                // gives -2.56.
                                                raw = Math.Round(raw, digitInt, MidpointRounding.ToZero);
                                                break;
                                            case ReadWriteRule.RoundAwayFromZero:
                                                // Only exact midpoints move away from zero: 2.565
                                                // gives 2.57, while 2.564 gives 2.56.
                                                raw = Math.Round(raw, digitInt, MidpointRounding.AwayFromZero);
                                                break;
                                            case ReadWriteRule.Ceiling:
                                                // Both branches round away from zero at the last
                                                // digit: 2.561 gives 2.57 and -2.561 gives -2.57.
                                                if (raw < decimal.Zero)
                                                    raw = Math.Round(raw, digitInt, MidpointRounding.ToNegativeInfinity);
                                                else
                                                    raw = Math.Round(raw, digitInt, MidpointRounding.ToPositiveInfinity);
                                                break;
                                            // Any other rule formats the value with Digit fixed
                                            // decimals and parses the text back to a decimal.
                                            default: raw = decimal.Parse(raw.ToString($"F{ioConfig.Digit}")); break;
                                        }
                                    }

                                    // Rebuilds the check result with the scaled and rounded value,
                                    // keeping the original success flag and limits.
                                    varValueCheckResult = new VarValueCheckResult(
                                        rawValue.Succeed
                                        , raw
                                        , rawValue.Max
                                        , rawValue.Min
                                        );
                                }
                            }
                        }
                    }

                    checkResults[kv.Key] = varValueCheckResult.Value;
                    // A failed check marks the variable Illegal and leaves it out of the write,
                    // while its check result still reaches the caller.
                    if (!varValueCheckResult.Value.Succeed)
                    {
                        tagQualities[kv.Key] = DataQuality.Illegal;
                        continue;
                    }
                }


                if (varValueCheckResult != null)
                {
                    var value = varValueCheckResult.Value.Value;
                    // Booleans are sent as "1" or "0".
                    if (value is bool b) value = b ? "1" : "0";
                    var dataType = tag.DataType;
                    // This mask test accepts any overlapping flag, unlike the HasFlag test used
                    // for truncation, so a tag type combining an integer flag with others still
                    // switches to Float when a zoom other than 1 is set.
                    if ((dataType &
                        (VariableDataType.Byte |
                        VariableDataType.Int16 |
                        VariableDataType.Int32 |
                        VariableDataType.Int64 |
                        VariableDataType.Unsigned |
                        VariableDataType.Decimal)) != 0 &&
                        ioConfig != null)
                    {
                        if (!(ioConfig.Zoom is 1 or null))
                        {
                            //有缩放时按浮点数写入
                            dataType = VariableDataType.Float;
                        }
                    }

                    writeValues[kv.Key] = VarValueConverter.ToSiotValue(value?.ToString(), value, dataType);
                }
                else
                {
                    // Variables without a config skip validation and rounding and are converted
                    // straight from the caller's value.
                    writeValues[kv.Key] = VarValueConverter.ToSiotValue(kv.Value?.ToString(), kv.Value, tag.DataType);
                }
            }
            catch (Exception)
            {
                // Any exception during checking or conversion marks that variable Illegal and
                // moves on to the next one.
                tagQualities[kv.Key] = DataQuality.Illegal;
            }
        }

        // When nothing is left to write, the remote is not called and the code is Unknown, with
        // the qualities and check results explaining which variables were rejected.
        if (writeValues.Count == 0)
        {

            RuntimeValueActivitySource.VariableWasNothing(traceId.ToString());
            return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>()
            {
                Code = ReadWriteCodeResult.Unknown,
                Content = tagQualities,
                CheckResults = checkResults
            };
        }

        // Records the prepared payload as JSON on the trace activity before sending it.
        RuntimeValueActivitySource.PreparedVariables(traceId.ToString(), JsonSerializer.Serialize(writeValues));
        var writeResult = await SiotRemote.WriteTagsAsync(writeValues, traceId.Value);
        //将状态附加给已经写入的变量
        foreach (var kv in writeResult.Content)
        {
            // Remote qualities overwrite local entries by key; names the remote does not report
            // keep any Illegal mark or stay absent.
            tagQualities[kv.Key] = kv.Value;
        }
        return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>()
        {
            Code = writeResult.Code,
            Content = tagQualities,
            CheckResults = checkResults
        };
    }

    /// <summary>
    /// 获得标签内存
    /// </summary>
    /// <param name="name">标签名</param>
    /// <returns>标签值</returns>
    public override VariableInfo GetTag(string name)
    {
        // Returns the type's default, null, for an unknown name, even though the declared return
        // type is not nullable.
        DicVariables.TryGetValue(name, out var tag);
        return tag;
    }

    /// <summary>
    /// 全部变量
    /// </summary>
    /// <returns></returns>
    public IEnumerable<VariableInfo> Lookup() => Variables;

    /// <inheritdoc/>
    public override ReadWriteMode? GetReadWriteMode(string name)
    {
        // Null for an unknown name and for a name whose config is null.
        if (!variableConfigMap.TryGetValue(name, out var config)) return null;
        return config?.ReadWriteMode;
    }

    /// <summary>
    /// 初始化变量基本值
    /// </summary>
    public SiotVariableAdapter LoadValues()
    {
        // Seeds the cache with one placeholder per supported variable, with Unknown quality, a
        // null value and the configured mode, or None when there is none.
        Dictionary<string, IVariableValue?> firstValues = new Dictionary<string, IVariableValue?>();
        foreach (var name in SupportVariables)
        {
            firstValues[name] = new VariableValue
            {
                DataQuality = DataQuality.Unknown,
                Mode = GetReadWriteMode(name) ?? ReadWriteMode.None,
                UpdateTime = DateTime.Now,
                Tag = GetTag(name),
                Value = null,
            };

        }
        // The initial values go to DataCachePool.Default, not to the pool passed to the
        // constructor, and nothing is written when no variables are supported; the adapter itself
        // is returned so the call can be chained after construction.
        if (firstValues.Count > 0)
            DataCachePool.Default.WriteAndNotify(firstValues, this, DateTime.Now);

        return this;
    }
}
