/*
 * Serves the "CMS.RuntimeValue" event source: it advertises that provider name, builds its
 * EventPipe session configuration, and creates counters that are wrapped with a counter result
 * into samples. GetSample uses a plain counter, while GetIntervalSample uses the timer-throttled
 * one, and both are cast back to RuntimeValueEventCounter for SampleResult. IsAcceptProvider
 * matches incoming provider names against the same single-entry set.
 */
using Microsoft.Diagnostics.NETCore.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Diagnostics.Helpers;

namespace CMS.Unit.RuntimeValue.Internals
{
    /// <summary>
    /// RuntimeValue事件創建者
    /// </summary>
    internal class RuntimeValueEventSampleCreator : IEventSampleCreator
    {
        /// <summary>
        /// 提供者名稱
        /// </summary>
        private static readonly HashSet<string> providerNames = new()
        {
            "CMS.RuntimeValue"
        };

        /// <summary>
        /// 提供者名稱
        /// </summary>
        public IEnumerable<string> ProviderNames => providerNames;

        /// <summary>
        /// 是否支援間隔事件計數器提供者
        /// </summary>
        public bool SupportIntervalCounterProvider => true;

        /// <summary>
        /// 創建實例
        /// </summary>
        public static readonly RuntimeValueEventSampleCreator Instance = new RuntimeValueEventSampleCreator();

        /// <summary>
        /// 創建計數器提供者
        /// </summary>
        /// <returns></returns>
        public IEventCounterProvider CreateCounterProvider()
        {
            // GetSample casts this result, so it must remain a RuntimeValueEventCounter.
            return new RuntimeValueEventCounter();
        }

        /// <summary>
        /// 創建間隔計數器提供者
        /// </summary>
        /// <param name="interval">間隔</param> 
        /// <returns></returns>
        public IEventCounterProvider CreateIntervalCounterProvider(TimeSpan interval)
        {
            // This counter owns a timer and implements IDisposable, unlike the plain counter.
            return new IntervalRuntimeValueEventCounter(interval);
        }

        /// <summary>
        /// 獲取間隔取樣
        /// </summary>
        /// <param name="counterResult"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public ISampleProvider GetIntervalSample(ICounterResult counterResult, TimeSpan interval)
        {
            // The cast succeeds because the interval counter derives from
            // RuntimeValueEventCounter.
            return new SampleResult<RuntimeValueEventCounter>(counterResult, (RuntimeValueEventCounter)CreateIntervalCounterProvider(interval));
        }

        /// <summary>
        /// 獲取提供者
        /// </summary>
        /// <param name="builderConfig"></param>
        /// <returns></returns>
        public IEnumerable<EventPipeProvider> GetProviders(Action<IEventPipeProviderBuilder>? builderConfig = null)
        {
            // The name must equal the entry in providerNames, or IsAcceptProvider would reject the
            // events this session produces; EventCounterIntervalSec of "1" asks the source to
            // publish counter values every second.
            var builder = new EventPipeProviderBuilder("CMS.RuntimeValue")
            {
                EventLevel = EventLevel.Informational,
                Arguments = new Dictionary<string, string>(1)
                {
                    ["EventCounterIntervalSec"] = "1"
                }
            };
            // Runs after the defaults are set, so a caller can override the level or replace the
            // arguments.
            builderConfig?.Invoke(builder);
            // As an iterator, the builder and the callback run only when the sequence is
            // enumerated, and it always yields exactly one provider.
            yield return builder.Build();
        }

        /// <summary>
        /// 獲取取樣
        /// </summary>
        /// <param name="counterResult">計數結果</param>
        /// <returns></returns>
        public ISampleProvider? GetSample(ICounterResult counterResult)
        {
            return new SampleResult<RuntimeValueEventCounter>(counterResult, (RuntimeValueEventCounter)CreateCounterProvider());
        }

        /// <summary>
        /// 是否接受該提供者
        /// </summary>
        /// <param name="name">提供者名稱</param>
        /// <returns></returns>
        public bool IsAcceptProvider(string name)
        {
            // Uses the set's default comparer, so matching is exact and case-sensitive.
            return providerNames.Contains(name);
        }
    }
}
