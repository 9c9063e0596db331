/*
 * Fills the co-op victory screen from a context object: the coop partner's name, flag and avatar,
 * the money reward taken from the terror's ally win bonuses, and the partner's share of the damage
 * dealt by the local player's group. A share under 50 percent grants a domination bonus. The bonus
 * sets its own label and an animator flag, and it changes how OnShowInformationPopup removes the
 * reward from the user's balance. A render texture is requested on init and again every frame, and
 * any non-null texture that comes back is shown in the raw image.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.CoopVictory
{
	[UiScreen(Type = ScreenType.CoopVictory)]
	public class CoopVictoryScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		private Text _username;

		[SerializeField]
		private Text _damageInfo;

		[SerializeField]
		private Text _title;

		[SerializeField]
		private Image _rewardPicture;

		[SerializeField]
		private Text _rewardLabel;

		[SerializeField]
		private Image _flag;

		[SerializeField]
		private AvatarIcon _avatarIcon;

		[SerializeField]
		private RawImage _rawImage;

		[SerializeField]
		private Text _dominationRewardBonus;

		[SerializeField]
		private ShowAnotherPlayerProfileButton _allyProfileButton;

		private Storage _storage;

		private Money _money;

		/// <summary>
		/// Set in InitWithContext when the partner's damage share is below 50.
		/// OnShowInformationPopup reads it to decide whether to subtract the bonus as well.
		/// </summary>
		private bool _receivedDominationReward;

		[UsedImplicitly]
		public void OnFriendButtonTouch()
		{
			Debug.Log("OnFriendButtonTouch");
		}

		[UsedImplicitly]
		public void OnShowInformationPopup()
		{
			// Does nothing when InitWithContext found no money bonus.
			if (_money != null)
			{
				UserInfo userInfo = UserInfo.GetUserInfo();
				MoneyType moneyType = _money.Data.MoneyType;
				int moneyCount = userInfo.GetMoneyCount(moneyType.Code.ToString());
				// Rebuilds the balance from before this fight by subtracting the reward just
				// granted. Example: a reward of 200 with DominationBonus 25 gives a bonus of 50;
				// with the bonus received, 250 is subtracted, so a balance of 1000 shows 750. The
				// result is floored at 0.
				int dominationBonusMoney = Mathf.RoundToInt(_money.Data.Money * (_storage.TerrorsSettings.DominationBonus / 100f));
				int receivedMoney = ((!_receivedDominationReward) ? _money.Data.Money : (_money.Data.Money + dominationBonusMoney));
				int count = Mathf.Max(0, moneyCount - receivedMoney);
				UIManager.OpenInformationPopup(moneyType, count);
			}
		}

		[UsedImplicitly]
		public void OnNextButtonTouch()
		{
			CommandsStreams.Main.OnNext("Connector.exit");
		}

		public void InitWithContext(object context)
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			AnotherUser user = userInfo.CoopInformation.User;
			_username.text = user.Name;
			_flag.sprite = FlagUtils.GetFlagSprite(user.Country, Groups.Blue);
			_avatarIcon.Initialize(user.Avatar);
			_storage = Storage.GetStorage();
			// Precondition: the context's local game must be a terror, because the cast result is
			// used on the next line without a null check.
			Terror terror = context.GetFromContext<ILocalGame>() as global::ServerData.Terror;
			// Only the first money bonus among the ally win bonuses is used. With none, _money
			// stays null and the reward widgets keep their previous content.
			Bonus bonus = terror.Type.BonusWinAlly.Find((Bonus item) => item.DataIsMoney());
			if (bonus != null)
			{
				_money = bonus.DataAsMoney();
				_title.text = _money.Data.MoneyType.Title;
				_rewardPicture.sprite = _money.Data.MoneyType.LoadBigIconSprite();
				_rewardLabel.text = "+{0}".F(_money.Data.Money);
			}
			GameOverData gameOverData = context.GetFromContext<GameOverData>();
			AcceptData acceptData = context.GetFromContext<AcceptData>();
			string playerId = acceptData.PlayerId;
			GameOverData.DamagePercentInfo playerDamageInfo = gameOverData.DamageInfo.Find((GameOverData.DamagePercentInfo info) => info.PlayerId == playerId);
			// Damage rows are matched by player id. The local player's row supplies the group, and
			// the coop partner's row supplies the damage being measured.
			GameOverData.DamagePercentInfo hostDamageInfo = gameOverData.DamageInfo.Find((GameOverData.DamagePercentInfo info) => info.PlayerId == userInfo.CoopInformation.UserId);
			_allyProfileButton.Initialize(userInfo.CoopInformation.UserId, false);
			bool hasDominationBonus = false;
			if (playerDamageInfo != null && hostDamageInfo != null)
			{
				int damage = hostDamageInfo.Damage;
				Groups playerGroup = playerDamageInfo.Group;
				// The sum covers only rows in the local player's group. Example: partner 300 and
				// local player 700 in the same group sum to 1000, which gives 30 percent; that is
				// below 50, so the bonus is granted.
				int inSum = gameOverData.DamageInfo.FindAll((GameOverData.DamagePercentInfo player) => player.Group == playerGroup).Sum((GameOverData.DamagePercentInfo item) => item.Damage);
				int damagePercent = Mathf.RoundToInt((float)(100 * damage) / inSum);
				_damageInfo.text = GeneratorUtils.GetPhrase(_storage, "VictoryCoopProfitLbl").F(damagePercent);
				_receivedDominationReward = damagePercent < 50;
				if (_receivedDominationReward)
				{
					hasDominationBonus = true;
					// Follows the same formula as the bonus in OnShowInformationPopup, so the
					// label matches the amount the popup subtracts. This branch reads _money
					// without a check, so a money bonus must have been found.
					int dominationBonusMoney = Mathf.RoundToInt(_money.Data.Money * _storage.TerrorsSettings.DominationBonus / 100f);
					_dominationRewardBonus.text = GeneratorUtils.GetPhrase(_storage, "CoopVictory_BonusText").F(dominationBonusMoney, _money.Data.MoneyType.Code);
				}
			}
			else
			{
				// Without both damage rows, the share shows as 0 and no bonus flag is set.
				_damageInfo.text = GeneratorUtils.GetPhrase(_storage, "VictoryCoopProfitLbl").F(0);
			}
			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetBool("isBonus", hasDominationBonus);
			}
			CommandsStreams.Main.OnNext<Action<RenderTexture>>("GameplayImageEffects.EVENT_GET_TEXTURE", OnGetTexture);
		}

		private void Update()
		{
			// The texture is requested every frame. OnGetTexture ignores null, so the image keeps
			// the last texture until a non-null one arrives.
			CommandsStreams.Main.OnNext<Action<RenderTexture>>("GameplayImageEffects.EVENT_GET_TEXTURE", OnGetTexture);
		}

		private void OnGetTexture(RenderTexture texture)
		{
			if (texture != null)
			{
				_rawImage.texture = texture;
			}
		}
	}
}
