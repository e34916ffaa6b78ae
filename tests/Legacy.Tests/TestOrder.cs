// The drivers, applications and their stand-ins share one Mono process (HttpListener, current
// folder): the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
