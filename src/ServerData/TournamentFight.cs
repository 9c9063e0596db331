/*
 * Stands in as the local game for tournament PvE fights and returns neutral values for almost
 * every query: no battle, fight, scene or fraction, multipliers of 1, zero psi limits, id 0 and an
 * empty title. Only the fight index, the fight id and the console flag carry state.
 */
using System;
using Network;
using ServerSide;

namespace ServerData {
  /// <summary>Для реализации PvE боёв на турнире</summary>
  public class TournamentFight: ILocalGame {
    /// <summary>
    /// Set by the caller and returned both as the current and as the next fight index.
    /// </summary>
    public int CurrentFightIndex;

    public int OpponentId;

    public bool IsConsoleFight { get; set; }

    public PlayerInfo CoopBot { get { return null; } }

    public string FightId { get; set; }

    public Fight.Battle GetBattle(int fightIndex) { return null; }

    public Fight GetFight(UserInfo userInfo) { return null; }

    public int GetNextFightIndex(UserInfo userInfo) { return CurrentFightIndex; }

    public int GetCurrentFightIndex(UserInfo userInfo) { return CurrentFightIndex; }

    public string GetScene(int fightIndex) { return null; }

    public LocalGameType GetPveType() { return LocalGameType.Tournament; }

    public int GetId() { return 0; }

    public int GetFightsCount() { return 1; }

    public string GetTitle() { return String.Empty; }

    public float GetBotHpMultiplier(int userLevel, int userRating) { return GetBotMultiplier(userLevel, false); }

    public float GetBotDamageMultiplier(int userLevel, int userRating) { return GetBotMultiplier(userLevel, true); }

    private float GetBotMultiplier(int userLevel, bool damageMode) { return 1f; }

    public Fractions GetFraction() { return null; }

    /// <summary>
    /// The bot is discarded, so CoopBot always stays null.
    /// </summary>
    public void SetCoopBot(PlayerInfo bot) { }

    public int GetMinPsiPotentialEnemies(Fight.Battle battle) { return 0; }

    public int GetMaxPsiPotentialEnemies(Fight.Battle battle) { return 0; }

    public float GetDestructibleHpMultiplier(int userLevel) { return 1f; }

    public float GetDuration() { return 1f; }
  }
}
