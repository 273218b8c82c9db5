using Xunit;

// The phone runs one app at a time: tests share the isolated store and the service, so they run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
