/*
 * Starts the configured first mission offline unless the user has already passed it. TryShow
 * returns true right away, while logging out of Facebook, then Google Play, and the mission start
 * all happen later in the promise chain.
 */
using ServerData;
using ServerSide;

namespace UI.Screens.FightPrepare {
public static class FirstMission {

	public static bool TryShow(UserInfo userInfo) {
		if (IsFirstMissionPassed(userInfo))
			return false;

		SocialController.Logout(SocialNetsE.Facebook)
			.Then(() => SocialController.Logout(SocialNetsE.GooglePlay))
			.Then(() => {
				var mission = Get();

				ConsoleManager.SampleTime("Start first mission");
				CommandsStreams.Main.OnNext<ILocalGame>("Server.startOffline", mission);
			});

		return true;
	}

	public static bool IsFirstMissionPassed(UserInfo userInfo) {
		var firstMission = Get();
		return firstMission.IsPassed(userInfo);
	}

	/// <summary>
	/// The mission is read from the storage settings on every call, and nothing is cached.
	/// </summary>
	public static Mission Get() {
		var storage = Storage.GetStorage();
		var firstMission = storage.Settings.FirstMission;
		return firstMission;
	}
}
}
