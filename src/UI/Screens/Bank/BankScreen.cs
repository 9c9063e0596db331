/*
 * Builds the bank screen's lists of offers from the user's bank state and the static storage.
 * InitWithContext closes the screen on the next late update when the bank is turned off in the
 * economic settings. Otherwise it subscribes to payment updates and to changes in the available
 * items list, so that either event reruns UpdateSlots, and then fills the screen once. UpdateSlots
 * refreshes the video and premium slots, then picks purchasable top-location common and one-time
 * offers, sorts them by slot and splits them between two containers. It then fills the social
 * container with link-paid one-time offers and points the scroll hint at the last of them.
 */
using System;
using System.Linq;
using ServerData;
using ServerSide;
using System.Collections.Generic;
using Common.Scheduler;
using Tools;
using Tools.MRGS;
using UIExtension.Mono;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using BankItem = ServerData.BankItem;


namespace UI.Screens.Bank
{
	[UiScreen(Type = ScreenType.Bank)]
	public class BankScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		private ContainerManager _commonOffersContainer;
		[SerializeField]
		private ContainerManager _oneTimeOffersContainer;
		[SerializeField]
		private ContainerManager _socialOffersContainer;

		[SerializeField]
		private VideoOffer _videoOffer;
		[SerializeField]
		private PremiumOffer _premiumOffer;
		[SerializeField]
		private ScrollToSocialOffers _scrollToSocialOffers;

		private CompositeDisposable _subscriptions;

		private Storage _storage;


		public void InitWithContext(object context)
		{
			// Cached here because UpdateSlots reads _storage for the fallback list and the social
			// list, so InitWithContext must run before any UpdateSlots call.
			_storage               = Storage.GetStorage();
			if (!_storage.EconomicSettings.BankEnabled)
			{
				// Closing is handed to the scheduler's late update rather than done inside this
				// init call. The early return skips the subscriptions, so _subscriptions stays
				// null on this path.
				var action = ScheduledActionFactory.CreateCurrentFrameAction(
					() => { UIManager.CloseScreen(ScreenType.Bank); });
				CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", action);
				return;
			}
			// Both subscriptions lead to a full rebuild through UpdateSlots. No partial update is
			// done.
			_subscriptions = new CompositeDisposable {
				CommandsStreams.Main.Subscribe("BankPayments.BankPaymentsUpdated", UpdateSlots),
				ServerSide.UserInfo.GetUserInfo().Bank.AvailableBankItems.Subscribe(OnBankItemsChange)
			};
			// Fills the containers once on open. Later refreshes come only from the two
			// subscriptions.
			UpdateSlots();

            // ItemsAlphaInitializer is optional on this object. When it is present, it runs after
            // UpdateSlots has filled the containers.
            var controller = GetComponent<ItemsAlphaInitializer>();
            if (controller != null)
            {
                controller.InitializeItemsAlpha();
            }
        }

		/// <summary>
		/// The command kind and the new array are ignored, because any change to the list triggers
		/// the same full rebuild.
		/// </summary>
		private void OnBankItemsChange(ReactiveListCommand command, ConsumableBankItem[] bankItems)
		{
			UpdateSlots();
		}

