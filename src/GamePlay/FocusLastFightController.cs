using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Yarx.Subjects;
using UnityEngine;
using ServerSide.UserInfoComponents;
using Globe = ServerData.GlobePoints;

namespace GamePlay
{
    public static class FocusLastFightController
    {
        const string PREFS_SHOULD_FOCUS = "LastFightInfo.ShouldFocus";

        public static bool NeedAnimateMissionProgress;

        public static void Clear()
        {
            PlayerPrefs.DeleteKey(PREFS_SHOULD_FOCUS);
            Save();
        }

        public static void SetFocusOnBaseFlag()
        {
            PlayerPrefs.SetInt(PREFS_SHOULD_FOCUS, 1);
        }

        public static void Save()
        {
            #if UNITY_WEBGL && !UNITY_EDITOR
            SaveProxy.Save();
            #else
            PlayerPrefs.Save();
            #endif
        }

        public static bool CanFocusOnLastPoint(Storage storage, UserInfo userInfo, LastFightInfo lastFightInfo)
        {
            if (!PlayerPrefs.HasKey(PREFS_SHOULD_FOCUS)) { return false; }

            if (lastFightInfo.GameMode == GameMode.PVE)
            {
                var game = storage.GetLocalGame(lastFightInfo.MissionId);
                if(game != null && game.GetPveType() == LocalGameType.Mission)
                {
                    var mission = (Mission)game;
                    if (mission.IsPassed(userInfo)) { return false; }
                }
            }

            return lastFightInfo.MissionId != -1 && lastFightInfo.GameMode != GameMode.None;
        }

        public static void FocusLastPoint(Storage storage, UserInfo userInfo, LastFightInfo lastFightInfo)
        {
            var needFocus = PlayerPrefs.HasKey(PREFS_SHOULD_FOCUS);

            #if UNITY_WEBGL && !UNITY_EDITOR
            needFocus = Application.isLoadingLevel;
            #endif

            if (!needFocus) { return; }

            switch (lastFightInfo.GameMode)
            {
                case GameMode.PVE:  
                case GameMode.COOP:
                    var localGame = storage.GetLocalGame(lastFightInfo.MissionId);
                    if (localGame == null) { break; }
                    var pveType = localGame.GetPveType();
                    if(pveType == LocalGameType.Terror)
                    {
                        CommandsStreams.Main.OnNext("GlobeInitialPointProvider.EventOpenAfterTerrorFail", lastFightInfo.MissionId);
                    }
                    else if(pveType == LocalGameType.Mission)
                    {
                        if (((Mission)localGame).IsPassed(userInfo)) { return; }
                        NeedAnimateMissionProgress = true;
                        CommandsStreams.Main.OnNext("GlobeInitialPointProvider.EventOpenFromMission", lastFightInfo.MissionId);
                    }
                    else if(pveType == LocalGameType.Mine)
                    {
                         var mineFight = localGame as MineFights;
                         var mineId = mineFight.MineId;
                         CommandsStreams.Main.OnNext("GlobeInitialPointProvider.EventOpenFromMineFinish", mineId, lastFightInfo.IsVictory);
                    }
                    else if(pveType == LocalGameType.BaseDefence && ((BaseFight)localGame).BaseFightId!=-1)
                    {
                        CommandsStreams.Main.OnNext("GlobeInitialPointProvider.EventOpenFromBaseDefenceFinish");
                    }
                break;

                case GameMode.PVP:
                    CommandsStreams.Main.OnNext("GlobeInitialPointProvider.EventOpenFromBase");
                break;

                default : return;
            }

            Clear();
        }

        public static TerrorInfo.Point FindEasiestTerror(Storage storage, UserInfo userInfo)
        {
            TerrorInfo.Point resPoint = null;
            var maxDist = HelicopterUtils.GetHelicopterModifiedDistance();

            var blakePoint = storage.GlobePoints.Values.ToList().Find(item => item.GetCurrentType() == GlobePoints.TypeE.blakeBase);

            var totalComplexity = int.MaxValue;

            foreach(var point in userInfo.TerrorInfo.Points)
            {
                if(point.Status.CurrentValue != TerrorInfo.Point.StatusE.New) { continue; }
                var globePoint = storage.GlobePoints.GetValueAlways(point.PointId);
                if(globePoint==null || globePoint.Distance > maxDist) { continue; }

                var terror = storage.Terrors.GetValueAlways(point.TerrorId);
                if(terror == null) { continue; }

                var dist = Mathf.Sqrt(Mathf.Pow(globePoint.X - blakePoint.X, 2) + Mathf.Pow(globePoint.Y - blakePoint.Y, 2));

                var tmpComplexity = Mathf.RoundToInt(terror.Type.Complexity * 1000 + dist);


                if(totalComplexity>tmpComplexity)
                {
                    totalComplexity = tmpComplexity;
                    resPoint = point;
                }
            }

            return resPoint;
        }
    }
}
