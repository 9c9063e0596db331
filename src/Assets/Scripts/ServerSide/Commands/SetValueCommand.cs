/*
 * Builds a "setValue" command carrying a key, a value and an extra string. Exec is the sending
 * path: it caches the command locally first, removes that cached entry once the server reports
 * success, logs errors, and posts the command to the main stream under the auth server's send
 * handler. The AMF constructor rebuilds only the key and value from received data, defaulting each
 * to an empty string and leaving Extra null.
 */
using Network;
using ServerSide.Commands;
using System.Collections.Generic;

namespace Assets.Scripts.ServerSide.Commands
{
    public class SetValueCommand : GameCommandBase
        {
            public const string EVENT = "setValue";

            public SetValueCommand() :
            base("setValue")
            {
            }

            public SetValueCommand(string key, string value, string extra) :
                this()
            {
                Key = key;
                Value = value;
                Extra = extra;
            }

            public SetValueCommand(AmfData.CMixArray amf) : base("setValue")
            {
                Key = Common.JsonUtils.JsonGetString("key", amf.Dynamic, string.Empty);
                Value = Common.JsonUtils.JsonGetString("value", amf.Dynamic, string.Empty);
            }

            public override string CommandEvent => EVENT;

            [AmfProperty("key")]
            public string Key { get; private set; }

            [AmfProperty("value")]
            public string Value { get; private set; }

            [AmfProperty("extra")]
            public string Extra { get; private set; }

            public override bool CanSkipOnDoubleSending => false;

            public static void Exec(string key, string value, string extra = "")
            {
                var command = new SetValueCommand(key, value, extra);
                // The returned string identifies this cached entry, and the success callback
                // captures it so that exactly this entry is removed.
                string encoded = LocalCommandCache.Cache(command, false);

                command.OnSuccess = delegate (Dictionary<string, object> data)
                {
                    LocalCommandCache.RemoveCachedCommand(command.CommandEvent, encoded);
                };
                // The error path only logs, so a failed command stays in the local cache.
                command.OnError = UnityEngine.Debug.LogError;

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
        }
}
