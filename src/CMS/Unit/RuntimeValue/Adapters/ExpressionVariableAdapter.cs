/*
 * Computes read-only variables whose values come from expressions over other variables held in the
 * shared data cache pool. The constructor records which names the expressions provide and which
 * input variables they read. LoadValues evaluates every expression once and pushes the results
 * into the default cache. Tag-change notifications re-evaluate only the expressions whose inputs
 * changed, then write and broadcast the new values. Reads evaluate expressions on demand from raw
 * cached inputs, and every write is refused.
 */
using CMS.Framework.Expression;
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Internals;
using CMS.Unit.RuntimeValue.Models;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Text.Json;

namespace CMS.Unit.RuntimeValue.Adapters
{
    /// <summary>
    /// 变量表达式管理器
    /// </summary>
    public class ExpressionVariableAdapter : VariableAdapterBase, IVariableLookup
    {
        /// <summary>
        /// Keyed by input variable name; holds the latest New value seen for each referenced input
        /// that changed.
        /// </summary>
        private readonly ConcurrentDictionary<string, IVariableValue> valueCache; // 缓存上一次的值
        private readonly ImmutableHashSet<string> supportVariables;
        private readonly ImmutableHashSet<string> refVariables;

        /// <summary>
        /// 表达式变量
        /// </summary>
        /// <param name="expressionMappings"></param>
        /// <param name="rootAdapter"></param>
        /// <param name="dataCache"></param>
        public ExpressionVariableAdapter(IReadOnlyList<ExpressionMapping> expressionMappings, IVariableAdapter rootAdapter, IVariableDataCachePool dataCache) :
            base(dataCache)
        {
            this.RootAdapter = rootAdapter;
            this.ExpressionVariables = expressionMappings;
            // Names this adapter answers for, one per mapping's tag, used as SupportVariables.
            this.supportVariables = expressionMappings.Select(x => x.Tag.Name).ToImmutableHashSet();
            // Union of every input variable any expression reads, so change notifications can be
            // filtered with one set lookup.
            this.refVariables = expressionMappings.SelectMany(x => x.Variables).ToImmutableHashSet();
            this.valueCache = new();
        }

        /// <summary>
        /// 父级变量数据适配器
        /// </summary>
        public IVariableAdapter RootAdapter { get; }
        /// <summary>
        /// 表达式变量集合
        /// </summary>
        public IReadOnlyList<ExpressionMapping> ExpressionVariables { get; }
        /// <summary>
        /// 是否可以开始
        /// </summary>
        public bool Support => true;
        /// <summary>
        /// 名称
        /// </summary>
        public override string Name => "expression";
        /// <summary>
        /// 实现的变量名
        /// </summary>
        public override IReadOnlySet<string> SupportVariables => this.supportVariables;
        /// <summary>
        /// 主变量列表
        /// </summary>
        public override IVariableLookup VariableLookup => this;

        /// <summary>
        /// 加载初始数据
        /// </summary>
        /// <returns></returns>
        public ExpressionVariableAdapter LoadValues()
        {
            // Evaluates all configured expressions in one pass so the cache holds initial values
            // before any input changes arrive.
            var names = this.ExpressionVariables.Select(x => x.Tag.Name).ToList();
            var values = this.ReadVariable(names);
            if (values?.Content != null && values.Content.Count > 0)
            {
                var dataCache = this.DataCachePool.Default;
                // Entries whose value object is null are dropped; the rest are written to the
                // default cache with this adapter as the source, which notifies listeners.
                dataCache.WriteAndNotify(values.Content.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value!), this, DateTime.Now);
            }
            return this;
        }


        /// <summary>
        /// 根据名称获取表达式
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ExpressionMapping? GetExpressionMapping(string name)
            => this.ExpressionVariables.FirstOrDefault(x => x.Tag.Name == name);

        public override VariableInfo? GetTag(string name)
            => this.GetExpressionMapping(name)?.Tag;

