using Xunit;

// The tests share config.xml, the registry and fixed ports, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
