/*
 * Picks the leader unit among the bots of every wave in the current fight: the highest
 * MinLeadershipForAssault, with ties broken by the highest Order. User info is read once, in the
 * static constructor.
 */
using System.Linq;
using ServerData;
using ServerSide;

namespace UI.Screens.FightPrepare.Transition
{
    public static class BotsHelper
    {
        private static readonly UserInfo _userInfo;

        static BotsHelper()
        {
            _userInfo = UserInfo.GetUserInfo();
        }

        public static Units GetLeader(ILocalGame game)
        {
            var waves = game.GetBattle(game.GetCurrentFightIndex(_userInfo)).Waves;
            var bots = waves.SelectMany(w => w.Bots).ToArray();
            var leaders =
                from bot in bots
                orderby bot.Bot.Unit.MinLeadershipForAssault descending, bot.Bot.Unit.Order descending
                select bot;
            // With no bots in any wave, First throws.
            return leaders.First().Bot.Unit;
        }
    }
}
