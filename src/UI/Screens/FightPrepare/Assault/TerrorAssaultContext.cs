/*
 * Carries the terror point and the reset time for a terror assault screen.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultContext
	{
		/// <summary>
		/// The constructor does not set this, so it starts as false.
		/// </summary>
		public bool CanResumeAssault;

		public TerrorAssaultContext(UserInfo userInfo, TerrorInfo.Point terrorPoint)
		{
			// The reset time is converted to Unix seconds and truncated to int.
			TerrorsCooldown = (int)Utils.GetUnixTimeStampUtc(userInfo.TerrorInfo.ResetTime.CurrentValue);
			TerrorPoint = terrorPoint;
		}

		public int TerrorsCooldown { get; private set; }

		public TerrorInfo.Point TerrorPoint { get; private set; }
	}
}
