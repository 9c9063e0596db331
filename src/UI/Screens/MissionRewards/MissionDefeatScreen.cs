/*
 * Prepares and leaves the defeat screen. On init it builds a shared defeat context from the
 * game-over data and the local game. It stores that context, with the PveDefeatLoading screen
 * type, in the user's cached splash-screen context. On exit it frees the cached bot image and
 * opens that loading screen.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using UI.Screens.SplashScreen;
using UnityEngine;

namespace UI.Screens.MissionRewards
{
	[UiScreen(Type = ScreenType.MissionDefeat)]
	public class MissionDefeatScreen : MonoBehaviour, IInitWithContext
	{
		[UsedImplicitly]
		public void OnExit()
		{
			ClearPreviousSharedBotImage();

			UIManager.OpenScreen(ScreenType.PveDefeatLoading, new object(), false);
		}

		/// <summary>
		/// Releases the cached bot image when it is a render texture, and clears the reference in
		/// every case where a shared defeat context exists.
		/// </summary>
		public static void ClearPreviousSharedBotImage()
		{
			SplashScreenContext cachedContext = UserInfo.GetUserInfo().CachedSplashScreenContext;
			if (cachedContext != null && cachedContext.SharedDefeatContext != null)
			{
				var renderTexture = cachedContext.SharedDefeatContext.BotImage as RenderTexture;
				if (renderTexture != null)
					renderTexture.SafeReleaseTexture();
				cachedContext.SharedDefeatContext.BotImage = null;
			}
		}

		public void InitWithContext(object context)
		{
			Network.GameOverData fight = context.GetFromContext<Network.GameOverData>();
			ServerData.ILocalGame game = context.GetFromContext<ServerData.ILocalGame>();
			var sharedContext = new SharedDefeatContext
			{
				KillerBotId = fight.BotKillerDescriptionId,
				LocalGameId = game.GetId(),
				GameType = game.GetPveType()
			};
			// Runs before the context is replaced so the old bot texture is released while it is
			// still reachable.
			ClearPreviousSharedBotImage();
			var cachedSplashScreen = UserInfo.GetUserInfo().CachedSplashScreenContext;
			cachedSplashScreen.ScreenType = ScreenType.PveDefeatLoading;
			cachedSplashScreen.SharedDefeatContext = sharedContext;
		}
	}
}
