// Stand-in for the outside library Diagnostics.Generator.Core, which no package registry serves: the
// attributes and enums a source generator reads. There is no generator here; the code it would write
// for this unit is written by hand.
namespace Diagnostics.Generator.Core
{
    /// <summary>Kinds of EventSource counter.</summary>
    public enum CounterTypes
    {
        PollingCounter,
        IncrementingPollingCounter,
    }
}

namespace Diagnostics.Generator.Core.Annotations
{
    using Diagnostics.Generator.Core;

    /// <summary>Level an activity event is logged at.</summary>
    public enum ActivityLevelType
    {
        None,
        Verbose,
        Debug,
        Warning,
    }

    /// <summary>Marks a class whose meter code is generated.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MeterGenerateAttribute : Attribute;

    /// <summary>Marks an EventSource whose accessors are generated.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EventSourceGenerateAttribute : Attribute
    {
        /// <summary>Whether a singleton instance is generated.</summary>
        public bool GenerateSingleton { get; set; }
    }

    /// <summary>Maps an EventSource's events to the methods of an activity class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MapToActivityAttribute(Type activityType) : Attribute
    {
        /// <summary>The activity class.</summary>
        public Type ActivityType { get; } = activityType;

        /// <summary>Whether the activity methods also log.</summary>
        public bool GenerateWithLog { get; set; }

        /// <summary>Whether the activity methods call the EventSource.</summary>
        public bool WithEventSourceCall { get; set; }
    }

    /// <summary>Marks the singleton instance of an EventSource.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class EventSourceAccesstorInstanceAttribute : Attribute;

    /// <summary>Marks a field as the value of an EventSource counter.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CounterAttribute(string name, CounterTypes type) : Attribute
    {
        /// <summary>Name of the counter.</summary>
        public string Name { get; } = name;

        /// <summary>Kind of counter.</summary>
        public CounterTypes Type { get; } = type;

        /// <summary>Display name of the counter.</summary>
        public string? DisplayName { get; set; }

        /// <summary>Rate time scale of an incrementing counter, in ms.</summary>
        public double DisplayRateTimeScaleMs { get; set; }
    }

    /// <summary>An activity tag an event sets, formatted from the event's arguments.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ActivityTagAttribute(string name, string format) : Attribute
    {
        /// <summary>Name of the tag.</summary>
        public string Name { get; } = name;

        /// <summary>Format of the value over the event's arguments.</summary>
        public string Format { get; } = format;
    }

    /// <summary>Keeps an event argument out of the activity.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ActivityIgnoreAttribute : Attribute;

    /// <summary>Maps an activity class's methods to the events of an EventSource.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityMapToEventSourceAttribute(Type eventSourceType) : Attribute
    {
        /// <summary>The EventSource.</summary>
        public Type EventSourceType { get; } = eventSourceType;

        /// <summary>Whether new events take ids after the highest.</summary>
        public bool AutoIncrementHighestId { get; set; }
    }

    /// <summary>Maps an activity method to the event of that id.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActivityMapToEventAttribute(int eventId) : Attribute
    {
        /// <summary>Id of the event.</summary>
        public int EventId { get; } = eventId;

        /// <summary>Names of the activity tags set with the event's tag formats.</summary>
        public string[]? ArgTagNames { get; set; }

        /// <summary>Arguments set as activity tags.</summary>
        public string[]? ArgTags { get; set; }

        /// <summary>Level the event is logged at.</summary>
        public ActivityLevelType ActivityToLevel { get; set; }

        /// <summary>The argument that holds the trace id.</summary>
        public string? TraceIdArgName { get; set; }
    }
}
