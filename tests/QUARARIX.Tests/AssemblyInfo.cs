// All tests share one running site; they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
