/*
 * Opens the defeat loading screen. It builds a defeat context naming the killer bot and the local
 * game, releases the bot image held by the earlier cached context, stores the new context in the
 * cached splash-screen context and opens the screen.
 */
using Network;
using ServerData;
using UI;
using UI.Screens.MissionRewards;
using UI.Screens.SplashScreen;
using ServerSide;
using UnityEngine;

namespace GamePlay.GameOver
{
    public class PvpDefeatSplashShower
    {
        private static void ClearPreviousSharedBotImage()
        {
            var context = UserInfo.GetUserInfo().CachedSplashScreenContext;
            if (context != null && context.SharedDefeatContext != null)
            {
                // Only a RenderTexture image is released; the reference is cleared either way.
                var botImage = context.SharedDefeatContext.BotImage as RenderTexture;
                if (botImage != null)
                {
                    botImage.SafeReleaseTexture(null);
                }   
                context.SharedDefeatContext.BotImage = null;
            }
        }

        /// <summary>
        /// In a duel the enemy player is the killer, so its bot stands in for the one the game-over
        /// data names.
        /// </summary>
        public void ShowSplashScreen(ILocalGame localGame, GameOverData gameOverData, AcceptData.Player enemyInfo = null)
        {
            var sharedDefeatContext = new SharedDefeatContext
            {
                KillerBotId = enemyInfo != null ? enemyInfo.BotId : gameOverData.BotKillerDescriptionId,
                LocalGameId = localGame.GetId(),
                GameType = localGame.GetPveType()
            };
            // Must run before the new context is stored, since it clears whatever context is
            // cached; in the other order the old texture would never be released.
            ClearPreviousSharedBotImage();
            var splashContext = UserInfo.GetUserInfo().CachedSplashScreenContext;
            splashContext.ScreenType = ScreenType.PveDefeatLoading;
            splashContext.SharedDefeatContext = sharedDefeatContext;
            UIManager.OpenScreen(ScreenType.PveDefeatLoading, new Assets.Scripts.Common.Utils.Wrapper<bool>(true));
        }
    }
}
