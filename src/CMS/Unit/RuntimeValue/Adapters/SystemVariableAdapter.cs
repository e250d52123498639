/*
 * Exposes variable reads and writes under the adapter name "system", handing both to
 * InnerVariableAdapter after calling RuntimeValueActivitySource.InnerAsSystem with the trace id.
 */
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;
using CMS.Unit.RuntimeValue.Internals;

namespace CMS.Unit.RuntimeValue.Adapters
{
    public class SystemVariableAdapter : InnerVariableAdapter
    {
        public SystemVariableAdapter(IReadOnlyList<VariableInfo> varables, IVariableDataCachePool dataCache) : base(varables, dataCache)
        {
        }

        public override string Name => "system";

        /// <summary>
        /// 读取变量
        /// </summary>
        /// <param name="names">变量列表</param>
        /// <param name="traceId">追踪Id</param>
        /// <param name="token">令牌</param>
        [TraceVariableRead]
        public override Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, Guid? traceId = null, CancellationToken token = default)
        {
            // A missing traceId reaches InnerAsSystem as null.
            RuntimeValueActivitySource.InnerAsSystem(traceId?.ToString());
            // Runs the base synchronous overload with true as its third argument and wraps the
            // result in an already completed task, so the token is never used.
            return Task.FromResult(ReadVariableAsync(names, traceId?.ToString(), true));
        }


        [TraceVariableWrite]
        public override ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>> WriteVariable(IReadOnlyDictionary<string, object> variables, string traceId, bool force = false)
        {
            // Same call as on the read path, made before the base write, which gets force
            // unchanged.
            RuntimeValueActivitySource.InnerAsSystem(traceId);
            return base.WriteVariable(variables, traceId, force);
        }

    }
}
