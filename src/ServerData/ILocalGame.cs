/*
 * Describes a local game made of several fights indexed by number. It reports each fight's battle
 * and scene, the user's current and next fight index, and the title, duration, faction and PvE
 * type. It also gives bot health and damage multipliers from the user's level and rating.
 */
using Network;
using ServerSide;

namespace ServerData
{
    public interface ILocalGame
    {
        bool IsConsoleFight { get; set; }
        LocalGameType GetPveType();
        PlayerInfo CoopBot { get; }
        Fight.Battle GetBattle(int fightIndex);
        Fight GetFight(UserInfo userInfo);
        string GetScene(int fightIndex);
        int GetNextFightIndex(UserInfo userInfo);
        int GetCurrentFightIndex(UserInfo userInfo);
        string FightId { get; set; }
        int GetId();
        int GetFightsCount();
        string GetTitle();
        float GetDuration();
        float GetBotHpMultiplier(int userLevel, int userRating);
        float GetBotDamageMultiplier(int userLevel, int userRating);
        Fractions GetFraction();
        void SetCoopBot(PlayerInfo bot);
        int GetMinPsiPotentialEnemies(Fight.Battle battle);
        int GetMaxPsiPotentialEnemies(Fight.Battle battle);
        
    }//public interface ILocalGame

}//namespace ServerData
