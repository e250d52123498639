// The unit reports through process-wide diagnostics (EventSource, meter, activity sources), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
