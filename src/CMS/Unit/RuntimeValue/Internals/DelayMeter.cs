/*
 * Keeps a meter with write and read delay histograms in milliseconds, and a shared map from trace
 * id to ActivityContext for activities still waiting to finish. Each ActivityContext starts a
 * background task when it is built; after its timeout that task removes the map entry under its
 * trace id and ends the activity with an error status. SetOk ends the activity with a
 * ReceivedChanged event instead, and the isDone flag lets only one of these two paths dispose it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;

namespace CMS.Unit.RuntimeValue.Internals;

internal static class DelayMeter
{
    /// <summary>
    /// Keyed by trace id; the timeout task of an ActivityContext removes its entry, so code that
    /// ends a context through SetOk is expected to remove its entry itself.
    /// </summary>
    internal static readonly ConcurrentDictionary<string, ActivityContext> writeSource = new();

    public const string MeterName = "CMS.RuntimeValue.Delay";
    /// <summary>
    /// The assembly version becomes the meter version, which is null when the assembly has no
    /// version.
    /// </summary>
    private static readonly Meter siotMeter = new(MeterName, typeof(DelayMeter).Assembly.GetName().Version?.ToString());
    public static readonly DelayInfo writeDelay
        = new(siotMeter, siotMeter.CreateHistogram<double>("write.delay", "ms"));

    public static readonly DelayInfo readDelay
        = new(siotMeter, siotMeter.CreateHistogram<double>("read.delay", "ms"));

    /// <summary>
    /// 活动上下文。
    /// </summary>
    internal class ActivityContext
    {
        private int isDone;
        private TimeSpan timeout;
        private string traceId;

        public ActivityContext(string traceId, Activity activity, TimeSpan timeout)
        {
            this.traceId = traceId;
            this.timeout = timeout;
            CurrentActivity = activity;
            // The context is passed as the task state, and the delegate reads its timeout and
            // trace id through that state.
            SelfKillTask = Task.Factory.StartNew(async state =>
             {
                 var ctx = (ActivityContext)state!;
                 await Task.Delay(ctx.timeout);
                 // The timeout path claims isDone only once it has removed the entry from
                 // writeSource; an entry a caller removed is left to that caller's SetOk. isDone
                 // ensures only one of timeout and SetOk ends the activity.
                 if (writeSource.TryRemove(ctx.traceId, out _)
                 && Interlocked.CompareExchange(ref ctx.isDone, 1, 0) == 0)
                 {
                     ctx.CurrentActivity.AddEvent(new ActivityEvent(
                         "Timeout",
                         default,
                         new ActivityTagsCollection([
                             new("timeout",ctx.timeout)
                         ])
                     ));
                     ctx.CurrentActivity.SetStatus(ActivityStatusCode.Error);
                     ctx.CurrentActivity.Dispose();
                 }
             }, this);
        }

        /// <summary>
        /// 当前活动。
        /// </summary>
        public Activity CurrentActivity { get; }

        /// <summary>
        /// 自动杀灭任务。
        /// </summary>
        public Task SelfKillTask { get; }

        /// <summary>
        /// 设置任务已完成。
        /// </summary>
        public void SetOk()
        {
            // CompareExchange returns the old value, so only the first caller to see 0 adds the
            // event and disposes; a later SetOk, or one after the timeout path won, does nothing.
            if (Interlocked.CompareExchange(ref isDone, 1, 0) == 0)
            {
                CurrentActivity.AddEvent(new ActivityEvent(
                    "ReceivedChanged"
                ));
                CurrentActivity.Dispose();
            }
        }
    }
}
