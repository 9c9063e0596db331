/*
 * Checks that CommandsStreams delivers OnNext arguments only to subscribers of the same event name
 * and converts numbers to the subscriber's parameter types. It also checks that commands are held
 * while the channel is paused and that disposed subscribers, or subscribers made before
 * ResetChans, get nothing.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests.Core
{
    public class CommandsStreamsTests
    {
        enum Kind { None, Grenade }

        [Fact]
        public void CommandReachesItsSubscriberWithItsArguments()
        {
            // The channels are static, so each test resets them first and starts with no
            // subscribers left by other tests.
            CommandsStreams.ResetChans();
            string name = null;
            int count = 0;
            CommandsStreams.Main.Subscribe<string, int>("Test.Event", (n, c) => { name = n; count = c; });

            CommandsStreams.Main.OnNext("Test.Event", "unit", 3);
            CommandsStreams.Main.OnNext("Other.Event", "other", 9);

            Assert.Equal("unit", name);
            Assert.Equal(3, count);
        }

        [Fact]
        public void NumbersAreConvertedToTheSubscribersTypes()
        {
            CommandsStreams.ResetChans();
            var got = new List<object>();
            CommandsStreams.Main.Subscribe<float, Kind>("Test.Convert", (f, k) => { got.Add(f); got.Add(k); });

            // The ints 2 and 1 arrive as 2f and Kind.Grenade, the enum member whose value is 1.
            CommandsStreams.Main.OnNext("Test.Convert", 2, 1);

            Assert.Equal(new object[] { 2f, Kind.Grenade }, got);
        }

        [Fact]
        public void PausedCommandsWaitForUnpauseAndDisposedSubscribersGetNothing()
        {
            CommandsStreams.ResetChans();
            var got = new List<int>();
            var first = CommandsStreams.Network.Subscribe<int>("Test.Paused", got.Add);
            CommandsStreams.Network.Pause();
            CommandsStreams.Network.OnNext("Test.Paused", 1);
            Assert.Empty(got);

            // The held command is delivered during Unpause, before Unpause returns.
            CommandsStreams.Network.Unpause();
            Assert.Equal(new[] { 1 }, got);

            first.Dispose();
            CommandsStreams.Network.OnNext("Test.Paused", 2);
            Assert.Equal(new[] { 1 }, got);
        }

        [Fact]
        public void ResetDropsEarlierSubscribers()
        {
            CommandsStreams.ResetChans();
            var old = CommandsStreams.Main;
            int calls = 0;
            old.Subscribe("Test.Reset", () => calls++);

            // ResetChans replaces Main with a new object, and the new channel never calls a
            // subscription made on the old one.
            CommandsStreams.ResetChans();
            CommandsStreams.Main.OnNext("Test.Reset");

            Assert.NotSame(old, CommandsStreams.Main);
            Assert.Equal(0, calls);
        }
    }
}
