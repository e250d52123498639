/*
 * Publishes runtime-value tracing through .NET EventSource under the name CMS.RuntimeValue,
 * reached through the single static Instance, and exposes nine numeric values as EventCounters.
 * Each event method passes its arguments to WriteEvent under the ID from its Event attribute. The
 * IDs fall into three groups: change processing (1–10, 98, 99), inner read/write (301–310) and
 * expression evaluation (320–328), each with keywords and tags that listeners can filter on. The
 * counter values live in plain long fields that callers raise or reset through the Increment and
 * Set methods using Interlocked operations, and BeginProcessChangeData raises the two received
 * fields itself. The counter objects that read those fields are built only when a listener sends
 * an Enable command, so anything added earlier shows up on the first poll.
 */
#pragma warning disable
using System;
using System.Diagnostics.Tracing;
using System.Threading;
namespace CMS.Unit.RuntimeValue.Internals
{
    /// <summary>
    /// 运行时数据的事件源实现
    /// </summary>
    [EventSource(Name = EventName)]
    [Diagnostics.Generator.Core.Annotations.EventSourceGenerateAttribute(GenerateSingleton =true)]
    [Diagnostics.Generator.Core.Annotations.MapToActivityAttribute(typeof(RuntimeValueActivitySource),GenerateWithLog =true,WithEventSourceCall =true)]
    internal class RuntimeValueEventSource :EventSource
    {
        /// <summary>
        /// 事件名称
        /// </summary>
        public const string EventName = "CMS.RuntimeValue";
        /// <summary>
        /// 单件实例
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.EventSourceAccesstorInstance]
        public static readonly RuntimeValueEventSource Instance = new RuntimeValueEventSource();

        /// <summary>
        /// 会生成IncrementTotalSend及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-changed-total", Diagnostics.Generator.Core.CounterTypes.PollingCounter, DisplayName = "Total received")]
        private long totalSend;

        /// <summary>
        /// 会生成IncrementIncSend及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-changed-pre", Diagnostics.Generator.Core.CounterTypes.IncrementingPollingCounter, DisplayName = "Received", DisplayRateTimeScaleMs = 1000)]
        private long incSend;

        /// <summary>
        /// 会生成IncrementTotalWrite及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-write-total", Diagnostics.Generator.Core.CounterTypes.PollingCounter, DisplayName = "Total write")]
        private long totalWrite;

        /// <summary>
        /// 会生成IncrementIncWrite及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-write-pre", Diagnostics.Generator.Core.CounterTypes.IncrementingPollingCounter, DisplayName = "Write", DisplayRateTimeScaleMs = 1000)]
        private long incWrite;

        /// <summary>
        /// 会生成IncrementTotalRead及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-read-total", Diagnostics.Generator.Core.CounterTypes.PollingCounter, DisplayName = "Total read")]
        private long totalRead;

        /// <summary>
        /// 会生成IncrementIncRead及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-read-pre", Diagnostics.Generator.Core.CounterTypes.IncrementingPollingCounter, DisplayName = "Read", DisplayRateTimeScaleMs = 1000)]
        private long incRead;

        /// <summary>
        /// 会生成IncrementTotalWriteFail及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-write-fail", Diagnostics.Generator.Core.CounterTypes.PollingCounter, DisplayName = "Total write fail")]
        private long totalWriteFail;

        /// <summary>
        /// 会生成IncrementTotalReadFail及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-read-fail", Diagnostics.Generator.Core.CounterTypes.PollingCounter, DisplayName = "Total read fail")]
        private long totalReadFail;

