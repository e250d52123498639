/*
 * Throttles change notifications: each update only sets a flag, and a timer started at
 * construction checks that flag once per interval, clearing it and calling RaiseChanged when it
 * was set. Many updates within one interval therefore produce a single notification on the next
 * tick.
 */
using Diagnostics.Helpers;
using System;
using System.Threading;

namespace CMS.Unit.RuntimeValue.Internals
{
    /// <summary>
    /// RuntimeValue間隔事件計數器
    ///
    /// <para>https://github.com/dotnet/aspnetcore/blob/main/src/Servers/Kestrel/Transport.Sockets/src/Internal/SocketsEventSource.cs</para>
    /// </summary>
    internal class IntervalRuntimeValueEventCounter : RuntimeValueEventCounter, IDisposable
    {
        /// <summary>
        /// 是否變更
        /// </summary>
        private int isChanged;

        /// <summary>
        /// 計時器
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// RuntimeValue間隔事件計數器
        /// </summary>
        /// <param name="interval"></param>
        public IntervalRuntimeValueEventCounter(TimeSpan interval)
        {
            timer = new Timer(
                callback: OnTimerRaise,
                state: this,
                dueTime: TimeSpan.Zero,
                period: interval);
        }


        /// <summary>
        /// 當更新事件
        /// </summary>
        /// <param name="payload"></param>
        protected override void OnUpdated(ICounterPayload payload)
        {
            // Sets the flag only if it is clear, so three updates within one interval still leave
            // it at 1 and yield one RaiseChanged.
            Interlocked.CompareExchange(ref isChanged, 1, 0);
        }

        /// <summary>
        /// 當計時器結束事件
        /// </summary>
        /// <param name="state"></param>
        private void OnTimerRaise(object? state)
        {
            // Checks and clears the flag in one atomic step, so an update arriving right after the
            // clear sets it again and is reported on the next tick rather than lost.
            if (Interlocked.CompareExchange(ref isChanged, 0, 1) == 1)
            {
                RaiseChanged();
            }
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            // Stops future timer ticks, so pending updates after disposal are never reported.
            timer.Dispose();
        }
    }
}
