// Stand-in for the outside library Diagnostics.Helpers (EventPipe counter consumers), which no package
// registry serves: the contracts the counter classes implement or take, and small working helpers.
using System.Diagnostics.Tracing;
using Microsoft.Diagnostics.NETCore.Client;
using Microsoft.Diagnostics.Tracing;

namespace Diagnostics.Helpers
{
    /// <summary>One reported value of a counter.</summary>
    public interface ICounterPayload
    {
        /// <summary>The trace event it came from, when read from a trace.</summary>
        TraceEvent? TraceEvent { get; }

        /// <summary>The in-process event it came from, when read by an EventListener.</summary>
        EventWrittenEventArgs? WrittenEventArgs { get; }

        /// <summary>The EventSource it came from, when in process.</summary>
        EventSource EventSource { get; }

        /// <summary>Name of the counter.</summary>
        string? Name { get; }

        /// <summary>Display name of the counter.</summary>
        string? DisplayName { get; }

        /// <summary>The value: the mean of a polling counter, the increment of an incrementing one.</summary>
        double Value { get; }

        /// <summary>Display unit of the counter.</summary>
        string? Unit { get; }
    }

    /// <summary>A counter payload made from an in-process "EventCounters" event.</summary>
    public class CounterPayload : ICounterPayload
    {
        /// <summary>Reads the counter's fields from the event's payload.</summary>
        public CounterPayload(EventWrittenEventArgs eventArgs)
        {
            WrittenEventArgs = eventArgs;
            EventSource = eventArgs.EventSource;
            var fields = (IDictionary<string, object>)eventArgs.Payload![0]!;
            Name = fields["Name"] as string;
            DisplayName = fields["DisplayName"] as string;
            Unit = fields["DisplayUnits"] as string;
            Value = Convert.ToDouble(fields.TryGetValue("Mean", out var mean) ? mean : fields["Increment"]);
        }

        /// <inheritdoc/>
        public TraceEvent? TraceEvent => null;

        /// <inheritdoc/>
        public EventWrittenEventArgs? WrittenEventArgs { get; }

        /// <inheritdoc/>
        public EventSource EventSource { get; }

        /// <inheritdoc/>
        public string? Name { get; }

        /// <inheritdoc/>
        public string? DisplayName { get; }

        /// <inheritdoc/>
        public double Value { get; }

        /// <inheritdoc/>
        public string? Unit { get; }
    }

    /// <summary>Takes counter payloads and says when it changed.</summary>
    public interface IEventCounterProvider
    {
        /// <summary>Raised when an accepted payload changed the counter.</summary>
        event EventHandler? Changed;

        /// <summary>Takes one payload.</summary>
        void Update(ICounterPayload payload);

        /// <summary>Writes the counter's values as a table.</summary>
        void WriteTo(TextWriter tw);
    }

    /// <summary>A counter of a provider's set of counters.</summary>
    public interface IEventCounter<T> : IEventCounterProvider where T : IEventCounter<T>
    {
        /// <summary>Completes on the first change that finds every counter reported.</summary>
        Task OnceAsync(CancellationToken token = default);
    }

    /// <summary>A source of counter payloads, such as a counter session.</summary>
    public interface ICounterResult
    {
        /// <summary>Raised for each payload received.</summary>
        event EventHandler<ICounterPayload>? PayloadReceived;
    }

    /// <summary>A counter fed from a counter result.</summary>
    public interface ISampleProvider : IDisposable
    {
        /// <summary>The counter.</summary>
        IEventCounterProvider Counter { get; }
    }

    /// <summary>Feeds every payload of a counter result to a counter until disposed.</summary>
    public sealed class SampleResult<T> : ISampleProvider where T : IEventCounterProvider
    {
        private readonly ICounterResult counterResult;

        /// <summary>Starts feeding <paramref name="counter"/>.</summary>
        public SampleResult(ICounterResult counterResult, T counter)
        {
            this.counterResult = counterResult;
            Counter = counter;
            counterResult.PayloadReceived += OnPayloadReceived;
        }

