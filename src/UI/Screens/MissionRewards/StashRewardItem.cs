/*
 * One reward cell in the stash screen. Initialize sets the Animator's "ItemState" and fills the
 * icon and text for a money or technology bonus, or shows the chest state. OnClick opens the
 * matching information screen using whichever bonus Initialize stored.
 */
namespace UI.Screens.MissionRewards {
	using Assets.Scripts.Common;

	using JetBrains.Annotations;

	using ServerData;

	using ServerSide;
	using ServerSide.Responces;

	using Tools;

	using UnityEngine;
	using UnityEngine.UI;

	public class StashRewardItem : MonoBehaviour {
		[SerializeField]
		Image _icon;

		[SerializeField]
		Text _money;

		[SerializeField]
		Animator _animator;

		BonusMoneyInfo _moneyBonus;
		BonusTechnologyInfo _technologyBonus;
		bool _isChest;

		public enum State {
			Money = 0,
			Stash = 1,
			Technology = 2,
		}

		public void Initialize(BonusLogItem bonusLogItem, bool isStash){
			// Reset first so a pooled view that is reused does not keep the previous reward's
			// bonus or chest flag.
			_moneyBonus = null;
			_technologyBonus = null;
			_isChest = false;
			if (isStash){
				_isChest = true;
				_animator.SetInteger("ItemState", (int) State.Stash);
			} else{
				// Bonus types other than money or technology leave the visuals unchanged, and a
				// click then does nothing.
				if (bonusLogItem is BonusMoneyInfo){
					_moneyBonus = bonusLogItem as BonusMoneyInfo;
					_money.text = _moneyBonus.Value.ToString();
					_icon.sprite = _moneyBonus.MoneyType.LoadBigIconSprite();
					_animator.SetInteger("ItemState", (int) State.Money);
				}
				else if (bonusLogItem is BonusTechnologyInfo){
					_technologyBonus = bonusLogItem as BonusTechnologyInfo;
					_icon.sprite = AtlasManager.Load(_technologyBonus.Technology.Picture);
					_animator.SetInteger("ItemState", (int) State.Technology);
				}
			}
		}

		[UsedImplicitly]
		public void OnClick(){
			if (_isChest){
				UIManager.OpenScreen(ScreenType.StashChestInformation, null);
			} else {
				if (_moneyBonus != null){
					// Looks up the user's balance for this money type by its code string. The
					// count stays 0 if the user has no entry.
					ServerSide.UserInfo.MoneyCount money= ServerSide.UserInfo.GetUserInfo().Money.Find(money1 => money1.Code == _moneyBonus.MoneyType.Code.ToString());
					int count = 0;
					if (money != null){
						count = money.Count.CurrentValue;
					}
					UIManager.OpenScreen(ScreenType.ResourceInfoPopup, Utils.WrapToContext(_moneyBonus.MoneyType, count));
				}
				else if (_technologyBonus != null) {
					UIManager.OpenScreen(ScreenType.TechnologyInfoPopup, Utils.WrapToContext(_technologyBonus.Technology));
				}
			}
		}
	}
}
