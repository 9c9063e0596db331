using Xunit;

// The engine stand-in, CommandsStreams and the game's singletons are static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
