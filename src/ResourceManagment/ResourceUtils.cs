/*
 * Gathers the lower-cased asset names (scene names, scene logic file names and prefab file names
 * without extension) that the player's reachable fights need: missions, terror points, attacked
 * mines, psi-capsule units, and the next missions or terror levels. Each gatherer reads the
 * Storage and UserInfo singletons and drops content that Skip rejects. It then merges the output
 * of GetAssets into a HashSet, so a name shared by several fights appears once.
 * ResourceManagerManifest.OnLoadFight uses the GetAssets names as preload keys, which is why names
 * are lower-cased and stripped of folders and extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ResourceManagment
{
    public class ResourceUtils
    {
        /// <summary>
        /// Only missions whose previous mission is already passed count; a mission with no PrevId
        /// is never included.
        /// </summary>
        public static HashSet<string> GetRequiredMissionFights()
        {
            HashSet<string> set = new HashSet<string>();

            Storage storage = Storage.GetStorage();
            UserInfo player = UserInfo.GetUserInfo();
            List<ResourceSettings.BuiltInMissionsItem> builtInMissions = storage.ResourceSettings.BuiltInMissions;
            
            foreach (ServerData.Mission mission in storage.Missions.Values)
            {
                if (Skip(storage, mission))
                {
                    continue;
                }

                bool parentPassed = mission.PrevId != null && mission.PrevId.IsPassed(player);
                if (!parentPassed)
                {
                    continue;
                }

                for (int i = 0; i < mission.GetFightsCount(); i++)
                {
                    Fight fight = mission.Fights[i];
                    // Fights before the player's current fight add only bot prefabs, because scene
                    // and logic are left out for them. With 4 fights and current index 2, fights 0
                    // and 1 give prefabs only, while fights 2 and 3 also add their scene and logic
                    // names.
                    bool isCurrentFile = i >= mission.GetCurrentFightIndex(player);
                    set.UnionWith(GetAssets(fight.Data, isCurrentFile, isCurrentFile));
                }
            }
            return set;
        }

        public static HashSet<string> GetRequiredTerrorFights()
        {
            HashSet<string> set = new HashSet<string>();

            Storage storage = Storage.GetStorage();
            TerrorInfo terrorInfo = UserInfo.GetUserInfo().TerrorInfo;
            List<ResourceSettings.BultInTerrorsItem> builInTerrors = storage.ResourceSettings.BultInTerrors;
            // Each terror point on the player's map adds its full battle, scene and logic
            // included.
            foreach (TerrorInfo.Point point in terrorInfo.Points)
            {
                Terror terror = storage.Terrors[point.TerrorId];
                if (Skip(storage, terror))
                {
                    continue;
                }

                // FightIndex is treated as one-based, so a point with FightIndex 3 reads battle 2.
                set.UnionWith(GetAssets(terror.GetBattle(point.FightIndex - 1), true, true));
            }
            return set;
        }

        public static HashSet<string> GetRequiredMineFights()
        {
            HashSet<string> set = new HashSet<string>();

            var storage = Storage.GetStorage();
            var userinfo = UserInfo.GetUserInfo();
            var minesInfo = userinfo.Mines;

            // Mines that are not currently under attack are skipped.
            foreach (var mine in minesInfo.Points)
            {
                if (!mine.AttackInformation.IsAttacked.CurrentValue)
                {
                    continue;
                }

                var fight = storage.MineFights[mine.AttackInformation.MineFightId];
                // MineId and the zero-based CurrentFightIndex are set on the fight before
                // GetFight(userinfo) is called, so the battle it returns matches this mine's
                // attack.
                fight.MineId = mine.Id;
                fight.CurrentFightIndex = mine.AttackInformation.FightIndex - 1;

                set.UnionWith(GetAssets(fight.GetFight(userinfo).Data, true, true));
            }
            return set;
        }

        /// <summary>
        /// Adds the base prefab and weapon prefab of every unit recorded in the player's
        /// psi-capsule statistics.
        /// </summary>
        public static HashSet<string> GetRequiredPsiCapsuleUnitAssets()
        {
            var storage = Storage.GetStorage();

            var items = UserInfo.GetUserInfo().Statistics.PsiCapsuleBots;
            var result = new HashSet<string>();
            foreach (var item in items)
            {
                var unit = storage.Units[item];
                AddPrefab(result, unit.GetBasePrefabPath());
                AddPrefab(result, unit.WeaponPrefab);
            }

            return result;
        }

        public static HashSet<string> GetNextMissionFights()
        {
            Storage storage = Storage.GetStorage();
            UserInfo player = UserInfo.GetUserInfo();
            List<ResourceSettings.BuiltInMissionsItem> builtInMissions = storage.ResourceSettings.BuiltInMissions;
            HashSet<string> set = new HashSet<string>();

            foreach (ServerData.Mission mission in storage.Missions.Values)
            {
                if (Skip(storage, mission))
                {
                    continue;
                }
                // Unlike GetRequiredMissionFights, this also takes missions that are only
                // available to play, and it includes every fight with its scene and logic.
                bool availableOrPassed = mission.PrevId != null && (mission.PrevId.IsPassed(player)
                                                                    || mission.PrevId.IsAvailableToPlay(player));
                if (!availableOrPassed)
                {
                    continue;
                }

                foreach (Fight fight in mission.Fights)
                {
                    set.UnionWith(GetAssets(fight.Data, true, true));
                }
            }

            return set;
        }

        /// <summary>
        /// Takes all non-skipped terror fights up to the next level step above the given level. For
        /// level 5 and fights with LevelMin 3, 5, 7 and 9, the next step is 7, so fights at 3, 5
        /// and 7 are included. If no fight is above 5, the threshold stays 5 and only 3 and 5 are
        /// included.
        /// </summary>
        public static HashSet<string> GetNextTerrorFights(int level)
        {
            Storage storage = Storage.GetStorage();
            HashSet<string> set = new HashSet<string>();
            var terrorLevel = level;
            List<ServerData.Terror> terrors = storage.Terrors.Values.ToList();

            List<Fight> fightsAllAvailable =
                terrors.Where(t => !Skip(storage, t)).SelectMany(t => t.Fights).ToList();
            List<Fight> fightNextAvailable =
                terrors.Where(t => !Skip(storage, t)).SelectMany(t => t.Fights.FindAll(f => f.Data.LevelMin > terrorLevel)).ToList();

            terrorLevel = fightNextAvailable.Count > 0 ? fightNextAvailable.Min(fight => fight.Data.LevelMin) : terrorLevel;

            foreach (Fight fight in fightsAllAvailable)
            {
                if (fight.Data.LevelMin <= terrorLevel)
                {
                    set.UnionWith(GetAssets(fight.Data, true, true));
                }
            }

            return set;
        }

        /// <summary>
        /// Both flags default to true, so a call with only the battle returns the scene, both logic
        /// names and all bot prefabs.
        /// </summary>
        public static HashSet<string> GetAssets(Fight.Battle battle, bool includeScene = true, bool includeLogic = true)
        {
            HashSet<string> set = new HashSet<string>();

            string sceneName = battle.Scene.Name;
            string battleName = battle.SceneKey;

            if (includeScene)
            {
                set.Add(sceneName.ToLower());
            }

            if (includeLogic)
            {
                // Two logic names are added: one built with the battle's scene key and one built
                // with an empty key.
                set.Add(Tools.SplitSceneManager.GetLogicFilename(sceneName, battleName, false).ToLower());
                set.Add(Tools.SplitSceneManager.GetLogicFilename(sceneName, string.Empty, false).ToLower());
            }

            // Bots are first collected into a set so that an entry repeated across waves is
            // processed once.
            var setFightBot = new HashSet<Fight.Battle.Wave.BotsBot>();
            foreach (Fight.Battle.Wave wava in battle.Waves)
            {
                foreach (Fight.Battle.Wave.BotsBot bot in wava.Bots)
                {
                    setFightBot.Add(bot);
                }
            }
            var bots = ServerData.Storage.GetStorage().GetBotsList();

            foreach (Fight.Battle.Wave.BotsBot botFight in setFightBot)
            {
                AddBot(set, botFight.Bot);

                Network.BotInfo config = botFight.Bot.GetBotInfo();
                // Besides each wave bot, the bots it can spawn, looked up in the full bot list,
                // are added as well.
                List<Bot> spawnableBots = config.GetSpawnableBots(bots);
                foreach (Bot item in spawnableBots)
                {
                    AddBot(set, item);
                }
            }

            return set;
        }

        private static bool Skip(Storage storage, ServerData.Mission mission)
        {
            List<ResourceSettings.BuiltInMissionsItem> builtInMissions = storage.ResourceSettings.BuiltInMissions;

            // Content is skipped when it is not production ready or is listed among the built-in
            // missions.
            return !mission.ProductionReady || builtInMissions.Exists(item => item.Mission == mission);
        }

        private static bool Skip(Storage storage, ServerData.Terror terror)
        {
            List<ResourceSettings.BultInTerrorsItem> builtInTerrors = storage.ResourceSettings.BultInTerrors;
            return !terror.ProductionReady || builtInTerrors.Exists(item => item.Terror == terror);
        }

        private static void AddBot(HashSet<string> set, Bot bot)
        {
            AddPrefab(set, bot.Unit.PrefabPath);
            AddPrefab(set, bot.Unit.GetBasePrefabPath());
            AddPrefab(set, bot.Unit.WeaponPrefab);
        }

        private static void AddPrefab(HashSet<string> set, string path)
        {
            // Reduces a path to its lower-case file name, e.g. "Units/Tank.prefab" becomes "tank".
            set.Add(System.IO.Path.GetFileNameWithoutExtension(path).ToLower());
        }


    }
}
