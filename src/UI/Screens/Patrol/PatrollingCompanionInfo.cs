/*
 * Fills one patrolling companion's widget with its avatar, grade icon and level progress.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Patrol
{
	public class PatrollingCompanionInfo : MonoBehaviour
	{
		[SerializeField] private Image _avatar;
		
		[SerializeField] private Image _gradeIcon;
		
		[SerializeField] private Text _upgradeProgress;
		
		public void Initialize(CompanionInfo companionInfo)
		{
			_avatar.sprite = companionInfo.Item.LoadSprite();
			_gradeIcon.sprite = companionInfo.GetCurrentClass().LoadIconSprite();
			// One is added to Level, so Level 2 with MaxLevel 5 reads "3/5".
			_upgradeProgress.text = $"{companionInfo.Level + 1}/{companionInfo.MaxLevel}";
		}
	}
}
