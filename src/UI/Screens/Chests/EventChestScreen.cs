/*
 * Screen for buying event chests. InitWithContext takes the ChestInfo from the context and closes
 * the screen if there is no active chest event or it has no description. Otherwise it fills the
 * title, description, icons, reward icon layout, both purchase variants and the bundle price.
 * While enabled it rebuilds the offer slots on bank, payment and chest updates, and closes itself
 * when the chest event ends. The solo button's cooldown state is refreshed every frame, and
 * clicking a link in the description opens a piece popup for the event item.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Chests;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools;
using Tools.MRGS;
using TMPro;
using UI.Screens.Bank;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Chest screen for purchase event chests that displayed in the special event window
    /// </summary>
    [UiScreen(Type = ScreenType.EventChest)]
    public class EventChestScreen : MonoBehaviour, IInitWithContext, IPointerClickHandler
    {
        /// <summary>
        /// Hashed once so the animator parameter is not looked up by name every frame.
        /// </summary>
        private static readonly int IsCooldown = Animator.StringToHash("isCooldown");

        [SerializeField]
        private Text _title;

        [SerializeField]
        private TextMeshProUGUI _description;

        [SerializeField]
        private SetPhrase _openSoloLabel;

        [SerializeField]
        private SetPhrase _openMultLabel;

        [SerializeField]
        private Image _chestIcon;

        [SerializeField]
        private Image _rewardIcon;

        [SerializeField]
        private Text _openSoloButtonCooldownValue;

        [SerializeField]
        private Animator _openSoloButtonAnimator;

        [SerializeField]
        private Text _openMultButtonPrice;

        [SerializeField]
        private ContainerManager _eventGemsOfferContainer;

        [SerializeField]
        private ContainerManager _eventFreeChestOfferContainer;

        /// <summary>
        /// Set by InitWithContext and null until then, which SetSoloBuyButtonState checks for.
        /// </summary>
        private ChestInfo _chest;

        private ServerData.Events _storageEvent;

        private Storage _storage;

        private CompositeDisposable _subscriptions;

        private UserInfo _userInfo;

        private UserInfo UserInfo
        {
            get { return _userInfo ?? (_userInfo = UserInfo.GetUserInfo()); }
        }

        private void OnEnable()
        {
            // Created on each enable and disposed on disable, so updates are only handled while
            // the screen is active; each update source rebuilds all slots.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("MrgsBankController.EventProductsLoaded", UpdateSlots),
                CommandsStreams.Main.Subscribe("BankPayments.BankPaymentsUpdated", UpdateSlots),
                UserInfo.Bank.AvailableBankItems.Subscribe((a, b) =>
                {
                    UpdateSlots();
                }),
                CommandsStreams.Main.Subscribe("UserChests.OnChestsUpdated", UpdateSlots),
                CommandsStreams.Main.Subscribe("OfferButtonsController.ChestEventFinished", CloseScreen)
            };
        }

        public void InitWithContext(object context)
        {
            _chest = context.GetFromContext<ChestInfo>();
            
            // The title is set before the event checks, so it is filled in even when the screen
            // then closes.
            _title.text = _chest.Chest.Title.ToUpper();

            _storage = Storage.GetStorage();

            var events = UserInfo.Events;
            if (!events.HasActiveChestEvents)
            {
                CloseScreen();
                return;
            }

            _storageEvent = events.ActiveChestStorageEvent;

            if (_storageEvent == null || _storageEvent.Description == null)
            {
                CloseScreen();
                return;
            }

            // With no event item, the description phrase is formatted with an empty item title.
            var item = _storageEvent.Item == null ? string.Empty : _storageEvent.Item.Title;
            _description.text = _storage.GetPhrase(_storageEvent.Description.Code).F(item);

            _chestIcon.sprite = AtlasManager.Load(_chest.Chest.ChestSprite);
            _rewardIcon.sprite = AtlasManager.Load(_chest.Chest.RewardSprite);

            var rewardIconTransform = _rewardIcon.transform as RectTransform;
            // Reward icon size and horizontal position come from the event's rect settings; the
            // vertical anchored position is kept.
            rewardIconTransform.sizeDelta = new Vector2(_storageEvent.RectSettings.SizeDeltaX, _storageEvent.RectSettings.SizeDeltaY);

            rewardIconTransform.anchoredPosition = rewardIconTransform.anchoredPosition.ChangeX(_storageEvent.RectSettings.AnchoredPositionX);

            // Needs at least two variants: index 0 drives the solo label, and index 1 drives the
            // multi label, bundle price and bundle purchase.
            var variants = _chest.Chest.BehaviourAsEvent().Variants;
            _openSoloLabel.UpdatePhrase(variants[0].Count);
            _openMultLabel.UpdatePhrase(variants[1].Count);

            SetSoloBuyButtonState();

            // The bundle price is the single open price times the bundle count, e.g. 50 per chest
            // and 10 chests gives 500.
            _openMultButtonPrice.text = (_chest.Chest.OpenPrice.Data.Money * variants[1].Count).ToString();

            UpdateSlots();
        }

        /// <summary>
        /// Clears both containers and rebuilds every offer. Offers with a money bonus go to the
        /// gems container, offers with a free-chest bonus go to the free-chest container, and
        /// others are logged and skipped.
        /// </summary>
        private void UpdateSlots()
        {
            _eventGemsOfferContainer.Clear();
            _eventFreeChestOfferContainer.Clear();

            var offers = GetOffers();

            for (var i = 0; i < offers.Count; i++)
            {
                var offer = offers[i];

                ContainerManager container = null;

                if (offer.StorageItem.FindMoneyBonus() != null)
                {
                    container = _eventGemsOfferContainer;
                }
                else if (offer.StorageItem.FindFreeChestOpenBonus() != null)
                {
                    container = _eventFreeChestOfferContainer;
                }
                else
                {
                    Debug.LogWarning("Cant display offer, not supported type");
                }

                if (container != null)
                {
                    var button = container.AddPrefabItem();
                    // The sibling index is the offer's position in the combined, slot-sorted list.
                    button.transform.SetSiblingIndex(i);
                    button.GetComponent<EventOffer>().UpdateSlot(offer);
                }
            }
        }

        /// <summary>
        /// Takes the player's available bank items whose location is the event and sorts them by
        /// slot. If there are none, builds slots directly from the storage bank items listed in the
        /// event's payments.
        /// </summary>
        private List<ConsumableBankItem> GetOffers()
        {
            var offers = new List<ConsumableBankItem>();
            foreach (var item in UserInfo.Bank.AvailableBankItems)
            {
                var storageItem = item.StorageItem;
                if (storageItem.Location != BankItem.LocationE.@event)
                {
                    continue;
                }
                offers.Add(item);
            }
            offers.Sort((a, b) => a.StorageItem.Slot.CompareTo(b.StorageItem.Slot));

            if (offers.Count == 0 && _storageEvent != null)
            {
                foreach (var paymentId in _storageEvent.Payments)
                {
                    var storageItem = _storage.BankItems[paymentId];
                    var slot = new ConsumableBankItem(storageItem, string.Empty);
                    offers.Add(slot);
                }
            }
            return offers;
        }

        /// <summary>
        /// Does nothing when there is no event item or when the pointer is not over a link in the
        /// description.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var item = _storageEvent.Item;
            var storage = _storage;
            if (item == null)
            {
                return;
            }

            var linkIndex = TMP_TextUtilities.FindIntersectingLink(_description, Input.mousePosition, UiCamera.GetUiCamera());
            if (linkIndex == -1)
            {
                return;
            }
            item.ShowPieceItemPopup(storage);
        }

        /// <summary>
        /// Polled every frame because availability and the remaining cooldown change over time.
        /// </summary>
        private void Update()
        {
            SetSoloBuyButtonState();
        }

        private void CloseScreen()
        {
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.EventChest);
        }

        private void SetSoloBuyButtonState()
        {
            if (_chest == null)
            {
                return;
            }

            // Sets the cooldown flag only when it disagrees with availability, e.g. an available
            // chest with isCooldown true gets it set to false; while unavailable, the remaining
            // cooldown text is also written.
            var isCooldown = _openSoloButtonAnimator.GetBool(IsCooldown);
            var isChestAvailable = _chest.IsAvailable;
            if (isCooldown == isChestAvailable)
            {
                _openSoloButtonAnimator.SetBool(IsCooldown, !isChestAvailable);
            }

            if (!isChestAvailable)
            {
                _openSoloButtonCooldownValue.text = _chest.Cooldown.ToAdaptiveString();
            }
        }

        [UsedImplicitly]
        public void OnClickOpenChest()
        {
            // Opens the chest screen for this chest, passing the event-chest flags.
            ChestBankView.OpenChestScreen(_chest.Id, true, true);
        }

        [UsedImplicitly]
        public void OnClickBuySoloChest()
        {
            _chest.BuyChest(null, true);
        }

        [UsedImplicitly]
        public void OnClickBuyMultChests()
        {
            var chestCount = _chest.Chest.BehaviourAsEvent().Variants[1].Count;
            // Uses the same bundle count as variant 1, so the purchase matches the price shown on
            // the multi button.
            _chest.BuyChests(null, chestCount, false, true);
        }

        private void OnDisable()
        {
            // Drops all subscriptions made in OnEnable.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
