using Xunit;

// Windows Forms on Mono is not safe across threads (two forms opened by parallel tests crash the
// test host), and LogonInfo and the error file are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
