/*
 * Drone reward item that can also mark a revenge reward. The base setup runs first, then the
 * animator's isRevenge flag is set. When a label is assigned, it is filled with the revenge bonus
 * from the base defense settings.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.Responces;
using Tools;
using UI.Tournament;
using UnityEngine;
using UnityEngine.UI;



namespace UI.Screens.MissionRewards
{
	public class PlayerBaseRewardItem : DroneRewardItem
	{
		[SerializeField] SetPhrase _revengeLabel;

		public void Initialize(BonusLogItem bonusLogItem, bool mult = false, IResourceItemRotationInfo[] rotationSettings = null, bool showRevenge = false)
		{
			base.Initialize(bonusLogItem, mult);
			_animator.SetBool("isRevenge", showRevenge);
			if (showRevenge && _revengeLabel != null)
			{
				_revengeLabel.UpdatePhrase(Storage.GetStorage().BaseDefenseSettings.RevengeBonus.ToString());
			}
		}
	}
}
