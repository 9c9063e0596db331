/*
 * Fills the enemy panel of a base defence reward from an enemy base info and a rating change. The
 * avatar is loaded through the atlas manager from the stored avatar entry at the enemy's avatar
 * id. The flag comes from the country with the blue group. The premium icon follows the premium
 * flag, and the rating delta is shown as a plain number.
 */
using ServerData;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Network;
using UI.Screens.FightLoadingPvp;

namespace UI.Screens.MissionRewards
{
	public class BaseDefenceEnemyInfo : MonoBehaviour
	{
		[SerializeField] private Image _avatar;
		[SerializeField] private Image _flag;
		[SerializeField] private GameObject _premiumIcon;
		[SerializeField] private Text _name;
		[SerializeField] private Image _clanAvatar;
		[SerializeField] private Text _clanName;
		[SerializeField] private Text _ratingDelta;

		public void Init(EnemyBaseInfo enemyBaseInfo, int ratingDelta)
		{
			var storage = Storage.GetStorage();
			var userInfo = UserInfo.GetUserInfo();
			_avatar.sprite = AtlasManager.Load(storage.Avatars[enemyBaseInfo.AvatarId].Image);
			_flag.sprite = FlagUtils.GetFlagSprite(enemyBaseInfo.Country, Groups.Blue);
			_premiumIcon.SetActive(enemyBaseInfo.HasPremium);
			_name.text = enemyBaseInfo.Name;
			_ratingDelta.text = ratingDelta.ToString();
		}
	}
}