        /// <summary>
        /// 获取已提供的变量名集合
        /// </summary>
        /// <returns></returns>
        public IEnumerable<VariableInfo> Lookup()
            => this.ExpressionVariables.Select(x => x.Tag);

        /// <summary>
        /// 获取表达式依赖的变量名称
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public List<string> GetRequiredVariableNames(IReadOnlyList<string> names)
        {
            // Collects the inputs of each requested expression; names without a mapping contribute
            // nothing, and Distinct removes inputs shared between expressions.
            var allNames = new List<string>();
            foreach (var name in names)
            {
                var exp = this.GetExpressionMapping(name);
                if (exp != null)
                {
                    allNames.AddRange(exp.Variables);
                }
            }
            return allNames.Distinct().ToList();
        }

        /// <summary>
        /// 异步读取变量
        /// </summary>
        /// <param name="names"></param>
        /// <param name="traceId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public override Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
        {
            return Task.FromResult(this.ReadVariable(names, traceId, token));
        }

        /// <summary>
        /// 读取变量
        /// </summary>
        /// <param name="names"></param>
        /// <param name="traceId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>> ReadVariable(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
        {
            // Resolves the inputs first so each raw value is fetched from the cache once, even if
            // several requested expressions share it.
            var nameList = this.GetRequiredVariableNames(names);
            var valueMap = new Dictionary<string, object?>();
            foreach (var name in nameList)
            {
                if (this.DataCachePool.Default.Raws.TryGetValue(name, out var value))
                {
                    valueMap[name] = value?.Value;
                }
                else
                {
                    // A missing input is stored as null rather than skipped, so the valueMap
                    // lookup during evaluation always finds its key.
                    valueMap[name] = null;
                }
            }

            var results = new Dictionary<string, IVariableValue>();
            var hasErr = false;
            foreach (var name in names)
            {
                var exp = this.GetExpressionMapping(name);
                if (exp != null)
                {
                    object? value = null;
                    DataQuality quality = DataQuality.Normal;
                    try
                    {
                        // Arguments follow the order of exp.Variables; for example, inputs [a, b]
                        // with cached a = 3 and b missing give parameters (a, Int32, 3) and (b,
                        // Nullable, null).
                        value = exp.Expression.Execute(exp.Variables.Select(x => this.GetExpressionParameter(x, valueMap[x])).ToArray());
                        // Coerces the raw result to the tag's declared data type; an exception
                        // here is also caught below and marks the value ExecutionFailed.
                        value = VarValueConverter.FitValueToDataType(value, exp.Tag.DataType);
                        RuntimeValueActivitySource.ExpressionEvalSucceed(traceId?.ToString(), name, exp.Expression.Source, value?.ToString());
                    }
                    catch (Exception ex)
                    {
                        // A failed evaluation still yields an entry, with a null value, so the
                        // caller sees the failure per name instead of an exception.
                        value = null;
                        quality = DataQuality.ExecutionFailed;
                        RuntimeValueActivitySource.ExpressionEvalFail(traceId?.ToString(), name, exp.Expression.Source, ex.ToString());
                    }
                    results[name] = new VariableValue
                    {
                        Tag = exp.Tag,
                        DataQuality = quality,
                        Value = value,
                        UpdateTime = DateTime.Now
                    };
                }
                else
                {
                    // Unknown names get a NotFound entry with no Tag, and they are the only case
                    // that sets hasErr.
                    results[name] = new VariableValue
                    {
                        DataQuality = DataQuality.NotFound,
                        UpdateTime = DateTime.Now
                    };
                    hasErr = true;
                    RuntimeValueActivitySource.ExpressionNotFound(traceId?.ToString(), name);
                }
            }
            // Each requested name adds exactly one entry, so results.Count is zero only for an
            // empty request. A request with an unknown name gives SomeFailed, one with only
            // unknown names Failed.
            var resultCode = ReadWriteCodeResult.NoAction;
            if (results.Count == 0)
            {
                resultCode = ReadWriteCodeResult.Failed;
            }
            else if (hasErr)
            {
                resultCode = results.Values.All(x => x.DataQuality == DataQuality.NotFound) ? ReadWriteCodeResult.Failed : ReadWriteCodeResult.SomeFailed;
            }
            return new ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>()
            {
                Code = resultCode,
                Content = results
            };
        }