        /// <summary>
        /// 会生成IncrementTotalReadExFail及其调用代码
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.Counter("runtime-value-read-ex-fail", Diagnostics.Generator.Core.CounterTypes.PollingCounter, DisplayName = "Total read ex fail")]
        private long totalReadExFail;

        /// <summary>
        /// Counter objects that poll the long fields above. They stay null until OnEventCommand
        /// receives its first Enable command, and each reads its field through Interlocked.Read so
        /// a 64-bit value is never seen half-written.
        /// </summary>
        private PollingCounter totalSendCounter;
        /// <summary>
        /// Incrementing counters report how much their field grew between two polls rather than the
        /// field's current value.
        /// </summary>
        private IncrementingPollingCounter incSendCounter;
        private PollingCounter totalWriteCounter;
        private IncrementingPollingCounter incWriteCounter;
        private PollingCounter totalReadCounter;
        private IncrementingPollingCounter incReadCounter;
        private PollingCounter totalWriteFailCounter;
        private PollingCounter totalReadFailCounter;
        PollingCounter totalReadExFailCounter;

        /// <summary>
        /// 运行时数据源的事件分类
        /// </summary>
        public class Keywords
        {
            /// <summary>
            /// 事件类别，数据
            /// </summary>
            public const EventKeywords Changed = (EventKeywords)1;
            /// <summary>
            /// 事件类别，读取
            /// </summary>
            public const EventKeywords Read = (EventKeywords)2;
            /// <summary>
            /// 事件类别，修改
            /// </summary>
            public const EventKeywords Write = (EventKeywords)4;
        }

        /// <summary>
        /// 事件子类别
        /// </summary>
        public class Tags
        {
            /// <summary>
            /// PLC的通讯交互
            /// </summary>
            public const EventTags IO = (EventTags)1;
            /// <summary>
            /// 运行时内部交互
            /// </summary>
            public const EventTags Inner = (EventTags)2;
            /// <summary>
            /// 值表达式交互
            /// </summary>
            public const EventTags Expression = (EventTags)4;

            /// <summary>
            /// IO值映射
            /// </summary>
            public const EventTags IOMapping = (EventTags)8;
        }

        #region Change
        /// <summary>
        /// Only this event puts traceId into an activity tag ("{0}" is its first parameter); every
        /// other event method here marks its traceId parameter ActivityIgnore.
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.ActivityTag("traceId", "{0}")]
        [Event(1, Keywords = Keywords.Changed, Level = EventLevel.Informational)]
        public void BeginProcessChangeData(string traceId)
        {
            // The ID passed to WriteEvent must match the Event attribute's ID, and the arguments
            // must follow the parameter order, because EventSource builds its manifest from the
            // attribute and the method signature; changing one without the other breaks the event
            // for listeners.
            WriteEvent(1, traceId);
            // The counters are raised after WriteEvent whether or not a listener is enabled, so
            // the received totals count every call to this method, not only traced ones.
            OnBeginProcessChangeData(traceId);
        }
        /// <summary>
        /// Warning-level events in the Changed group are 2, 3, 8, 9 and 10, with 7 and 98 at Error;
        /// a listener enabled at Warning gets those but not the Informational begin and end
        /// markers.
        /// </summary>
        [Event(2, Keywords = Keywords.Changed, Level = EventLevel.Warning)]
        public void ProcessChangeDunplicateTraceId(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId
            )
        {
            // A single string payload uses the typed WriteEvent(int, string) overload, with no
            // object array or boxing.
            WriteEvent(2, traceId);
        }
        [Event(3, Keywords = Keywords.Changed, Level = EventLevel.Warning)]
        public void ProcessChangeRequestCancel(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId
            )
        {
            WriteEvent(3, traceId);
        }
        [Event(4, Keywords = Keywords.Changed, Level = EventLevel.Informational)]
        public void ProcessChangeRequestDechannel(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId
            )
        {
            WriteEvent(4, traceId);
        }
        /// <summary>
        /// Six payload values, of which tagId, type and quality are ints; the event gives no
        /// meaning to the type and quality numbers, so they are whatever the caller passes.
        /// </summary>
        [Event(5, Keywords = Keywords.Changed, Level = EventLevel.Informational)]
        public void ProcessChangeRequestBeginConvertTag(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            int tagId,
            string tagName,
            int type,
            string from,
            int quality
            )
        {
            // No typed overload takes this argument list, so the call goes through WriteEvent(int,
            // params object[]), which allocates an array and boxes the ints on each call; events
            // 6, 9, 306, 307, 308, 309, 321 and 322 take the same route.
            WriteEvent(5, traceId, tagId, tagName, type, from, quality);
        }
        [Event(6, Keywords = Keywords.Changed, Level = EventLevel.Informational)]
        public void ProcessChangeRequestReceivedReadonlyTag(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            int tagId,
            string tagName
            )
        {
            WriteEvent(6, traceId, tagId, tagName);
        }
        /// <summary>
        /// Error level, unlike the Warning-level tag failures 8 and 9, so a listener enabled at
        /// Error sees only this and event 98 from the change group.
        /// </summary>
        [Event(7, Keywords = Keywords.Changed, Level = EventLevel.Error)]
        public void ProcessChangeRequestConvertAnyFail(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            string exception
            )
        {
            // The exception arrives already turned into a string, so the stack trace or message
            // text depends entirely on how the caller formats it.
            WriteEvent(7, traceId, exception);
        }
        [Event(8, Keywords = Keywords.Changed, Level = EventLevel.Warning)]
        public void ProcessChangeRequestTagNotFound(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            string tagName
            )
        {
            WriteEvent(8, traceId, tagName);
        }
        [Event(9, Keywords = Keywords.Changed, Level = EventLevel.Warning)]
        public void ProcessChangeRequestTagToClrFail(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            int tagId, string tagName, string exception)
        {
            WriteEvent(9, traceId, tagId, tagName, exception);
        }
        /// <summary>
        /// gotResultCount is written through the typed WriteEvent(int, string, int) overload.
        /// </summary>
        [Event(10, Keywords = Keywords.Changed, Level = EventLevel.Warning)]
        public void ProcessChangeRequestEndProcessed(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            int gotResultCount)
        {
            WriteEvent(10, traceId, gotResultCount);
        }
        /// <summary>
        /// Events 98 and 99 carry the same Changed keyword as events 1–10, so a listener filtering
        /// on Changed can follow one request from event 1 through 99 by its shared traceId.
        /// </summary>
        [Event(98, Keywords = Keywords.Changed, Level = EventLevel.Error)]
        public void ProcessChangeDataError(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            string exception)
        {
            WriteEvent(98, traceId, exception);
        }

        /// <summary>
        /// Ending a request touches no counter; only event 1 counts received requests.
        /// </summary>
        [Event(99, Keywords = Keywords.Changed, Level = EventLevel.Informational)]
        public void EndProcessChangeData(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(99, traceId);
        }
        #endregion
        #region Inner
        /// <summary>
        /// The placeholder {1} points by position at tagJson, so the activity tag takes its value
        /// from that parameter even though the parameter itself is marked ActivityIgnore.
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.ActivityTag("variables", "{1}")]
        [Event(301, Keywords = Keywords.Write, Level = EventLevel.Informational, Tags = Tags.IO)]
        public void PreparedVariables(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string tagJson)
        {
            // Events 301 and 302 are tagged IO; the rest of this group is tagged Inner. All of
            // them sit under the Write keyword except 310.
            WriteEvent(301, traceId, tagJson);
        }
        [Event(302, Keywords = Keywords.Write, Level = EventLevel.Warning, Tags = Tags.IO)]
        public void VariableWasNothing(
           [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(302, traceId);
        }
        /// <summary>
        /// Events 303, 304 and 305 share one traceId. When callers log them in that order, the gaps
        /// between them in a trace show how long the lock was awaited and held.
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.ActivityTag("variables", "{1}")]
        [Event(303, Keywords = Keywords.Write, Level = EventLevel.Informational, Tags = Tags.Inner)]
        public void StartGetLock(
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
            [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string tagJson)
        {
            WriteEvent(303, traceId, tagJson);
        }
        [Event(304, Keywords = Keywords.Write, Level = EventLevel.Informational, Tags = Tags.Inner)]
        public void GotLock(
           [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(304, traceId);
        }
        [Event(305, Keywords = Keywords.Write, Level = EventLevel.Informational, Tags = Tags.Inner)]
        public void ReleasedLock(
           [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(305, traceId);
        }
        /// <summary>
        /// mode is an enum from Framework.Variable.VariableConfig; EventSource writes enum payloads
        /// as their underlying integer value, not the member name.
        /// </summary>
        [Event(306, Keywords = Keywords.Write, Level = EventLevel.Warning, Tags = Tags.Inner)]
        public void InnerVairableNotFoundOrReadWriteonly(
           [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId, string tagName, Framework.Variable.VariableConfig.ReadWriteMode mode)
        {
            WriteEvent(306, traceId, tagName, mode);
        }

        /// <summary>
        /// oldValue and newValue are already strings, so how a value looks in the trace is decided
        /// by the caller.
        /// </summary>
        [Event(307, Keywords = Keywords.Write, Level = EventLevel.Informational, Tags = Tags.Inner)]
        public void InnerSetValue(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId, int id, string name, string oldValue, string newValue)
        {
            WriteEvent(307, traceId, id, name, oldValue, newValue);
        }
        /// <summary>
        /// Carries the same fields as InnerSetValue plus the exception text, so a failed set can be
        /// matched with the values it tried to write.
        /// </summary>
        [Event(308, Keywords = Keywords.Write, Level = EventLevel.Warning, Tags = Tags.Inner)]
        public void InnerSetValueFail(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId, int id, string name, string oldValue, string newValue, string exception)
        {
            WriteEvent(308, traceId, id, name, oldValue, newValue, exception);
        }
        /// <summary>
        /// By position, {1} is succeed, {2} is total and {3} is result, so a run where 3 of 5 sets
        /// succeed is tagged as the result followed by "(3/5)".
        /// </summary>
        [Diagnostics.Generator.Core.Annotations.ActivityTag("result", "{3}({1}/{2})")]
        [Event(309, Keywords = Keywords.Write, Level = EventLevel.Informational, Tags = Tags.Inner)]
        public void InnerSetValueComplated(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId, int succeed, int total,
          Models.ReadWriteCodeResult result)
        {
            WriteEvent(309, traceId, succeed, total, result);
        }
        /// <summary>
        /// Read | Write is 3, so this event reaches a listener that enabled either keyword alone.
        /// </summary>
        [Event(310, Keywords = Keywords.Read | Keywords.Write, Level = EventLevel.Informational, Tags = Tags.Inner)]
        public void InnerAsSystem(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(310, traceId);
        }
        #endregion
        #region Expression
        /// <summary>
        /// Every expression event uses the Read keyword, including ExpressionWrite (324), so a
        /// listener enabled only for Write sees none of this group.
        /// </summary>
        [Event(320, Keywords = Keywords.Read, Level = EventLevel.Informational, Tags = Tags.Expression)]
        public void ExpressionSetVariable(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string name,
          string value
            )
        {
            WriteEvent(320, traceId, name, value);
        }
        /// <summary>
        /// Events 321, 323 and 324 are warnings; the other expression events are Informational and
        /// drop out when a listener asks for Warning or above.
        /// </summary>
        [Event(321, Keywords = Keywords.Read, Level = EventLevel.Warning, Tags = Tags.Expression)]
        public void ExpressionEvalFail(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string tagName, string expression, string exception
            )
        {
            WriteEvent(321, traceId, tagName, expression, exception);
        }
        /// <summary>
        /// result is passed as a string, so any typed value from the evaluation is already
        /// formatted by the caller.
        /// </summary>
        [Event(322, Keywords = Keywords.Read, Level = EventLevel.Informational, Tags = Tags.Expression)]
        public void ExpressionEvalSucceed(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string tagName, string expression, string result
            )
        {
            WriteEvent(322, traceId, tagName, expression, result);
        }
        [Event(323, Keywords = Keywords.Read, Level = EventLevel.Warning, Tags = Tags.Expression)]
        public void ExpressionNotFound(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string tagName)
        {
            WriteEvent(323, traceId, tagName);
        }
        /// <summary>
        /// Logged at Warning although it lives under Read, so it shows up even for listeners that
        /// filter out informational expression traffic.
        /// </summary>
        [Event(324, Keywords = Keywords.Read, Level = EventLevel.Warning, Tags = Tags.Expression)]
        public void ExpressionWrite(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string tagJson)
        {
            WriteEvent(324, traceId, tagJson);
        }
        [Event(325, Keywords = Keywords.Read, Level = EventLevel.Informational, Tags = Tags.Expression)]
        public void ExpressionReceivedTagChanged(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string tagJson)
        {
            WriteEvent(325, traceId, tagJson);
        }
        /// <summary>
        /// Takes only the traceId, so the trace records that a received change was skipped but not
        /// which tag or why.
        /// </summary>
        [Event(326, Keywords = Keywords.Read, Level = EventLevel.Informational, Tags = Tags.Expression)]
        public void ExpressionReceivedSkip(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(326, traceId);
        }
        /// <summary>
        /// names is a single string, so a set of variable names has to be joined by the caller
        /// before logging.
        /// </summary>
        [Event(327, Keywords = Keywords.Read, Level = EventLevel.Informational, Tags = Tags.Expression)]
        public void ExpressionReceivedStartCalcValue(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId,
          string names)
        {
            WriteEvent(327, traceId, names);
        }
        /// <summary>
        /// Marks the end of the calculation started by event 327 under the same traceId; nothing
        /// links the two except that shared value.
        /// </summary>
        [Event(328, Keywords = Keywords.Read, Level = EventLevel.Informational, Tags = Tags.Expression)]
        public void ExpressionReceivedCalcComplated(
          [Diagnostics.Generator.Core.Annotations.ActivityIgnore] string traceId)
        {
            WriteEvent(328, traceId);
        }
        #endregion

        /// <summary>
        /// NonEvent keeps this helper out of the event manifest; it is called only from
        /// BeginProcessChangeData and raises both received values by one.
        /// </summary>
        [NonEvent]
        private void OnBeginProcessChangeData(string traceId)
        {
            IncrementTotalSend();
            IncrementIncSend();
        }
        /// <summary>
        /// Public methods without NonEvent would be taken as events by EventSource, which is why
        /// every Increment and Set helper carries the attribute.
        /// </summary>
        [NonEvent]
        public void IncrementTotalSend(long inc = 1)
        {
            // An increment of 1 uses Interlocked.Increment, while any other value uses Add, so a
            // negative inc lowers the total. For example, inc = 5 on 10 gives 15, and Add wraps
            // silently on overflow.
            if (inc == 1) Interlocked.Increment(ref totalSend);
            else Interlocked.Add(ref totalSend, inc);
        }
        /// <summary>
        /// Replaces the value atomically; the default of 0 resets the total the PollingCounter will
        /// report on its next poll.
        /// </summary>
        [NonEvent]
        public void SetTotalSend(long value = 0)
        {
            Interlocked.Exchange(ref totalSend, value);
        }
        /// <summary>
        /// Feeds the incrementing counter. Calls between two polls add up, so three calls with inc
        /// = 1 show as 3 for that interval.
        /// </summary>
        [NonEvent]
        public void IncrementIncSend(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref incSend);
            else Interlocked.Add(ref incSend, inc);
        }
        [NonEvent]
        public void SetIncSend(long value = 0)
        {
            // The incrementing counter reports the difference from its last poll, so resetting
            // from 130 to 0 makes the next reported change -130.
            Interlocked.Exchange(ref incSend, value);
        }
        /// <summary>
        /// The write pair follows the same pattern as the received pair: a running total plus a
        /// field for the per-interval count.
        /// </summary>
        [NonEvent]
        public void IncrementTotalWrite(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref totalWrite);
            else Interlocked.Add(ref totalWrite, inc);
        }
        [NonEvent]
        public void SetTotalWrite(long value = 0)
        {
            Interlocked.Exchange(ref totalWrite, value);
        }
        [NonEvent]
        public void IncrementIncWrite(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref incWrite);
            else Interlocked.Add(ref incWrite, inc);
        }
        [NonEvent]
        public void SetIncWrite(long value = 0)
        {
            Interlocked.Exchange(ref incWrite, value);
        }
        /// <summary>
        /// The read pair follows the same pattern, with totalRead for the lifetime count and
        /// incRead for the per-second view.
        /// </summary>
        [NonEvent]
        public void IncrementTotalRead(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref totalRead);
            else Interlocked.Add(ref totalRead, inc);
        }
        [NonEvent]
        public void SetTotalRead(long value = 0)
        {
            Interlocked.Exchange(ref totalRead, value);
        }
        [NonEvent]
        public void IncrementIncRead(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref incRead);
            else Interlocked.Add(ref incRead, inc);
        }
        [NonEvent]
        public void SetIncRead(long value = 0)
        {
            Interlocked.Exchange(ref incRead, value);
        }
        /// <summary>
        /// The three fail values have only total counters and no incrementing partner, so tools
        /// show their running sums but no per-second rate.
        /// </summary>
        [NonEvent]
        public void IncrementTotalWriteFail(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref totalWriteFail);
            else Interlocked.Add(ref totalWriteFail, inc);
        }
        [NonEvent]
        public void SetTotalWriteFail(long value = 0)
        {
            Interlocked.Exchange(ref totalWriteFail, value);
        }
        [NonEvent]
        public void IncrementTotalReadFail(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref totalReadFail);
            else Interlocked.Add(ref totalReadFail, inc);
        }
        [NonEvent]
        public void SetTotalReadFail(long value = 0)
        {
            Interlocked.Exchange(ref totalReadFail, value);
        }
        /// <summary>
        /// The read ex fail count is kept separately from the read fail count, and callers choose
        /// which of the two to raise.
        /// </summary>
        [NonEvent]
        public void IncrementTotalReadExFail(long inc = 1)
        {
            if (inc == 1) Interlocked.Increment(ref totalReadExFail);
            else Interlocked.Add(ref totalReadExFail, inc);
        }
        [NonEvent]
        public void SetTotalReadExFail(long value = 0)
        {
            Interlocked.Exchange(ref totalReadExFail, value);
        }

        /// <summary>
        /// Runs whenever a listener enables, disables or updates the source. Only Enable builds
        /// counters; Disable and other commands leave existing counters in place.
        /// </summary>
        protected override void OnEventCommand(EventCommandEventArgs command)
        {
            if (command.Command == EventCommand.Enable)
            {
                // Each null check stops a repeated Enable, such as a second listener session, from
                // building another counter with the same name; the lambda rereads the field
                // atomically on every poll.
                if (totalSendCounter == null) 
                    totalSendCounter = new PollingCounter("runtime-value-changed-total", this, () =>  Interlocked.Read(ref totalSend))
                    {
                        DisplayName = "Total received",
                        DisplayUnits = string.Empty
                    };

                // With a DisplayRateTimeScale of one second, tools show the difference between
                // polls as a per-second rate. For example, incSend going from 100 to 130 over a
                // one-second interval shows as 30.
                if (incSendCounter == null)
                    incSendCounter = new IncrementingPollingCounter("runtime-value-changed-pre", this, () => Interlocked.Read(ref incSend))
                    {
                        DisplayName = "Received",
                        DisplayUnits = string.Empty,
                        DisplayRateTimeScale = TimeSpan.FromMilliseconds(1000)
                    };

                // Counter names and display names repeat the strings from the Counter attributes
                // on the fields, so renaming one means changing both places.
                if (totalWriteCounter == null)
                    totalWriteCounter = new PollingCounter("runtime-value-write-total", this, () => Interlocked.Read(ref totalWrite))
                    {
                        DisplayName = "Total write",
                        DisplayUnits = string.Empty
                    };

                if (incWriteCounter == null)
                    incWriteCounter = new IncrementingPollingCounter("runtime-value-write-pre", this, () => Interlocked.Read(ref incWrite))
                    {
                        DisplayName = "Write",
                        DisplayUnits = string.Empty,
                        DisplayRateTimeScale = TimeSpan.FromMilliseconds(1000)
                    };

                // The read total follows the same pattern as the send and write totals above.
                if (totalReadCounter == null)
                    totalReadCounter = new PollingCounter("runtime-value-read-total", this, () => Interlocked.Read(ref totalRead))
                    {
                        DisplayName = "Total read",
                        DisplayUnits = string.Empty
                    };

                if(incReadCounter==null)
                    incReadCounter = new IncrementingPollingCounter("runtime-value-read-pre", this, () => Interlocked.Read(ref incRead))
                    {
                        DisplayName = "Read",
                        DisplayUnits = string.Empty,
                        DisplayRateTimeScale = TimeSpan.FromMilliseconds(1000)
                    };

                // The fail counters are polling counters, so they show the field's current value
                // rather than a rate.
                if(totalWriteFailCounter==null)
                    totalWriteFailCounter = new PollingCounter("runtime-value-write-fail", this, () => Interlocked.Read(ref totalWriteFail))
                    {
                        DisplayName = "Total write fail",
                        DisplayUnits = string.Empty
                    };

                if (totalReadFailCounter == null)
                    totalReadFailCounter = new PollingCounter("runtime-value-read-fail", this, () => Interlocked.Read(ref totalReadFail))
                    {
                        DisplayName = "Total read fail",
                        DisplayUnits = string.Empty
                    };

                // The last of the nine counters. Once all are built, later Enable commands change
                // nothing here.
                if(totalReadExFailCounter==null)
                    totalReadExFailCounter = new PollingCounter("runtime-value-read-ex-fail", this, () => Interlocked.Read(ref totalReadExFail))
                    {
                        DisplayName = "Total read ex fail",
                        DisplayUnits = string.Empty
                    };
            }
        }
    }
}
#pragma warning restore
