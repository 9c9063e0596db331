/*
 * Keeps one globally shared record of the last chosen globe sector and its type; Set fills it, and
 * Reset clears all three fields.
 */
using ServerData;
using ServerSide;

namespace GamePlay
{
	public static class LastSelected
	{
		public static ServerData.GlobeSectors Sector;
		public static GlobePoints.TypeE Type;
		public static IUserPoint Point;

		public static void Set(ServerData.GlobeSectors hex)
		{
			Sector = hex;
			LastSelected.Type = Sector.GetCurrentType();

			if (Type == GlobePoints.TypeE.enemyBase)
			{
				var userInfo = UserInfo.GetUserInfo();
				// The point is looked up by the sector's Id and is assigned only for enemy bases.
				var enemyBaseInfo = userInfo.EnemyBases.UserPointByGlobePointId[hex.Id];
				Point = enemyBaseInfo;
			}
		}

		public static void Reset()
		{
			Sector = null;
			Type = GlobePoints.TypeE.None;
			Point = null;
		}
	}
}
