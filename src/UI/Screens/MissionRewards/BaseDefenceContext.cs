/*
 * Plain data holder with public fields for a base defence reward view; it carries no behavior.
 */
using static Network.AcceptData;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards
{
	public class BaseDefenceContext
	{
		public Player Player;
		public RawImage Target;
		public string OwnerId;
		public Network.GameOverData.Status WinStatus;
		public int BestWeaponId;
	}
}
