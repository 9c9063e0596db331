/*
 * Plain settable bundle of what an autotest run needs: game and companion info, the local game,
 * the fight index, and the undead and coop flags.
 */
using Network;
using ServerData;
using ServerSide.UserInfoComponents;

namespace Balance
{
	public class BalanceAutotestStartSettings
	{
		public GameInfo GameInfo { get; set; }
		public CompanionInfo CompanionInfo { get; set; }
		public ILocalGame LocalGame { get; set; }
		public int FightIndex { get; set; }
		public bool IsPlayerUndead { get; set; }
        public bool IsCoopMode { get; set; }
	}
}
