/*
 * Displays one reward cell of an offer: its icon, amount text, an animator ItemState and, on
 * click, a detail screen. Initialize dispatches on the reward's fields in the order Guard, Item
 * (pieces handled separately), Money, then Premium. Each branch sets the state, label, icon and a
 * ContextHolder. OnClick hands off to that ContextHolder, which builds the screen context and
 * either opens a screen or, for recipe contexts, shows the outcome item's piece popup.
 */
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;
using Common.AnimationUtils;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
  public class MultiOfferScreenRewardItem : MonoBehaviour
  {
    [SerializeField] private Image _icon;
    [SerializeField] private Text _money;
    [SerializeField] private AnimatorWrapper _animator;
    [SerializeField] private ResourceRotationSettings[] _resourceRotations;
    [SerializeField] private Image _gradeIcon;
    private ContextHolder _contextHolder;
    /// <summary>
    /// Each value is passed to the animator as the ItemState integer.
    /// </summary>
    private enum State
    {
      Other = 0,
      Shield = 1,
      Premium = 2,
      Piece = 3,
      ItemWithGrade = 4,
    }

    /// <summary>
    /// The cell is reused, so the state, icon rotation and amount visibility are reset before the
    /// branch for this reward runs.
    /// </summary>
    public void Initialize(IReward reward, bool mult = false,  bool showAmount = true)
    {
      SetAnimatorState(State.Other);
      var userInfo = UserInfo.GetUserInfo();
      _animator.SetBool("isSelect", reward.Special);
      _money.gameObject.SetActive(showAmount);
      _icon.transform.localRotation = Quaternion.identity;

      if (reward.Guard != null) Initialize(reward.Guard);
      else if (reward.Item != null)
        if (reward.Item.TypeIsPiece()) InitializePiece(userInfo, reward.Item, reward.Count);
        else Initialize(userInfo, reward.Item, reward.Count);
      else if (reward.Money != null) Initialize(userInfo, reward.Money, reward.Count, mult);
      else if (reward.Premium != null) Initialize(reward.Premium);
    }

    private void Initialize(Bonus.Guard guard)
    {
      SetAnimatorState(State.Shield);
      _money.text = Utils.ToDaysTimerString(guard.Duration);
      _contextHolder = new ContextHolder(ScreenType.ShieldInfo);
    }

    private void Initialize(UserInfo userInfo, Item item, int count)
    {
      Func<object> contextGetter = null;

      // Weapons, armor and helicopter mods use the graded layout. The grade icon is set only when
      // _gradeIcon is assigned and the item has an actual class.
      var forges = item.IsWeapon() || item.IsArmor() || item.TypeIsHelicopterMod();
      if(forges)
      {
        SetAnimatorState(State.ItemWithGrade);
      }

      if (forges && _gradeIcon != null && item.GetActualClass() != null)
      {
        _gradeIcon.sprite = StorageAtlasExt.LoadIconSprite(item.GetActualClass());
      }

      // Evaluated at click time, so the info screen gets the owned count as it is then, or 0 if
      // the user owns none.
      contextGetter = () =>
      {
        var itemInfo = userInfo.Items.Find(x => x.Item == item);
        return Utils.WrapToContext(item, itemInfo != null ? itemInfo.Count.CurrentValue : 0);
      };

      _icon.sprite = item.LoadSprite();
      _money.text = count.ToString();
      _contextHolder = new ContextHolder(item.GetInfoScreenType(), contextGetter);
    }

    /// <summary>
    /// A piece is shown as the item its recipe produces: the first recipe that lists the piece
    /// supplies the outcome icon, the grade and a recipe context. Without a recipe, the piece
    /// itself is shown, with its owned count read now rather than at click.
    /// </summary>
    private void InitializePiece(UserInfo userInfo, Item item, int count)
    {
      object context;
      var recipes = Storage.GetStorage().ItemRecipes.Values;
      var recipe = recipes.FirstOrDefault(
        r => r.Items.Any(
          pieceItem => pieceItem.Key == item));

      // Read before item may be replaced by the recipe outcome, so the screen type stays the
      // piece's own.
      var screenType = item.GetInfoScreenType();
      WeaponsClass showedGrade = null;

      if (recipe != null)
      {
        item = recipe.OutcomeItem;
        context = Utils.WrapToContext(recipe);
        showedGrade = recipe.GetShowedGrade();
      }
      else
      {
        var itemInfo = userInfo.Items.Find(x => x.Item == item);
        context = Utils.WrapToContext(item, itemInfo != null ? itemInfo.Count.CurrentValue : 0);
        showedGrade = itemInfo != null
          ? itemInfo.Item.GetActualClass()
          : null;
      }

      if (_gradeIcon != null && showedGrade != null)
      {
        _gradeIcon.sprite = StorageAtlasExt.LoadIconSprite(showedGrade);
      }
      SetAnimatorState(State.Piece);
      _icon.sprite = item.LoadSprite();
      _money.text = count.ToString();
      _contextHolder = new ContextHolder(screenType, () => context);
    }

    private void Initialize(UserInfo userInfo, MoneyType money, int count, bool mult)
    {
      SetAnimatorState(State.Other);

      // Scalable currencies apply the user's reward multiplier, and the cast truncates toward
      // zero. For example, 3 with a multiplier of 1.5 gives 4.5, which shows as 4.
      if (mult && money.Scalable)
      {
        var mul = UserInfo.GetUserInfo().GetCurrentRewardMultiplier();
        count = (int) (count * mul);
      }
      _money.text = count.ToString();
      _icon.sprite = StorageAtlasExt.LoadBigIconSprite(money);

      ResourceRotationHelper.Rotate(_icon.transform, (AdminInfo.MoneyCodes) money.Code, _resourceRotations);
      _contextHolder = new ContextHolder(ScreenType.ResourceInfoPopup,
        () => Utils.WrapToContext(money, userInfo.GetMoney(money.Code).Count.CurrentValue));
    }

    private void Initialize(Bonus.Premium premium)
    {
      SetAnimatorState(State.Premium);
      _money.text = Utils.ToPremiumDaysString(premium.Duration);
      _contextHolder = new ContextHolder(ScreenType.PremiumPopup);
    }

    private void SetAnimatorState(State state)
    {
      _animator.SetInteger("ItemState", (int)state);
    }

    /// <summary>
    /// Delays building the context until click. A recipe context bypasses _screenType and shows the
    /// outcome item's piece popup instead.
    /// </summary>
    private sealed class ContextHolder
    {
      private readonly ScreenType _screenType;
      private readonly Func<object> _contextGetter;

      public ContextHolder(ScreenType screenType, Func<object> contextGetter = null)
      {
        _screenType = screenType;
        _contextGetter = contextGetter;
      }

      public void OpenScreen()
      {
        object context = null;
        if (_contextGetter != null)
        {
          context = _contextGetter();
        }

        var recipe = context as ItemRecipes;
        if (recipe != null)
        {
          recipe.OutcomeItem.ShowPieceItemPopup(Storage.GetStorage(), null);
        }
        else
        {
          UIManager.OpenScreen(_screenType, context);
        }
      }
    }

    [UsedImplicitly]
    public void OnClick()
    {
      // Null until an Initialize branch has run.
      if (_contextHolder != null)
        _contextHolder.OpenScreen();
    }
  }
}
