/*
 * Starts a terror assault, sending the terror's id, its fight index and the cooldown given by the
 * caller.
 */
using ServerData;

namespace ServerSide.Commands
{
    public class InitateTerrorAssaultCommand : GameCommandBase
    {
        public const string EVENT = "terrorAssault";

        [AmfProperty("objectId")]
        public int ObjectId { get; private set; }

        [AmfProperty("fightIndex")]
        public int FightIndex { get; private set; }

		[AmfProperty("terrorsCooldown")]
		public int TerrorsCooldown { get; private set; }

        public InitateTerrorAssaultCommand(ILocalGame terror, int terrorsCooldown) : base(EVENT)
        {
			ObjectId = terror.GetId();
            // One above what GetCurrentFightIndex returns for the current user, numbered the same
            // way FinishFightCommand numbers terror fights.
            FightIndex = terror.GetCurrentFightIndex(UserInfo.GetUserInfo()) + 1;
			TerrorsCooldown = terrorsCooldown;
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
