/*
 * Builds the "debugApplyBonus" request, carrying one bonus id that CommandBase serializes under
 * "bonusId" along with the inherited "rc" and "sq" keys.
 */
using ServerSide.Commands;

namespace Assets.Scripts.ServerSide.Commands
{
    public class AddBonusCommand : GameCommandBase
    {
        public AddBonusCommand(int bonusId) : base(EVENT)
        {
            BonusId = bonusId;
        }

        public override string CommandEvent => EVENT;
        public const string EVENT = "debugApplyBonus";

        [AmfProperty("bonusId")]
        public int BonusId { get; private set; }
    }
}
