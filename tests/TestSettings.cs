using Xunit;

// The engine's Log events, the prefs and the save folder are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
