using Xunit;

// The product keeps its service locator, dispatcher and logger in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
