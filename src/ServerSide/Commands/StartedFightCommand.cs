/*
 * Builds a "startedFight" command with two payloads: "result" describes the fight and the user's
 * slot recommendation counters, and "loadStat" holds load timings from the proxy scene loader. The
 * static helpers choose fight type, fight id and object id, falling back to user info when there
 * is no local game. GetFightType is shared with the start-fight command.
 */
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;
using UI.Screens;
using UnityEngine;

namespace ServerSide.Commands
{
    public class StartedFightCommand : GameCommandBase
    {
        public const string EVENT = "startedFight";

        public StartedFightCommand(StartGameData data, ILocalGame localGame, UserInfo userInfo) : 
            base("startedFight")
        {
            Results = new Dictionary<string, object>();
            Results.Add("fightType", GetFightType(data.GameMode, localGame));
            Results.Add("fightId", GetFightId(localGame, userInfo));
            Results.Add("objectId", GetObjectId(data.GameMode, localGame, userInfo));
            // Here coop is true only for GameMode.COOP; it does not come from the local game's
            // coop bot.
            Results.Add("coop", data.GameMode == GameMode.COOP);

            if (localGame != null)
            {
                // data.FightIndex is sent one-based, and only when a local game exists.
                Results.Add("fightIndex", data.FightIndex + 1);
            }

            var rec = userInfo.SlotRecommendations;
            Results.Add("recShown", rec.ShowedCount);
            Results.Add("recClicked", rec.ClickedCount);
            Results.Add("recUsed", rec.UsedCount);

            LoadResults = new Dictionary<string, object>();
            // By default the load time runs from the loader's start time up to now, in seconds
            // since startup.
            var loadTime = UnityEngine.Time.realtimeSinceStartup - Common.ProxySceneLoader.Instance.StartTime;

            // For the first mission the load time ends at the scene-loaded time instead of now,
            // and the raw scene-loaded time is sent as well.
            if (localGame != null && global::UI.Screens.FightPrepare.FirstMission.Get() == localGame)
            {
                loadTime = Common.ProxySceneLoader.Instance.SceneLoadedTime - Common.ProxySceneLoader.Instance.StartTime;
                LoadResults.Add("first_load_time", Common.ProxySceneLoader.Instance.SceneLoadedTime);
            }

            LoadResults.Add("load_fight_time", loadTime);

            // COOP and PVP fights also get the span from start to scene loaded; for example, start
            // 2.0 and loaded 7.5 give 5.5.
            if (data.GameMode == GameMode.COOP || data.GameMode == GameMode.PVP)
            {
                var loadCoopTime = Common.ProxySceneLoader.Instance.SceneLoadedTime - Common.ProxySceneLoader.Instance.StartTime;
                LoadResults.Add("load_coop_time", loadCoopTime);
            }
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("result")]
        public Dictionary<string, object> Results { get; private set; }

        [AmfProperty("loadStat")]
        public Dictionary<string, object> LoadResults { get; private set; }

        /// <summary>
        /// PVP takes precedence over the local game. In any other mode, a null local game or an
        /// unlisted PvE type gives "terror".
        /// </summary>
        public static string GetFightType(GameMode mode, ILocalGame localGame)
        {
            if (mode == GameMode.PVP)
                return "pvp";
            else if (localGame != null && localGame.GetPveType() == LocalGameType.Mission)
                return "mission";
            else if (localGame != null && localGame.GetPveType() == LocalGameType.Mine)
                return "mine";
            else if (localGame != null && localGame.GetPveType() == LocalGameType.BaseDefence)
                return "base";
            else
                return "terror";
        }

        /// <summary>
        /// Without a local game, the id comes from the user's fight info and is converted to a
        /// string.
        /// </summary>
        private static string GetFightId(ILocalGame localGame, UserInfo userInfo)
        {
            if (localGame != null)
                return localGame.FightId;
            else
                return userInfo.FightInfo.FightId.CurrentValue.ToString();
        }

        /// <summary>
        /// Checked in order: the local game's id (BaseFightId for base defence), then the PVP size
        /// id, then the coop terror id, and otherwise 0.
        /// </summary>
        private static int GetObjectId(GameMode mode, ILocalGame localGame, UserInfo userInfo)
        {
            if (localGame != null)
            {
                return localGame.GetPveType() == LocalGameType.BaseDefence ? ((BaseFight)localGame).BaseFightId : localGame.GetId();
            }

            if (mode == GameMode.PVP)
                return userInfo.FightInfo.PvpSizeId.CurrentValue;
            
            return mode == GameMode.COOP ? userInfo.CoopInformation.TerrorId : 0;
        }
    }
}
