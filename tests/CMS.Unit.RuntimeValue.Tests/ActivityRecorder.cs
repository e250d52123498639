/*
 * Collects every activity stopped by an ActivitySource whose name starts with CMS.RuntimeValue,
 * from construction until Dispose. Tests can then inspect the operation names, tags and events of
 * the calls they made.
 */
using System.Diagnostics;

namespace CMS.Unit.RuntimeValue.Tests;

/// <summary>Records the activities of the CMS.RuntimeValue sources that stop while it lives.</summary>
internal sealed class ActivityRecorder : IDisposable
{
    private readonly ActivityListener listener;

    public ActivityRecorder()
    {
        // Sampling as AllDataAndRecorded makes the sources create and fill activities even with no
        // other listener. The lock guards Stopped because activities can stop on other threads.
        listener = new ActivityListener
        {
            ShouldListenTo = source => source.Name.StartsWith("CMS.RuntimeValue"),
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            ActivityStopped = activity => { lock (Stopped) Stopped.Add(activity); },
        };
        ActivitySource.AddActivityListener(listener);
    }

    public List<Activity> Stopped { get; } = [];

    public void Dispose() => listener.Dispose();
}
