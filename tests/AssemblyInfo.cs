using Xunit;

// TradingData's state and the data access singletons are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
