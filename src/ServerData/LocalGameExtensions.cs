/*
 * Classifies local PvE games and counts their bots. The two base-defence checks split BaseDefence
 * games by the sign of BaseFightId after casting to BaseFight. GetTotalBotsCount sums the bot
 * counts across every wave of the battle that GetBattle returns.
 */
using ServerSide;

namespace ServerData
{
    public static class LocalGameExtensions
    {
        public static bool IsBaseDefenceTest(this ILocalGame game)
        {
            // A negative BaseFightId gives the test case here; zero and above give the real case.
            return game != null && game.GetPveType() == LocalGameType.BaseDefence && ((BaseFight)game).BaseFightId < 0;
        }

        public static bool IsBaseDefenceReal(this ILocalGame game)
        {
            return game != null && game.GetPveType() == LocalGameType.BaseDefence && ((BaseFight)game).BaseFightId >= 0;
        }

        public static int GetTotalBotsCount(this ILocalGame localGame, int currentFightIndex = -1)
        {
            Fight.Battle currentBattle = localGame.GetBattle(currentFightIndex);

            int totalBotsCount = 0;
            foreach (var wave in currentBattle.Waves)
            {
                foreach (var bot in wave.Bots)
                {
                    totalBotsCount += bot.Count;
                }
            }
            return totalBotsCount;
        }
    }
}