		private void OnDisable()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void UpdateSlots()
		{
			var userInfo = ServerSide.UserInfo.GetUserInfo();
			_videoOffer.UpdateSlot();
			// The premium slot is shown only after the HQ button has been unlocked in the
			// interface locker state.
			var premiumEnabled = userInfo.InteraceLockerState
				.IsItemUnlocked(InterfaceLockersState.UnlockableItems.HQButton);
			_premiumOffer.gameObject.SetActive(premiumEnabled);
			_premiumOffer.UpdateSlot();
			var commonsOffers = new List<ConsumableBankItem>();
			// An available item is kept only if its location is top, its type is common or
			// one-time offer, and the user's bank reports that it can still be bought.
			foreach (var availableBankItem in userInfo.Bank.AvailableBankItems) {
				var storageItem = availableBankItem.StorageItem;
			    if (storageItem.Location != BankItem.LocationE.top) {
			        continue;
			    }

                if (storageItem.Type != BankItem.TypeE.common && storageItem.Type != BankItem.TypeE.oneTimeOffer) {
			        continue;
			    }

                if (!userInfo.Bank.CanBuy(storageItem )) {
			        continue;
			    }
				commonsOffers.Add(availableBankItem);
			}
			// Fallback used when the user has no available items at all. The same three filters
			// run over every storage item, and each surviving item is wrapped in a
			// ConsumableBankItem with an empty string as its second argument.
			if (userInfo.Bank.AvailableBankItems.Count == 0) {
				foreach (var bankItem in _storage.BankItems.Values.ToList()) {
				    if (bankItem.Location != BankItem.LocationE.top) {
				        continue;
				    }

				    if (bankItem.Type != BankItem.TypeE.common && bankItem.Type != BankItem.TypeE.oneTimeOffer) {
				        continue;
				    }

                    if (!userInfo.Bank.CanBuy( bankItem)) {
				        continue;
				    }

					// commonsOffers starts empty in this branch, so the id check only stops two
					// storage entries that share an id from producing two slots.
					if (commonsOffers.All(item => item.StorageItem.Id != bankItem.Id))
					{
						commonsOffers.Add(new ConsumableBankItem(bankItem, string.Empty));
					}
				}
			}

			// Sorts by ascending Slot, which sets the display order: slots 4, 1, 2 become 1, 2, 4.
			// List.Sort is not stable, so items with equal slots may swap places between rebuilds.
			commonsOffers.Sort((a, b) => a.StorageItem.Slot.CompareTo(b.StorageItem.Slot));

			// Both containers are emptied before refilling, so repeated rebuilds do not stack
			// duplicate items.
			_commonOffersContainer.Clear();
			_oneTimeOffersContainer.Clear();
			foreach (var commonsOffer in commonsOffers) {
				// Only common and one-time offers pass the filters above, so anything that is not
				// common goes to the one-time container. Moving each new object to the last
				// sibling keeps the sorted order in the hierarchy.
				var newOffer = (commonsOffer.StorageItem.Type == BankItem.TypeE.common ? _commonOffersContainer : _oneTimeOffersContainer).AddPrefabItem();
				newOffer.GetComponent<ResourceOffer>().UpdateSlot(commonsOffer);
				newOffer.transform.SetAsLastSibling();
			}

			//Акции на сеть
			var bankItems = _storage.BankItems.Values.ToList().FindAll(item => {
			    // The social list reads storage directly instead of the user's available items. It
			    // keeps top-location one-time offers that have at least one link payment type and
			    // that the user can buy, ordered by slot.
			    if (item.Location != BankItem.LocationE.top) {
			        return false;
			    }
			    if (item.Type != BankItem.TypeE.oneTimeOffer) {
			        return false;
			    }

				var paymentType = item.PaymentTypes.Any(choiceItem => choiceItem.PaymentTypesIsLink());
				return paymentType && userInfo.Bank.CanBuy(item);
			}).OrderBy(item => item.Slot);

			_socialOffersContainer.Clear();
			_socialOffersContainer.FillWithItems(
				bankItems,
				(bankItem, go) => {
					go.GetComponent<SocialNetworkOffer>().UpdateSlot(bankItem);
					go.transform.SetAsLastSibling();
				});
			// With no social offers the target becomes null, and ScrollToSocialOffers then leaves
			// its visibility unchanged.
			_scrollToSocialOffers.TargetOffer =
				_socialOffersContainer.Objects.Count > 0 ? _socialOffersContainer.Objects.Last().transform : null;
		}

		/// <summary>
		/// Top one-time offers paid through a link that the user can still buy, by slot.
		/// </summary>
		public static IEnumerable<BankItem> GetAvailSocialOffers()
		{
			// Applies the same filters as the social list in UpdateSlots. The query is lazy, so
			// CanBuy runs when the result is enumerated, not when this method is called.
			var userInfo = ServerSide.UserInfo.GetUserInfo();
			return Storage.GetStorage().BankItems.Values
				.Where(item => item.Location == BankItem.LocationE.top && item.Type == BankItem.TypeE.oneTimeOffer)
				.Where(item => item.PaymentTypes.Any(choiceItem => choiceItem.PaymentTypesIsLink()) && userInfo.Bank.CanBuy(item))
				.OrderBy(item => item.Slot);
		}

		private void InitializeContainerManagers(params ContainerManager[] containerManagers)
		{
			foreach (var manager in containerManagers)
				manager.DestroyOnRemove = true;
		}
	}
}
