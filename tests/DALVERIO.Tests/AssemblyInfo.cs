using Xunit;

// The datasource stand-in keeps one process-wide session, as the native client does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
