using Xunit;

// The simulated scanners are shared state
[assembly: CollectionBehavior(DisableTestParallelization = true)]
