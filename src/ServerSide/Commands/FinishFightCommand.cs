/*
 * Builds the AMF payload sent to the server when a fight ends, as a string-keyed Results
 * dictionary serialized under "result". One constructor rebuilds the command from a cached AMF
 * array so LocalCommandCache can send it again. The other assembles it from the local game, the
 * fight information and the game mode. It first writes the fight-type keys, then shared player
 * statistics, then mode-specific keys, the optional damage and combo maps, the companion block,
 * and last the killer, wave and top-damager keys from FillKillerBotIdAndWaveIndexAndTop3Damagers.
 * Every key goes in through Dictionary.Add, so writing any key twice throws.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using Network.AI;
using Network.Client;
using ServerData;

namespace ServerSide.Commands
{
    public class FinishFightCommand : GameCommandBase
    {
        /// <summary>
        /// Also listed in GameCommandBase.AbleForCachingCommands and matched in CreateWithAmf, so
        /// renaming it changes which cached commands are replayed.
        /// </summary>
        public const string EVENT = "finishFight";
        
        [AmfProperty("result")] public Dictionary<string, object> Results {get; private set;}

        /// <summary>
        /// Replay path: reads the "result" entry of the decoded AMF, and if that entry is missing
        /// or not a CMixArray, Results stays null.
        /// </summary>
        public FinishFightCommand(AmfData.CMixArray finishFightAmf) : base(EVENT)
        {
            var resultAmf = finishFightAmf.Dynamic.GetValueAlways("result") as AmfData.CMixArray;
            if (resultAmf != null) Results = resultAmf.Dynamic;
        }

        public FinishFightCommand(ILocalGame localGame, FinishFightInformation fightInfo, GameMode mode) : base(EVENT)
        {
            var playerStatistics = fightInfo.PlayerStatistics;
            var usedItems = playerStatistics.UsedItems.ToDictionary();
            var weaponUsageTimes = playerStatistics.WeaponUsageTimes.ToDictionary();
            var killedBots = playerStatistics.KilledBots;
            var headshotKills = playerStatistics.HeadshotKills;
            var weaponKills = playerStatistics.WeaponKills;
            var killWithBarrel = playerStatistics.KillsWithBarrel;
            var moneySpent = playerStatistics.MoneySpent.ToDictionary();

            Results = new Dictionary<string, object>();

            // Fight-type keys differ per game type; a type with no case here adds no fightType,
            // objectId or fightIndex key.
            switch (localGame.GetPveType())
            {
                case LocalGameType.Mission:
                    Results.Add("fightType", "mission");
                    Results.Add("missionId", localGame.GetId());
                    Results.Add("fightIndex", fightInfo.FightIndex);
                    break;
                    
                case LocalGameType.Mine:
                    var mineFights = localGame as MineFights;
                    Results.Add("fightType", "mine");
                    Results.Add("objectId", localGame.GetId());
                    // mineId is sent only when positive; a MineId of zero or less leaves the key
                    // out.
                    if (mineFights.MineId > 0)
                    {
                        Results.Add("mineId", mineFights.MineId);
                    }
                    // The sent index is one above what GetCurrentFightIndex returns for the
                    // current user, e.g. 2 becomes 3.
                    Results.Add("fightIndex", localGame.GetCurrentFightIndex(UserInfo.GetUserInfo()) + 1);
                    break;

                case LocalGameType.Terror:
                    Results.Add("fightType", "terror");
                    Results.Add("objectId", localGame.GetId());
                    Results.Add("fightIndex", localGame.GetCurrentFightIndex(UserInfo.GetUserInfo()) + 1);
                    break;
                    
                case LocalGameType.BaseDefence:
                    Results.Add("fightType", "base");
                    Results.Add("objectId", ((BaseFight)localGame).BaseFightId);
                    
                    // leave is set for a pause, a surrender or a disconnect. reason only tells
                    // surrender ("exit") from disconnect, and surrender wins if both flags are
                    // set. A fight that was only paused sends leave with no reason.
                    if (fightInfo.GamePaused || fightInfo.PlayerSurrendered || fightInfo.PlayerDisconnected)
                    {
                        Results.Add("leave", true);
                    }

                    if (fightInfo.PlayerSurrendered)
                    {
                        Results.Add("reason", "exit");
                    }
                    else if (fightInfo.PlayerDisconnected)
                    {
                        Results.Add("reason", "disconnect");
                    }

                    break;
            }
            
            Results.Add("enemyHp", fightInfo.TotalEnemyHpRest);
            Results.Add("fightId", localGame.FightId);
            Results.Add("items", usedItems);
            // Flags in this block are sent as the integers 1 or 0, not as booleans.
            Results.Add("console", localGame.IsConsoleFight ? 1 : 0);
            Results.Add("winner", fightInfo.Result ? 1 : 0);
            Results.Add("weaponStat", weaponUsageTimes);
            Results.Add("killedBots", killedBots);
            Results.Add("weaponKills", weaponKills);
            Results.Add("killWithBarrel", killWithBarrel);
            Results.Add("killHeadshot", headshotKills);
            Results.Add("money", moneySpent);
            Results.Add("killsCount", playerStatistics.KillsCount);
            Results.Add("deathCount", playerStatistics.DeathCount);
            Results.Add("resurrections", playerStatistics.ResurrectsCount);
            Results.Add("hpLost", playerStatistics.TotalReceivedDamage);
            Results.Add("killWithExplosion", playerStatistics.TotalExplosionKills);
            Results.Add("grenadeKillsCount", playerStatistics.GrenadeKills);
            Results.Add("healed", playerStatistics.TotalHeal);
            Results.Add("duration", fightInfo.Duration);
            Results.Add("completed", fightInfo.TotalDamage);
            Results.Add("companionDamage", playerStatistics.TotalCompanionDamage);
            Results.Add("damage", playerStatistics.TotalDamage);
            Results.Add("killWithCompanions", playerStatistics.CompanionsKillsCount);
            Results.Add("shotBodyParts", playerStatistics.ShotBodyParts);
            Results.Add("killWithPsiPower", playerStatistics.KillsWithPsiPower);
            Results.Add("needSwitchWeapon", fightInfo.ShouldSwitchWeapon);
            Results.Add("interfaceStat", playerStatistics.GrenadesStatistics);

            // COOP adds coop=true and PVP adds points from KillPoints; any other mode adds neither
            // key.
            if (mode == GameMode.COOP)
            {
                Results.Add("coop", true);
            } 
            else if(mode == GameMode.PVP)
            {
                Results.Add("points", playerStatistics.KillPoints);
            }

            // Item damage and combo maps are re-keyed by each key's string form and sent only when
            // non-empty, so an empty map leaves its key out entirely.
            var itemsDamage = new Dictionary<string, object>();
            foreach (var damageCount in playerStatistics.ItemsDamage)
            {
                itemsDamage.Add(damageCount.Key.ToString(), damageCount.Value);
            }
            if(itemsDamage.Count > 0)
            {
               Results.Add("itemsDamage", itemsDamage);
            }

            var combos = new Dictionary<string, object>();
            foreach (var combo in playerStatistics.Combos)
            {
                combos.Add(combo.Key.ToString(), combo.Value);
            }
            if(combos.Count > 0)
            {
                Results.Add("combo", combos);
            }
            
            // Unlike the maps above, companion is always sent, as an empty map when there is no
            // companion; botId is added only for a Bot whose description Id is not -1.
            var companion = new Dictionary<string, object>();

            if (fightInfo.Companion != null)
            {
                if (fightInfo.Companion is Network.AI.Bot bot && bot.Description.Id != -1)
                {
                    companion.Add("botId", bot.Description.Id);
                }

                companion.Add("killedBots", fightInfo.Companion.GetStatistics().KilledBots);
            }
            
            Results.Add("companion", companion);
            
            // Runs last and adds killedBy, wave and bots, so no earlier step may add those keys.
            FillKillerBotIdAndWaveIndexAndTop3Damagers(fightInfo.PlayerStatistics, fightInfo.Alive, fightInfo.TotalWavesCount, Results);
        }

        public override string CommandEvent
        {
            get { return EVENT; }
        }

        public static void FillKillerBotIdAndWaveIndexAndTop3Damagers(PlayerStatistics playerStats, bool isAlive, int totalWaves, Dictionary<string, object> result)
        {
            // A dead player reports the last killer's bot id and LastPlayerWave + 1. A living one
            // reports killedBy 0 and wave equal to totalWaves.
            if (!isAlive)
            {
                var killerBotId = playerStats.LastKillerBotId;
                result.Add("killedBy", killerBotId);
                result.Add("wave", playerStats.LastPlayerWave + 1);
            }
            else
            {
                result.Add("killedBy", 0);
                result.Add("wave", totalWaves);
            }

            var totalDamageByBot = playerStats.ReceivedDamageFrom;

            // Sorted by damage, highest first, ties keeping source order, then cut to three.
            // Example: {5:40, 7:90, 9:10, 2:60} gives {"7":90, "2":60, "5":40}. With fewer than
            // three entries all are kept, and with none the map is empty.
            var top3 = totalDamageByBot
                .OrderByDescending(pair => pair.Value)
                .Take(3)
                .ToDictionary(pair => pair.Key.ToString(), pair => (object)pair.Value);
            
            result.Add("bots", top3);
        }
    }
}
