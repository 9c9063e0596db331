/*
 * Writes server commands to a stream, reads the AMF back as a CMixArray and checks each field's
 * wire name and value. It also checks that a game command can be rebuilt from its written form.
 */
using System.IO;
using AmfData;
using Assets.Scripts.ServerSide.Commands;
using ServerSide.Commands;
using Xunit;

namespace Game.Tests.ServerSide
{
    public class CommandTests
    {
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

            // sq joins the command name and UniqId with a semicolon, so "auth" and 42 give
            // "auth;42".
            Assert.Equal("auth;42", amf["sq"]);
            Assert.Equal("auth", amf["rc"]);
            Assert.Equal(12, amf["eid"]);
            Assert.Equal("cid-1", amf["cid"]);
            Assert.Equal("secret", amf["key"]);
            Assert.Equal("US", amf["country"]);
            Assert.Equal("en", amf["lang"]);
            Assert.True(amf.Dynamic.ContainsKey("reconnectUniqid"));
            Assert.Null(amf["reconnectUniqid"]);
            // The eight keys are sq, rc, eid, cid, key, country, lang and reconnectUniqid. The
            // last one is written even though it is null.
            Assert.Equal(8, amf.Dynamic.Count);
        }

        [Fact]
        public void GameCommandAddsUniqidAndIsRebuiltFromItsCachedForm()
        {
            var command = new SetValueCommand("TUTORIAL", "done", "x") { UniqId = 5 };

            var amf = Written(command);

            Assert.Equal("setValue;5", amf["sq"]);
            Assert.Equal("setValue", amf["rc"]);
            // The uniqid field holds "N/A", and the number 5 appears only in sq.
            Assert.Equal("N/A", amf["uniqid"]);
            Assert.Equal("x", amf["extra"]);
            var rebuilt = (SetValueCommand) GameCommandBase.CreateWithAmf(SetValueCommand.EVENT, amf);
            Assert.Equal("TUTORIAL", rebuilt.Key);
            Assert.Equal("done", rebuilt.Value);
        }
    }
}
