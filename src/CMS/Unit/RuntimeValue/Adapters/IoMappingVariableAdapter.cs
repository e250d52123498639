/*
 * Presents a list of IoMapping entries as variables of their own, where each point (Tag) stands in
 * for a wired variable (MappedTag) held by RootAdapter. Reads and writes go through
 * GetReplaceNames, which renames points to wired variables and filters them by each mapping's
 * read/write mode. The renamed calls are forwarded to RootAdapter, and the results are keyed back
 * by point name. Change events for wired variables become cache entries for the points that use
 * them, pushed through the shared data cache pool. Lookups scan Mappings in order, so the first
 * mapping for a point name is the one that applies.
 */
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CMS.Unit.RuntimeValue.Adapters
{

    /// <summary>
    /// 源点表名字匹配适配器
    /// </summary>
    public class IoMappingVariableAdapter : VariableAdapterBase, IVariableLookup
    {
        /// <summary>
        /// Point names (each mapping's Tag), reported as SupportVariables; duplicate names collapse
        /// to one entry.
        /// </summary>
        private readonly ImmutableHashSet<string> supportVariables;
        /// <summary>
        /// Wired variable names (each mapping's MappedTag), used to pick out the relevant change
        /// events in OnReceivedTagChangedAsync.
        /// </summary>
        private readonly ImmutableHashSet<string> refVariables;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="mappings"></param>
        /// <param name="rootAdapter"></param>
        /// <param name="dataCache"></param>
        public IoMappingVariableAdapter(IReadOnlyList<IoMapping> mappings,
                                IVariableAdapter rootAdapter,
                                IVariableDataCachePool dataCache) : base(dataCache)
        {
            Mappings = mappings;
            RootAdapter = rootAdapter;
            supportVariables = ImmutableHashSet.CreateRange(mappings.Select(x => x.Tag.Name));
            refVariables = ImmutableHashSet.CreateRange(mappings.Select(x => x.MappedTag.Name));
        }
        /// <summary>
        /// 名字
        /// </summary>
        public override string Name => "iomap";
        /// <summary>
        /// 映射关系
        /// </summary>
        public IReadOnlyList<IoMapping> Mappings { get; }

        /// <summary>
        /// 适配器支持的变量
        /// </summary>
        public override IReadOnlySet<string> SupportVariables => supportVariables;

        /// <summary>
        /// The adapter serves as its own lookup, and Lookup lists the point tags of all mappings in
        /// list order.
        /// </summary>
        public override IVariableLookup VariableLookup => this;

        /// <summary>
        /// 上级适配器
        /// </summary>
        public IVariableAdapter RootAdapter { get; }

        #region Private

        /// <summary>
        /// 适配器是否支持
        /// </summary>
        public bool Support => true;

        /// <summary>
        /// Linear scan of Mappings that returns the first mapping whose point name matches exactly,
        /// or null. A later mapping with the same point name is never reached.
        /// </summary>
        public IoMapping GetIoMapping(string name) => Mappings.FirstOrDefault(x => x.Tag.Name == name);

        /// <summary>
        /// 查找源点表
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override VariableInfo GetTag(string name)
        {
            // Null when the name has no mapping.
            return GetIoMapping(name)?.Tag;
        }

        public IEnumerable<VariableInfo> Lookup()
        {
            return Mappings.Select(x => x.Tag);
        }

        #endregion
        /// <summary>
        /// 获取替换名字Dict<原名， 替换名>
        /// </summary>
        /// <param name="names"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetReplaceNames(IReadOnlyList<string> names,
                                                            VariableConfig.ReadWriteMode? mode = null)
        {
            // Keys are point names and values are wired names. A mapping in Normal mode passes for
            // any requested mode; any other mode passes only when it equals the requested one.
            // Example: point "A" wired to "X" with mode Read gives {"A": "X"} for a Read request
            // but leaves "A" out for Write. Names without a mapping are skipped.
            var ret = new Dictionary<string, string>(names.Count);

            for (int i = 0; i < names.Count; i++)
            {
                var name = names[i];
                var mapping = GetIoMapping(name);

                if (mapping != null && mode != null)
                {
                    if (mapping.Mode != VariableConfig.ReadWriteMode.Normal && mode != mapping.Mode)
                        continue;
                    ret[name] = mapping.MappedTag.Name;
                }
            }
            return ret;
        }

        /// <inheritdoc/>
        public override async Task<ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>> ReadVariableAsync(IReadOnlyList<string> names, System.Guid? traceId = null,
                                CancellationToken token = default)
        {
            //需要读的变量
            var replaceNames = GetReplaceNames(names, VariableConfig.ReadWriteMode.Read);

            // Several points may share one wired variable, so Distinct keeps each wired name once
            // in the root request. The request is sent even when no name passed the filter.
            var retResult = await this.RootAdapter.ReadVariableAsync(replaceNames.Values.Distinct().ToList(), traceId, token);
            var retMap = new Dictionary<string, IVariableValue>();

            if (retResult?.Content != null)
            {
                // Every point gets the value of its wired variable, also where several points
                // share one.
                foreach (var item in replaceNames)
                {
                    // A point whose wired variable the root did not return is left out of the
                    // result rather than set to null.
                    if (retResult.Content.TryGetValue(item.Value, out var value))
                        retMap[item.Key] = value;
                }
            }
            // A null root result gives code Unknown and empty content.
            return new ReadWriteResult<IReadOnlyDictionary<string, IVariableValue>>()
            {
                Code = retResult?.Code ?? ReadWriteCodeResult.Unknown,
                Content = retMap
            };
        }

        /// <inheritdoc/>
        protected override async Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> OnWriteVariableAsync(
                                    IReadOnlyDictionary<string, object> variables, System.Guid? traceId = null, bool force = false,
                                    CancellationToken token = default)
        {
            // Only points whose mapping mode is Normal or Write pass this filter.
            var replaceNames = GetReplaceNames(variables.Keys.ToList(), VariableConfig.ReadWriteMode.Write);

            var retMap = new Dictionary<string, DataQuality?>();
            var varDict = new Dictionary<string, object>();

            foreach (var item in variables)
            {
                // A name without a usable mapping stays in the result with a null quality and is
                // not forwarded.
                if (false == replaceNames.TryGetValue(item.Key, out var innerName))
                {
                    retMap[item.Key] = null;
                    continue;
                }
                // If two points share one wired variable, the value enumerated last overwrites the
                // earlier one.
                varDict[innerName] = item.Value;
            }


            // The Write filter has already dropped Read points, so this set ends up holding the
            // point names in Normal mode. It is handed to the root write alongside the renamed
            // values.
            var notifyVariables = new HashSet<string>();
            foreach (var item in replaceNames)
            {
                var mapping = GetIoMapping(item.Key);
                if (mapping != null && mapping.Mode != VariableConfig.ReadWriteMode.Write)
                {
                    notifyVariables.Add(item.Key);
                }
            }

            // When nothing is left to forward, the root is not called and the call reports success
            // with empty content.
            if (varDict.Count == 0)
            {
                return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>()
                {
                    Code = ReadWriteCodeResult.Succeed,
                    Content = new Dictionary<string, DataQuality?>(0)
                };
            }

            var retResult = await RootAdapter.WriteVariableAsync(varDict, traceId, notifyVariables, force, token);

            if (retResult?.Content != null)
            {
                foreach (var item in replaceNames)
                {
                    // A point receives the quality its wired variable got from the root; points
                    // missing from the root's content get no entry here.
                    if (retResult.Content.TryGetValue(item.Value, out var quality))
                    {
                        retMap[item.Key] = quality;
                        if (retResult?.CheckResults != null && retResult.CheckResults.TryGetValue(item.Value, out var value))
                        {
                            // The check result is copied under the point name into the root's own
                            // CheckResults dictionary, which is then returned, so it holds both
                            // wired and point keys.
                            retResult.CheckResults[item.Key] = value;
                        }
                    }
                }
            }
            return new ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>()
            {
                Code = retResult?.Code ?? ReadWriteCodeResult.Unknown,
                Content = retMap,
                CheckResults = retResult?.CheckResults
            };
        }

        protected override Task OnReceivedTagChangedAsync(object sender, TagChangedEventArgs args)
        {
            // Keeps only changes to wired variables; the query is lazy and is evaluated by both
            // Any and the loop below.
            var hasTag = args.Changeds.Where(x => refVariables.Contains(x.Name));

            if (hasTag.Any())
            {
                var dic = new Dictionary<string, IVariableValue>();
                foreach (var item in hasTag)
                {
                    // One wired variable may feed several points, and each of them gets its own
                    // entry.
                    foreach(var mapping in Mappings.Where(x => x.MappedTag.Name == item.Name))
                    {
                        var iomap = GetIoMapping(mapping.Tag.Name);
                        // Write-only points get a value carrying only the quality and update time
                        // of the change, falling back to NotUpdate and the current time when the
                        // new value is null. Other points get the new value object itself.
                        if (iomap != null && iomap.Mode == VariableConfig.ReadWriteMode.Write)
                        {
                            dic[mapping.Tag.Name] = new VariableValue
                            {
                                DataQuality = item.New?.DataQuality ?? DataQuality.NotUpdate,
                                Tag = mapping.Tag,
                                UpdateTime = item.New?.UpdateTime ?? System.DateTime.Now
                            };
                        }
                        else
                            dic[mapping.Tag.Name] = item.New;
                    }
                }
                if (dic.Count > 0)
                {
                    // The entries go to the default cache with this adapter as sender, stamped
                    // with the current time.
                    this.DataCachePool.Default.WriteAndNotify(dic, this, System.DateTime.Now);
                }
            }
            return Task.CompletedTask;
        }

        public override VariableConfig.ReadWriteMode? GetReadWriteMode(string name)
        {
            // Null for a name without a mapping.
            return GetIoMapping(name)?.Mode;
        }
        
        protected override bool NeedCacheWriteAndNotify(IReadOnlyDictionary<string, object> variables, ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>> result)
        {
            // Always false for this adapter; cache entries for points are written in
            // OnReceivedTagChangedAsync when their wired variables change.
            return false;
        }
    }
}
