/*
 * Checks that commands serialize to AMF under their wire names, that a game command can be rebuilt
 * from its written map, and that a reactor keeps what it collected when it is upgraded. Each
 * command test writes through the Written helper and reads the result back as a map.
 */
using System;
using System.IO;
using AmfData;
using Assets.Scripts.ServerSide.Commands;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Xunit;

namespace Game.Tests.ServerSide
{
    public class CommandTests
    {
        /// <summary>
        /// Writes the command into a memory stream and parses the bytes back as an AMF3 mixed
        /// array. The cast throws if the top-level object is anything else.
        /// </summary>
        static CMixArray Written(CommandBase command)
        {
            using (var stream = new MemoryStream())
            {
                command.Write(stream);
                return (CMixArray) CAmf3Helper.GetObject(stream.ToArray());
            }
        }

        [Fact]
        public void AuthCommandWritesItsFieldsUnderTheirWireNames()
        {
            var command = new AuthCommand(12, "cid-1", "secret", "US", "en") { UniqId = 42 };

            var amf = Written(command);

            // "sq" joins the event name and UniqId with ";", so "auth" and 42 give "auth;42".
            Assert.Equal("auth;42", amf["sq"]);
            Assert.Equal("auth", amf["rc"]);
            Assert.Equal(12, amf["eid"]);
            Assert.Equal("cid-1", amf["cid"]);
            Assert.Equal("secret", amf["key"]);
            Assert.Equal("US", amf["country"]);
            Assert.Equal("en", amf["lang"]);
            // The key must be present with a null value, not just absent, since the count check
            // below includes it.
            Assert.True(amf.Dynamic.ContainsKey("reconnectUniqid"));
            Assert.Null(amf["reconnectUniqid"]);
            // Eight keys: sq, rc, eid, cid, key, country, lang and reconnectUniqid, so nothing
            // else is written.
            Assert.Equal(8, amf.Dynamic.Count);
        }

        [Fact]
        public void GameCommandAddsUniqidAndIsRebuiltFromItsCachedForm()
        {
            var command = new SetValueCommand("TUTORIAL", "done", "x") { UniqId = 5 };

            var amf = Written(command);

            Assert.Equal("setValue;5", amf["sq"]);
            Assert.Equal("setValue", amf["rc"]);
            // "uniqid" holds "N/A" even though UniqId is 5, while "sq" uses the 5.
            Assert.Equal("N/A", amf["uniqid"]);
            Assert.Equal("x", amf["extra"]);
            var rebuilt = (SetValueCommand) GameCommandBase.CreateWithAmf(SetValueCommand.EVENT, amf);
            Assert.Equal("TUTORIAL", rebuilt.Key);
            Assert.Equal("done", rebuilt.Value);
        }

        // The data's reactor upgraded after two hours at 10 an hour keeps the 20 it made, not what the next level's 20 an hour
        // would have made.
        [Fact]
        public void UpgradedReactorKeepsWhatItMadeAtItsOldRate()
        {
            // Clears the earlier tests' subscribers so that only the handlers below answer the
            // storage and time requests.
            CommandsStreams.ResetChans();
            var storage = new Storage();
            storage.AddFileText("buildings", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "templates", "buildings.json")));
            // The reactor gets its storage by publishing this event with a callback, and the
            // handler passes it the local Storage.
            CommandsStreams.Main.Subscribe<Action<Storage>>(global::Network.Server.EVENT_GET_STORAGE, answer => answer(storage));
            var timeManager = new TimeManager();
            timeManager.SetServerTime(1700000000);
            CommandsStreams.Main.Subscribe<Action<TimeManager>>(AuthServerBehaviour.EVENT_GET_TIME_MANAGER, answer => answer(timeManager));
            var reactor = new ReactorInfo();
            reactor.ContentId.OnNext(1);
            reactor.StartCollectTime.OnNext(timeManager.Now.AddHours(-2));

            reactor.ForceUpgrade(3);

            Assert.Equal(20, reactor.Collected.CurrentValue);
            Assert.Equal(2, reactor.Level.CurrentValue);
        }
    }
}
