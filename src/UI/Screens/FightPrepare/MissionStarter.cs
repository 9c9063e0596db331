/*
 * Fades out all sound and opens the splash screen that matches the game, handing it a load command
 * that starts the game offline. For missions, it also logs the completed-tutorial event on the
 * first run and then marks the mission as started.
 */
using Assets.Scripts.Common;
using Common.Facebook;
using ServerData;
using ServerSide;
using UI.Screens.SplashScreen;

namespace UI.Screens.FightPrepare {
public static class MissionStarter {

	public static void StartThroughSplashScreen(ILocalGame localGame) {
		CommandsStreams.Main.OnNext("SoundManager.FadeAllOut");
		var userInfo = UserInfo.GetUserInfo();
		var splashScreenContext = userInfo.CachedSplashScreenContext;
		splashScreenContext.ScreenType = FightPrepareScreen.GetScreenType(localGame);
		splashScreenContext.SetSharedSplashScreenInfo(Storage.GetStorage(), localGame);
		// The offline start is wrapped into a command handed to the splash screen rather than sent
		// at this point.
		CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", splashScreenContext.ScreenType, true, Utils.WrapToContext(splashScreenContext.Create(GetLoadMissionCommand(localGame))));

		var mission = localGame as Mission;
		// Games other than missions skip the first-run and started bookkeeping.
		if (mission == null)
			return;

		// The first-run check has to come before MarkAsStarted, which follows it.
		if (mission.IsFirstRun()) {
			FacebookUtils.LogCompletedTutorialEvent();
		}
		mission.MarkAsStarted();
	}

	static SplashScreen.SplashScreen.OnLoadCommand GetLoadMissionCommand(ILocalGame localGame) {
		return new SplashScreen.SplashScreen.OnLoadCommand(() => CommandsStreams.Main.OnNext("Server.startOffline", localGame));
	}
	
}
}
