/*
 * Fills one reward slot. Initialize(BonusLogItem) sorts the bonus into money, technology or skill,
 * sets the icon and text, and writes the animator's ItemState integer. Initialize(State) sets a
 * state and the animator integer without bonus data. OnClick opens an information screen chosen
 * first by the state and then by whichever bonus field is set.
 */
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace UI.Screens.MissionRewards {
  public class DroneRewardItem : MonoBehaviour {
    [SerializeField]
    private Image            _icon;

    [SerializeField]
    private Text             _money;

    [SerializeField]
    protected Animator       _animator;

    private BonusMoneyInfo      _moneyBonus;
    private BonusTechnologyInfo _technologyBonus;
    private BonusSkillInfo _skillBonus;

    private State _state;

    public void Initialize(BonusLogItem bonusLogItem, bool mult = false) {
      // Clearing all three fields keeps OnClick from acting on a bonus left over from a previous
      // call.
      _moneyBonus          = null;
      _technologyBonus     = null;
      _skillBonus          = null;

      if (bonusLogItem is BonusMoneyInfo) {
        _moneyBonus = bonusLogItem as BonusMoneyInfo;
        var currentValue = _moneyBonus.Value;
        // The multiplier applies only when mult is true and the money type is scalable; a value of
        // 150 at 1.5 shows 225, with any fraction cut off by the int cast.
        if (mult && _moneyBonus.MoneyType.Scalable) {
          var multiplier = UserInfo.GetUserInfo().GetCurrentRewardMultiplier();
          currentValue    = (int)(currentValue * multiplier);
        }
        
        _money.text = currentValue.ToString();
        _icon.sprite = StorageAtlasExt.LoadBigIconSprite(_moneyBonus.MoneyType);
        _animator.SetInteger("ItemState", 0);
        _state = State.Money;
      } else if (bonusLogItem is BonusTechnologyInfo) {
        _technologyBonus = bonusLogItem as BonusTechnologyInfo;
        _icon.sprite = AtlasManager.Load(_technologyBonus.Technology.Picture);
        _animator.SetInteger("ItemState", 2);
        _state = State.Technology;
      }
      else if (bonusLogItem is BonusSkillInfo) {
        _skillBonus = bonusLogItem as BonusSkillInfo;
        _icon.sprite = AtlasManager.Load(_skillBonus.Skill.Icon);
        _animator.SetInteger("ItemState", 4);
        _money.text = _skillBonus.Value.ToString();
        _state = State.ScienceProgress;
      }
    }

    public void Initialize(State state) {
      _state = state;
      _animator.SetInteger("ItemState", (int) state);
    }

    [UsedImplicitly]
    public void OnClick() {
      // Stash, Exp and ScienceProgress open fixed screens; any other state falls through to the
      // bonus field checks.
      if (_state == State.Stash) {
        UIManager.OpenScreen(ScreenType.StashChestInformation);
      } else if (_state == State.Exp) {
        UIManager.OpenScreen(ScreenType.ExpRewardInformation);
      } else if (_state == State.ScienceProgress) {
        UIManager.OpenScreen(ScreenType.ScienceProgressInformation);
      } else if (_moneyBonus != null) {
        // User money is matched by the string form of the code; if there is no entry, the popup
        // shows 0.
        ServerSide.UserInfo.MoneyCount money = ServerSide.UserInfo.GetUserInfo().Money.Find(money1 => money1.Code == _moneyBonus.MoneyType.Code.ToString());
        var currentValue = 0;
        if (money != null) {
          currentValue = money.Count.CurrentValue;
        }

        UIManager.OpenScreen(ScreenType.ResourceInfoPopup,
                              Utils.WrapToContext(_moneyBonus.MoneyType,
                                                  currentValue));

      } else if (_technologyBonus != null) {
        UIManager.OpenScreen(ScreenType.TechnologyInfoPopup,
                              Utils.WrapToContext(_technologyBonus.Technology));
      }
    }

    /// <summary>
    /// The values double as animator ItemState integers, which is why Stash and Exp sit at 1 and 3,
    /// between money and technology.
    /// </summary>
    public enum State {
      Money = 0,
      Technology = 2,
      Stash = 1,
      Exp = 3,
      ScienceProgress = 4
    }
  }
}
