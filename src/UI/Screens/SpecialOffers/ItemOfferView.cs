/*
 * Shows one weapon, companion or armor offer screen, either for a special offer the user can buy
 * or for an item built from a recipe. InitWithContext clears per-screen state and picks the mode
 * from whether the context item has a recipe. It then sets the animator state, fills the labels
 * and optional rows through SetItem, and last asks loaders over CommandsStreams.Main to display
 * the 3D model. _subscriptions holds the offers-updated listener and is disposed both on re-init
 * and on disable. The static BuyOffer pays either through a store SKU or with in-game currency
 * through a server command.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;
using UI.Screens;
using UI.Screens.Common;
using UI.Screens.InfoPopup;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.SpecialOffers
{
  /// <summary>
  /// The three UiScreen attributes register this one view for weapon, companion and armor offers,
  /// and ShowModel picks the camera target for each item kind.
  /// </summary>
  [UiScreen(Type = ScreenType.WeaponOfferScreen)]
  [UiScreen(Type = ScreenType.CompanionOfferScreen)]
  [UiScreen(Type = ScreenType.ArmorOfferScreen)]
  public sealed class ItemOfferView : MonoBehaviour, IInitWithContext
  {
    [SerializeField] private Animator _animator;
    [SerializeField] private OfferPriceButton _priceButton;

    [SerializeField, Space] private ItemQualityPanel _qualityPanel;
    [SerializeField] private Text _firstNameLabel;
    [SerializeField] private Text _secondNameLabel;

    [SerializeField, Space] private GameObject _abilityRow;

    [SerializeField, Space] private GameObject _bonusAvatarRoot;
    [SerializeField] private Image _avatarImage;

    [SerializeField, Space] private GameObject _bundleRow;

    [SerializeField, Space] private GameObject _permanentBenefitRoot;
    [SerializeField] private Text _permanentBenefitLabel;

    [SerializeField, Space] private GameObject _evolutionBonusRoot;

    [SerializeField, Space] private RawImage _rawImage;
    [SerializeField] private RectTransform _modelPlaceholder;

    [SerializeField, Space]
    private GameObject _requirementsRoot;
    [SerializeField, Space] private ItemsComparatorView _comparatorView;
    [SerializeField, Space] private Text _partsCount;
    [SerializeField] private Text _buttonPhrase;

    /// <summary>
    /// Null in recipe mode. It is set only when the screen shows an offer the user can buy, and it
    /// is read by GetOfferId, InitAvatar, OnBuyClick, OnTryClick and OnOffersUpdated.
    /// </summary>
    private SpecialOfferInfo _offerInfo;
    private CompositeDisposable _subscriptions;
    private Item _item;
    private bool _isComparingMode;

    /// <summary>
    /// Hashed once, so SetInteger does not hash the parameter name on each call.
    /// </summary>
    private static readonly int State = Animator.StringToHash("State");

    private ItemRecipes _recipe;
    private UserInfo _userInfo;

    private UserInfo UserInfo
    {
      // Fetched on first access and cached, so later reads reuse the same instance.
      get { return _userInfo ?? (_userInfo = UserInfo.GetUserInfo()); }
    }

    /// <summary>
    /// Order matters here. _item must be assigned first because InitEvolutionBonus reads the field,
    /// not the parameter, and InitAvatar reads _offerInfo, which InitWithContext sets before this
    /// call.
    /// </summary>
    private void SetItem(IItemInfo itemInfo)
    {
      _item = itemInfo.Item;
      _firstNameLabel.text = _item.FirstName;
      _secondNameLabel.text = _item.SecondName;

      _qualityPanel.Init(itemInfo);
      InitBundle(_bundleRow, _item);
      InitAvatar(_offerInfo, _bonusAvatarRoot, _avatarImage);
      InitItemAbility(_item, _abilityRow);
      InitPermanentBonus(_item, _permanentBenefitRoot, _permanentBenefitLabel);
      InitEvolutionBonus();

      _comparatorView.Initialize(itemInfo);
    }

    public void InitWithContext(object context)
    {
      // The view is reused across openings, so fields left by a previous offer are cleared before
      // the new context is read.
      _offerInfo = null;
      _recipe = null;
      _isComparingMode = false;
      context = BaseInfoPopupView.GetNeededContext(context);

      var offerInfo = Utils.GetFromContext<SpecialOfferInfo>(context);
      var itemInfo = Utils.GetFromContext<IItemInfo>(context);
      // A recipe on the context item selects recipe mode, with a progress counter and a go-to
      // button. Otherwise the shown item comes from the offer's bonus.
      var haveRecipe = itemInfo != null && itemInfo.Recipe != null;

      _requirementsRoot.SetActive(haveRecipe);

      // Disposing the previous subscriptions first keeps a reopened screen from holding two
      // offers-updated listeners.
      Utils.Dispose(_subscriptions);
      _subscriptions = new CompositeDisposable();

      if (haveRecipe)
      {
        _recipe = itemInfo.Recipe;
        // Shows collection progress; for example, 2 collected of 5 required becomes "2/5".
        _partsCount.text = _recipe.GetCurrentRequiredItemsCount() + "/" + _recipe.GetRequiredItemsCount();
        SetRecipeButtonTitle(_buttonPhrase);
      }
      else
      {
        // Offer mode replaces whatever IItemInfo the context held with one built from the offer's
        // bonus item.
        var item = offerInfo.StorageOffer.GetItemFromBonus();
        itemInfo = item.CreateItemInfo();
        _offerInfo = offerInfo;

        StartCoroutine(Utils.CreateEnumerator(() => { _priceButton.Initialize(_offerInfo); }, 1));

        // Keeps the screen in step with the offer's status; see OnOffersUpdated.
        _subscriptions.Add(CommandsStreams.Main.Subscribe("SpecialOffers.EventOffersUpdated", OnOffersUpdated));
      }

      SetState();
      SetItem(itemInfo);

      // Runs after SetItem because ShowModel reads _item, which SetItem assigns.
      ShowModel(itemInfo);
    }

    /// <summary>
    /// Animator State is 0 for an offer, 1 when the recipe's receiving place can be reached, and 2
    /// when it cannot. For example, a recipe whose CanGoToReceivingPlace returns false gives 2.
    /// </summary>
    private void SetState()
    {
      var state = 0;
      if (_recipe != null)
        state = _recipe.CanGoToReceivingPlace() ? 1 : 2;
      _animator.SetInteger(State, state);
    }

    /// <summary>
    /// Returns the offer id. In recipe mode it searches for an offer by item, and it returns -1
    /// when no offer matches.
    /// </summary>
    private int GetOfferId()
    {
      var offerId = -1;
      if (_offerInfo == null)
      {
        var offer = OffersUtils.FindOfferByItem(_item);
        if (offer != null)
          offerId = offer.Id;
      }
      else
      {
        offerId = _offerInfo.StorageOffer.Id;
      }
      return offerId;
    }

    private void ShowModel(IItemInfo itemInfo)
    {
      CommandsStreams.Main.OnNext("SoundManager.EventOfferScreenSound", GetOfferId());

      // Each kind points the camera at _rawImage under its own screen type. Only companions and
      // armor set a model placeholder.
      if (_item.IsCompanion())
      {
        ScreenModelView.SetCameraTarget(_rawImage, ScreenType.CompanionOfferScreen);

        CommandsStreams.Main.OnNext("CompanionModelLoader.loadCompanionModel", itemInfo as CompanionInfo);
        CommandsStreams.Main.OnNext("BotModelLoader.SetModelPlaceholder", _modelPlaceholder);
        // Runs only in offer mode, because ShowNotCompletedDialog reads _offerInfo; recipe items
        // skip the dialog.
        if (itemInfo.Recipe == null)
          ShowNotCompletedDialog();
      }
      else if (_item.IsArmor())
      {
        ScreenModelView.SetCameraTarget(_rawImage, ScreenType.ArmorOfferScreen);
        CommandsStreams.Main.OnNext("PlayerArmorLoader.EventShowArmor", _item.Id, false);
        CommandsStreams.Main.OnNext("BotModelLoader.SetModelPlaceholder", _modelPlaceholder);
      }
      else if (_item.IsWeapon())
      {
        ScreenModelView.SetCameraTarget(_rawImage, ScreenType.WeaponOfferScreen);
        CommandsStreams.Main.OnNext("OfferWeaponModelController.loadWeapon", _item);
      }
    }

    /// <summary>
    /// Opens the offer's dialog at most until it is completed: nothing happens if the offer has no
    /// dialog or the user already completed it.
    /// </summary>
    private void ShowNotCompletedDialog()
    {
      var csDialog = _offerInfo.StorageOffer.Dialog;
      if (csDialog == null)
        return;

      if (UserInfo.CompletedDialogs.IsCompleted(csDialog.Id))
        return;

      UIManager.OpenScreen(ScreenType.Dialog, Utils.WrapToContext(csDialog), true, false);
    }

    /// <summary>
    /// All three camera targets are unset because the view does not track which kind it showed.
    /// Subscriptions are disposed and nulled, so a later dispose finds nothing left to release.
    /// </summary>
    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);

      ScreenModelView.UnsetCameraTarget(ScreenType.CompanionOfferScreen);
      ScreenModelView.UnsetCameraTarget(ScreenType.ArmorOfferScreen);
      ScreenModelView.UnsetCameraTarget(ScreenType.WeaponOfferScreen);
    }

    #region Event handlers

    [UsedImplicitly]
    public void ShowOrHideCompareMode()
    {
      // Each press flips the mode and fires the matching ShowCompare or HideCompare trigger.
      _isComparingMode = !_isComparingMode;
      _animator.SetTrigger(_isComparingMode ? "ShowCompare" : "HideCompare");
    }

    [UsedImplicitly]
    public void OnAbilityClick()
    {
      if (_item == null || _item.Ability == null)
        return;

      UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(_item));
    }

    [UsedImplicitly]
    public void OnKitClick()
    {
      if (!_item.IsIncludedInKit())
        return;

      UIManager.OpenScreen(ScreenType.ItemKit, Utils.WrapToContext(_item.GetKit()));
    }

    [UsedImplicitly]
    public void OnBuyClick()
    {
      BuyOffer(_offerInfo);
    }

    [UsedImplicitly]
    public void OnTryClick()
    {
      UIManager.OpenScreen(ScreenType.TestOfferPopup, Utils.WrapToContext(_offerInfo));
    }

    [UsedImplicitly]
    public void OnGotoScreenClick()
    {
      if (_recipe != null)
        _recipe.GoToItemReceivePlace(true);
    }

    private void SetRecipeButtonTitle(Text text)
    {
      if (_recipe == null)
        return;

      text.text = _recipe.GetRecipeButtonTitle();
    }

    #endregion

    /// <summary>
    /// Shows the avatar only when the offer's bonus list contains an avatar bonus; the first such
    /// bonus supplies the sprite. Recipe mode passes null, which hides the root.
    /// </summary>
    private static void InitAvatar(SpecialOfferInfo offerInfo, GameObject avatar, Image image)
    {
      if (offerInfo == null)
      {
        avatar.SetActive(false);
        return;
      }

      var bonus = offerInfo.StorageOffer.Bonus.Find(s => s.DataIsAvatar());
      var active = bonus != null;
      avatar.SetActive(active);
      if (active)
        image.sprite = (bonus.DataAsAvatar().AvatarId).LoadSprite();
    }

    private static void InitPermanentBonus(Item item, GameObject root, Text label)
    {
      // An empty CommonSkills yields a default pair with a null Key, which hides the row.
      // Otherwise only the first skill is shown.
      var permanentBonus = item.CommonSkills.FirstOrDefault();
      var active = permanentBonus.Key != null;
      root.SetActive(active);
      if (active)
        label.text = BenefitHelper.GetSkillPhrase(permanentBonus.Key.Code, permanentBonus.Value, item.Storage);
    }

    private static void InitItemAbility(Item item, GameObject abilityRow)
    {
      // The row's child view is initialized only when the row is shown, and InitBundle follows the
      // same pattern.
      var active = item.Ability != null;
      abilityRow.SetActive(active);
      if (active)
        abilityRow.GetComponent<ItemAbilityRowView>().Init(item);
    }

    private static void InitBundle(GameObject bundleRow, Item item)
    {
      var active = item.IsIncludedInKit();
      bundleRow.SetActive(active);
      if (active)
        bundleRow.GetComponent<ItemKitRowView>().Init(item);
    }

    private void InitEvolutionBonus()
    {
      _evolutionBonusRoot.SetActive(_item.HasPieces());
    }

    /// <summary>
    /// Closes the top screen when the current offer is gone from the user's list or is no longer
    /// Active. If every remaining offer is Rewarded, the SpecialOffers screen closes too, and an
    /// empty list counts as all Rewarded.
    /// </summary>
    private void OnOffersUpdated()
    {
      var reactiveList = UserInfo.SpecialOffers.Offers;
      var offerInfo = reactiveList
        .Find(offer => offer.StorageOffer.Id == _offerInfo.StorageOffer.Id);
      if (offerInfo == null || offerInfo.Status.CurrentValue != SpecialOfferInfo.StatusType.Active)
      {
        UIManager.CloseScreen(UIManager.GetTopScreen());
        if (reactiveList.All(x => x.Status.CurrentValue == SpecialOfferInfo.StatusType.Rewarded))
          UIManager.CloseScreen(ScreenType.SpecialOffers);
      }
    }

    /// <summary>
    /// Routes a purchase result to onSuccess or onFail.
    /// </summary>
    private static void BuyCallback(bool result, Action onSuccess = null, Action onFail = null)
    {
      if (result)
      {
        onSuccess.SafeInvoke();
      }
      else
      {
        onFail.SafeInvoke();
      }
    }

    /// <summary>
    /// Static, so other screens can buy an offer with their own callbacks. An active discount
    /// selects both the discounted SKU and the discounted price. A non-empty SKU means a store
    /// payment; otherwise the price is paid in in-game currency.
    /// </summary>
    public static void BuyOffer(SpecialOfferInfo offerInfo, Action onSuccess = null, Action onFail = null)
    {
      var offer = offerInfo.StorageOffer;
      var sku = offerInfo.IsDiscountActive ? offer.DiscountSku : offer.Sku;
      if (Utils.IsNonEmpty(sku))
      {
        CommandsStreams.Main.OnNext("BankPayments.eventBuyConsumableWithCallbacl", sku,
          (Action<bool>) (result =>
          {
            BuyCallback(result, onSuccess, onFail);
            // After a successful store purchase, an offer flagged HideIosPromoPayment has its
            // SKU's promoted product hidden in the bank SDK.
            if (result && offerInfo.StorageOffer.HideIosPromoPayment)
              MRGS.MRGSBank.getInstance().setPromoProductVisibility(sku, false, (_) => {});
          }), PaymentContext.Common);
      }
      else
      {
        var cost = offerInfo.IsDiscountActive ? offer.DiscountPrice : offer.Price;

        // When the user lacks the money, this returns without calling either onSuccess or onFail.
        if (!UserInfo.GetUserInfo().CheckEnoughMoney(cost, false))
          return;

        var command = new OfferBuyCommand(offer.Id)
        {
          OnSuccess = data => { onSuccess.SafeInvoke(); },
          OnError = err =>
          {
            UnityEngine.Debug.LogError(err);
            onFail.SafeInvoke();
          }
        };
        // A server error is logged and then reported through onFail.
        CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase) command);
      }
    }
  }
}
