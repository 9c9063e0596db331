/*
 * Decides whether to show the upgrade recommendation screen after a fight, and opens it. A
 * PlayerPrefs key serves as a persistent flag: only a lost fight sets it, Clear removes it, and
 * both ShouldShow and ShowUpgradeRecommendation require it and skip PvP fights. Opening builds the
 * context the screen reads back, made of the fight statistic behaviour and the local game.
 */
using System;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using ServerSide;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public static class UpgradeRecommendationScreenController
    {
        private const string PREFS_SHOULD_SHOW_AT_BASE = "UpgradeRecommendationScreenController.ShouldShowAtBase";

        public static void Clear()
        {
            PlayerPrefs.DeleteKey(PREFS_SHOULD_SHOW_AT_BASE);
        }

        public static bool ShouldShow(UserInfo userInfo, LastFightInfo lastFightInfo)
        {
            // Until Production is unlocked the screen stays hidden, unless the tutorial was
            // skipped.
            var isItemUnlocked = userInfo.InteraceLockerState
                .IsItemUnlocked(InterfaceLockersState.UnlockableItems.Production);

            if (!isItemUnlocked && !ConsoleManager.IsTutorialSkiped)
                return false;

            if (lastFightInfo.GameMode == GameMode.COOP)
                return false;

            var localGame = Storage.GetStorage().GetLocalGame(lastFightInfo.MissionId);
            // An unknown mission id skips the game-type check, so only the flag and the PvP test
            // decide.
            if (localGame != null)
            {
                var pveType = localGame.GetPveType();
                if (pveType == LocalGameType.Mine ||
                    pveType == LocalGameType.Terror ||
                    pveType == LocalGameType.BaseDefence)
                    return false;
            }

            return PlayerPrefs.HasKey(PREFS_SHOULD_SHOW_AT_BASE) && lastFightInfo.GameMode != GameMode.PVP;
        }

        public static void SetShowAtBaseFlag(LastFightInfo lastFightInfo)
        {
            // A victory leaves the flag as it is, so a flag set by a loss survives later wins
            // until Clear runs.
            if (lastFightInfo.IsVictory)
                return;

            PlayerPrefs.SetInt(PREFS_SHOULD_SHOW_AT_BASE, 1);
        }

        public static void ShowUpgradeRecommendation(LastFightInfo lastFightInfo)
        {
            if (!PlayerPrefs.HasKey(PREFS_SHOULD_SHOW_AT_BASE) || lastFightInfo.GameMode == GameMode.PVP)
                return;

            // Unlike ShouldShow, this runs no unlock, coop or game-type checks before opening.
            var localGame = Storage.GetStorage().GetLocalGame(lastFightInfo.MissionId);
            if (localGame == null)
                return;
            var user = UserInfo.GetUserInfo();
            var statistic = user.Statistics;

            // Anything that is not a Mission reads terror statistics. Nothing is shown when the
            // mission id has no localGame.
            var isMission = localGame.GetPveType() == LocalGameType.Mission;
            var fightStatisticUnityBehavior = isMission ?
                statistic.GetMissionStatistics(localGame.GetId()) : statistic.GetTerrorStatistics(localGame.GetId());
            if (fightStatisticUnityBehavior.CurrentValue == null)
                return;
            // The order matches what the screen's InitWithContext reads: the statistic behaviour,
            // then the local game.
            var context = Utils.WrapToContext(fightStatisticUnityBehavior, localGame);
            try
            {
                UIManager.OpenScreen(ScreenType.UpgradeRecomendation, context, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                // If opening fails, the error is logged and the screen is closed so it is not left
                // partly open.
                UIManager.CloseScreen(ScreenType.UpgradeRecomendation);
            }
        }
    }
}
