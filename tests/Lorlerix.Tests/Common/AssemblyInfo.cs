using Xunit;

// The libraries keep process-wide state (IXMETRA.Timer's table, the registry, the unit's fixed paths and ports):
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
