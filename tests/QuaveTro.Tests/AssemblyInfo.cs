using Xunit;

// The parts share fixed files (lock_config.json, sys.endpoint.json, the database): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
