/*
 * Builds the "audioMessageStat" request from a message id, a type string and a playback time;
 * CommandBase's reflection writes the three values under the snake_case keys named on the
 * properties.
 */
using ServerSide.Commands;

namespace Assets.Scripts.ServerSide.Commands
{
    public class AudioMessageStatCommand : GameCommandBase
    {
        public const string EVENT = "audioMessageStat";
        
        public AudioMessageStatCommand(string messageId, string type, float time) : base(EVENT)
        {
            MessageId = messageId;
            Type = type;
            // The float time parameter is stored as SoundTime and is sent under "sound_time".
            SoundTime = time;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("message_id")]
        public string MessageId { get; private set; }
        
        [AmfProperty("type")]
        public string Type { get; private set; }
        
        [AmfProperty("sound_time")]
        public float SoundTime { get; private set; }
    }
}