        /// <summary>The counter.</summary>
        public T Counter { get; }

        IEventCounterProvider ISampleProvider.Counter => Counter;

        private void OnPayloadReceived(object? sender, ICounterPayload payload) => Counter.Update(payload);

        /// <summary>Stops feeding the counter.</summary>
        public void Dispose() => counterResult.PayloadReceived -= OnPayloadReceived;
    }

    /// <summary>Makes the counter classes of a set of providers.</summary>
    public interface IEventSampleCreator
    {
        /// <summary>Names of the providers.</summary>
        IEnumerable<string> ProviderNames { get; }

        /// <summary>Whether interval counters can be made.</summary>
        bool SupportIntervalCounterProvider { get; }

        /// <summary>A new counter.</summary>
        IEventCounterProvider CreateCounterProvider();

        /// <summary>A new counter that raises Changed at most once an interval.</summary>
        IEventCounterProvider CreateIntervalCounterProvider(TimeSpan interval);

        /// <summary>A new interval counter fed from a counter result.</summary>
        ISampleProvider GetIntervalSample(ICounterResult counterResult, TimeSpan interval);

        /// <summary>The EventPipe providers to enable.</summary>
        IEnumerable<EventPipeProvider> GetProviders(Action<IEventPipeProviderBuilder>? builderConfig = null);

        /// <summary>A new counter fed from a counter result.</summary>
        ISampleProvider? GetSample(ICounterResult counterResult);

        /// <summary>Whether the provider is one of this creator's.</summary>
        bool IsAcceptProvider(string name);
    }

    /// <summary>Configures an EventPipe provider.</summary>
    public interface IEventPipeProviderBuilder
    {
        /// <summary>Level of the events.</summary>
        EventLevel EventLevel { get; set; }

        /// <summary>Keywords of the events.</summary>
        long Keywords { get; set; }

        /// <summary>Arguments of the provider, such as EventCounterIntervalSec.</summary>
        IDictionary<string, string>? Arguments { get; set; }

        /// <summary>The provider.</summary>
        EventPipeProvider Build();
    }

    /// <summary>Builds an <see cref="EventPipeProvider"/> of a name.</summary>
    public class EventPipeProviderBuilder(string name) : IEventPipeProviderBuilder
    {
        /// <inheritdoc/>
        public EventLevel EventLevel { get; set; } = EventLevel.Informational;

        /// <inheritdoc/>
        public long Keywords { get; set; } = -1;

        /// <inheritdoc/>
        public IDictionary<string, string>? Arguments { get; set; }

        /// <inheritdoc/>
        public EventPipeProvider Build() => new(name, EventLevel, Keywords, Arguments);
    }
}

namespace Diagnostics.Helpers.Annotations
{
    /// <summary>The EventPipe provider a counter class reads.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EventPipeProviderAttribute(string name, EventLevel level) : Attribute
    {
        /// <summary>Name of the provider.</summary>
        public string Name { get; } = name;

        /// <summary>Level of the events.</summary>
        public EventLevel Level { get; } = level;
    }

    /// <summary>How a counter class maps providers to counters.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CounterMappingAttribute : Attribute
    {
        /// <summary>Whether any of the providers is accepted.</summary>
        public bool ForAnysProviders { get; set; }

        /// <summary>The providers.</summary>
        public string[]? ForProviders { get; set; }

        /// <summary>Whether an interval counter is made.</summary>
        public bool WithInterval { get; set; }

        /// <summary>Whether a creator is made.</summary>
        public bool WithCreator { get; set; }

        /// <summary>Whether the creator has a singleton instance.</summary>
        public bool CreatorHasInstance { get; set; }
    }

    /// <summary>Marks the field that holds a counter's payload.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CounterItemAttribute(string name) : Attribute
    {
        /// <summary>Name of the counter.</summary>
        public string Name { get; } = name;
    }
}