        protected override Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> OnWriteVariableAsync(IReadOnlyDictionary<string, object?> variables, Guid? traceId = null, bool force = false, CancellationToken token = default)
        {
            // Logs the attempted values, then refuses every write with Forbid; expression results
            // can only change through their inputs.
            RuntimeValueActivitySource.ExpressionWrite(traceId?.ToString(), JsonSerializer.Serialize(variables));
            return Task.FromResult(new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>() { Code = ReadWriteCodeResult.Forbid });
        }

        /// <summary>
        /// 当收到 tag 变化通知
        /// </summary>
        /// <param name="args"></param>
        protected override async Task OnReceivedTagChangedAsync(object? sender, TagChangedEventArgs args)
        {
            // The change summary is serialized only when an Activity is current, so the JSON cost
            // is skipped when nothing is tracing.
            if (Activity.Current != null)
            {
                RuntimeValueActivitySource.ExpressionReceivedTagChanged(args.TraceId?.ToString(), JsonSerializer.Serialize(args.Changeds.ToDictionary(x => x.Name, x => new { Old = x.Old?.Value, New = x.New?.Value })));
            }
            // Only changes to variables some expression reads matter; other changes end in the
            // skip trace below.
            var affects = args.Changeds.Where(x => this.refVariables.Contains(x.Name));
            if (affects.Any())
            {
                var affectVariables = new HashSet<string>(affects.Select(x => x.Name));
                // Picks every expression that reads at least one changed input; for example, if c
                // = a + b and only b changes, c is re-evaluated and an expression over a alone is
                // not.
                var names = this.ExpressionVariables.Where(x => x.Variables.Any(y => affectVariables.Contains(y))).Select(x => x.Tag.Name).Distinct().ToList();
                RuntimeValueActivitySource.ExpressionReceivedStartCalcValue(args.TraceId?.ToString(), JsonSerializer.Serialize(names));
                var result = await this.ReadVariableAsync(names);
                RuntimeValueActivitySource.ExpressionReceivedCalcComplated(args.TraceId?.ToString());
                if (result?.Content != null && result.Content.Count > 0)
                {
                    var dataCache = this.DataCachePool.Default;
                    // Recomputed values go back into the default cache with notification, so
                    // downstream consumers see the new expression results.
                    dataCache.WriteAndNotify(result.Content.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value!), this, DateTime.Now);
                }
                foreach (var item in affects)
                {
                    // Stores the new value for each changed input; the update delegate ignores the
                    // old entry and always replaces it.
                    this.valueCache.AddOrUpdate(item.Name, item.New, (e, _) =>
                    {
                        return item.New;
                    });
                }
            }
            else
            {
                RuntimeValueActivitySource.ExpressionReceivedSkip(args.TraceId?.ToString());
            }
        }

        /// <summary>
        /// Reports read-only for any name, including names this adapter does not provide.
        /// </summary>
        public override VariableConfig.ReadWriteMode? GetReadWriteMode(string name)
            => VariableConfig.ReadWriteMode.OnlyRead;

        /// <summary>
        /// 创建表达式的参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        protected ExpressionParameter GetExpressionParameter(string name, object? val)
        {
            // A null input carries typeof(Nullable) as its type, because GetType cannot be called
            // on null.
            if (val == null)
            {
                return new ExpressionParameter(name, typeof(Nullable), null);
            }
            return new ExpressionParameter(name, val.GetType(), val);
        }
    }
}
