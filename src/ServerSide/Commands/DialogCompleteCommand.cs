/*
 * Reports a completed dialog with its id, a skipped flag and the showing time; the command can be
 * built from values or rebuilt from a CMixArray that uses the same keys it serializes.
 */
using AmfData;
using Assets.Scripts.Common;

namespace ServerSide.Commands
{
    public class DialogCompleteCommand : GameCommandBase
	{
	    public const string EVENT = "dialogComplete";
	    
        public DialogCompleteCommand(int dialogId, bool wasSkipped, float time) : base(EVENT)
        {
            DialogId = dialogId;
            ShowingTime = time;
            // The flag is sent as an integer: true becomes 1 and false becomes 0.
            WasSkipped = wasSkipped ? 1 : 0;
        }

        public DialogCompleteCommand(CMixArray amf) : base(EVENT)
        {
            // Reads the same keys that the properties are written under, so the array this command
            // serializes can be read back here.
            DialogId = JsonUtils.JsonGetInt("dialogId", amf.Dynamic);
            WasSkipped = JsonUtils.JsonGetInt("skipped", amf.Dynamic);
            ShowingTime = JsonUtils.JsonGetFloat("duration", amf.Dynamic);
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("dialogId")]
        public int DialogId { get; private set; }

        [AmfProperty("skipped")]
        public int WasSkipped { get; private set; }

        [AmfProperty("duration")]
        public float ShowingTime { get; private set; }
    }
}
