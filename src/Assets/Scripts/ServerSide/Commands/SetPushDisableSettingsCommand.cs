/*
 * Builds a "setPushDisableSettings" command that carries one string key and one string value, sent
 * under the AMF names "key" and "value".
 */
using ServerSide.Commands;

namespace Assets.Scripts.ServerSide.Commands
{
    public class SetPushDisableSettingsCommand : GameCommandBase
    {
        public const string EVENT = "setPushDisableSettings";

        /// <summary>
        /// The base receives the same literal as EVENT, so the base event name and CommandEvent
        /// agree; key and value are stored as given, with no check for null or empty strings.
        /// </summary>
        public SetPushDisableSettingsCommand(string key, string value) : base("setPushDisableSettings")
        {
            Key = key;
            Value = value;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("key")]
        public string Key { get; private set; }

        [AmfProperty("value")]
        public string Value { get; private set; }
    }
}
