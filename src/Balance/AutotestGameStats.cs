/*
 * Accumulates balance results across a batch of simulated games. AutotestStatistic holds the
 * running totals and the per-game lists. AutotestStatisticCollector fills it, with one call to
 * Parse for each game that closed and one call to FailByDuration for each game stopped for running
 * too long. Parse appends to IsWin, Duration and PlayerDeathTime together, so the same index in
 * these lists refers to the same game, and GetAverageTime relies on that. Bot, weapon and
 * consumable figures are summed per key across games.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using Network.Client;
using ServerData;

namespace Balance
{
    public class AutotestStatistic
    {
        /// <summary>
        /// Counts games stopped for timeout. Such games add nothing to IsWin, so they count as
        /// neither a win nor a loss.
        /// </summary>
        public int Timeouted;
        public bool IsCoop;
        public List<bool> IsWin= new List<bool>();
        /// <summary>
        /// Keyed by the wave index a game ended on; each parsed game passes 1 for its key to
        /// Utils.AddValue.
        /// </summary>
        public Dictionary<int, int> Waves = new Dictionary<int, int>();
        /// <summary>
        /// One entry per parsed game: the fraction of the fight's bots killed by the main player
        /// and the companion together.
        /// </summary>
        public List<float> EnemyKillsCount = new List<float>();
        public Dictionary<string, int> BotsDamage = new Dictionary<string, int>();
        /// <summary>
        /// Per bot title, the number of games in which that bot killed the main player, not the
        /// number of kills.
        /// </summary>
        public Dictionary<string, int> PlayerKillsByBot = new Dictionary<string, int>();
        public List<float> Duration = new List<float>();
        public List<float> PlayerDeathTime = new List<float>();
        public Dictionary<int, int> MainPlayerWeaponDamage = new Dictionary<int, int>();
        public Dictionary<int, int> CompanionWeaponDamage = new Dictionary<int, int>();
        /// <summary>
        /// Per consumable id, one use count for each game where the item appears in UsedItems, so a
        /// list can be shorter than the number of games.
        /// </summary>
        public Dictionary<int, List<int>> UsedConsumables = new Dictionary<int, List<int>>();
        public Dictionary<int, int> UsedConsumablesTotal = new Dictionary<int, int>();
        /// <summary>
        /// Filled only for wins or when the player is undead, so its length can differ from IsWin.
        /// </summary>
        public List<float> HealthRemain = new List<float>(); 

        public int Wins
        {
            get
            {
                return IsWin.Count(isWin => isWin);
            }
        }

        public int Loses
        {
            get
            {
                return IsWin.Count(isWin => !isWin);
            }
        }

        /// <summary>
        /// Averages Duration over the games whose result equals isWin, matching indices across the
        /// parallel lists. Example: IsWin [true, false, true] with Duration [10, 30, 20] gives 15
        /// for true and 30 for false. When no game matches it returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public float GetAverageTime(bool isWin)
        {
            var totalDuration = 0f;
            var gamesCount = 0;
            for (var i = 0; i < IsWin.Count; i++)
            {
                if (IsWin[i] == isWin)
                {
                    gamesCount++;
                    totalDuration += Duration[i];
                }
            }
            if (gamesCount == 0)
                return 0;
            return totalDuration/gamesCount;
        }
    }
    
	public class AutotestStatisticCollector
	{
	    private AutotestStatistic _gameStatistics = new AutotestStatistic();
	    /// <summary>
	    /// Read once in the constructor from the local game for the chosen fight; it is the
	    /// denominator of the kill fraction.
	    /// </summary>
	    private int _totalBotsCount;
	    private bool _isPlayerUndead;

	    public AutotestStatisticCollector(ILocalGame localGame, int fightIndex, bool isPlayerUndead, bool isCoop)
		{
			_gameStatistics.IsCoop = isCoop;
			_isPlayerUndead = isPlayerUndead;
			_totalBotsCount = localGame.GetTotalBotsCount(fightIndex);
		}

		public AutotestStatistic GameStatistics
	    {
            get { return _gameStatistics;}
	    }

        /// <summary>
        /// Only increments the timeout counter; the game argument is not read.
        /// </summary>
        public void FailByDuration(Game game)
        {
            _gameStatistics.Timeouted++;
        }

		public void Parse(Game game)
		{
            // Human-type players in game order. The first is the main player, and in coop the
            // second is the companion; otherwise the companion is the first Ally.
            var players = game.Players.Where(player => player.Type == Player.PlayerType.Player).ToList();
            var companion = _gameStatistics.IsCoop ? players[1] : game.Players.Find(player => player.Type == Player.PlayerType.Ally);
            var mainPlayer = players[0];
            var mainPlayerStatistics = mainPlayer.GetStatistics();
            FillWeaponStatistic(mainPlayerStatistics, GameStatistics.MainPlayerWeaponDamage);
            FillWeaponStatistic(companion.GetStatistics(), GameStatistics.CompanionWeaponDamage);
            FillConsumablesStatistics(mainPlayerStatistics);
            var isWin = IsPlayerWinned(game);
            GameStatistics.IsWin.Add(isWin);
		    // Remaining health is recorded for wins, or for every game when the player is undead.
		    if (isWin || _isPlayerUndead)
		    {
		        GameStatistics.HealthRemain.Add(mainPlayer.NormalizedHealth);
		    }
		    var currentWaveIndex = game.WavesManager.CurrentWaveIndex;
		    Utils.AddValue(GameStatistics.Waves, currentWaveIndex, 1);
            GameStatistics.Duration.Add(game.Duration);
            GameStatistics.PlayerDeathTime.Add(mainPlayerStatistics.DeathTime);

            FillKillsStatistics(game, companion, mainPlayerStatistics, mainPlayer);
		}

	    /// <summary>
	    /// Records the kill fraction, then visits every player other than the main player and
	    /// companion, adding its damage and any kill of the main player under its bot title.
	    /// Casting to float before dividing keeps the fraction: 30 main kills plus 10 companion
	    /// kills against 50 bots give 0.8.
	    /// </summary>
	    private void FillKillsStatistics(Game game, Player companion, PlayerStatistics mainPlayerStatistics, Player mainPlayer)
	    {
	        var companionKillsCount = companion.GetStatistics().KillsCount;
	        var mainPlayerKillsCount = mainPlayerStatistics.KillsCount;
	        GameStatistics.EnemyKillsCount.Add((float)(companionKillsCount + mainPlayerKillsCount) / _totalBotsCount);
	        foreach (var player in game.Players)
	        {
	            var statistics = player.GetStatistics();
	            if (player == companion || player == mainPlayer)
	            {
	                continue;
	            }
                // Every remaining player is treated as a bot, and bots with the same title share
                // one entry.
                var title = (player as Network.AI.Bot).Description.StorageBot.Title;
                Utils.AddValue(GameStatistics.BotsDamage, title, statistics.TotalDamage);
	            if (statistics.KilledPlayers.ContainsKey(mainPlayer.Id))
	            {
                    Utils.AddValue(GameStatistics.PlayerKillsByBot, title, 1);
                }
	        }
	    }

	    /// <summary>
	    /// Each used item adds its per-game count to the item's list and the same count to the
	    /// running total.
	    /// </summary>
	    private void FillConsumablesStatistics(PlayerStatistics mainPlayerStatistics)
	    {
	        foreach (var pair in mainPlayerStatistics.UsedItems)
	        {
	            if (!GameStatistics.UsedConsumables.ContainsKey(pair.Key))
	            {
	                GameStatistics.UsedConsumables[pair.Key] = new List<int>();
	            }
	            GameStatistics.UsedConsumables[pair.Key].Add(pair.Value);
	            Utils.AddValue(GameStatistics.UsedConsumablesTotal, pair.Key, pair.Value);
	        }
	    }

	    private static void FillWeaponStatistic(PlayerStatistics playerStatistics, Dictionary<int, int> weaponDamage)
	    {
	        foreach (var damage in playerStatistics.ItemsDamage)
	        {
                Utils.AddValue(weaponDamage, damage.Key, damage.Value);
            }
        }

	    /// <summary>
	    /// A game is a win if any human-type player still has health above zero, so in coop one
	    /// survivor is enough.
	    /// </summary>
	    private bool IsPlayerWinned(Game game)
	    {
	        return game.Players.Any(player => player.Type == Player.PlayerType.Player && player.Health > 0);
	    }
	}
}
