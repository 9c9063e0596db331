/*
 * Shows a 3D model of the item granted by the first active special offer that has an item bonus,
 * or the default model when there is no such offer. While the controller is enabled, it listens to
 * the user's offer list. On each change it filters the offers again, takes the first item bonus,
 * and picks a prefab path by the item's kind (armor, companion or weapon) before asking the base
 * class to show it. OnInstanceCreated then sets animator parameters for the same kind. It reads
 * the _item field left by OnOffersChanged, so the two steps must run in that order.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Subjects;

namespace UI.Screens.SpecialOffers
{
	public class SpecialOfferHolographicModelController : AbstractHolographicModelController
	{
		private ServerSide.UserInfo _userInfo;

		private IDisposable _offersSubscription;

		/// <summary>
		/// Item of the offer last shown. OnInstanceCreated reads it to choose animator parameters.
		/// </summary>
		private Item _item;

		private void OnEnable()
		{
			_userInfo = ServerSide.UserInfo.GetUserInfo();
			// The subscription is disposed in OnDisable, so a disabled controller no longer reacts
			// to offer changes.
			_offersSubscription = _userInfo.SpecialOffers.Offers.Subscribe(OnOffersChanged);
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _offersSubscription);
		}

		private void OnOffersChanged(ReactiveListCommand listCommand, SpecialOfferInfo[] offers)
		{
			// The filter re-reads the full list from _userInfo and ignores the callback arguments.
			// It keeps only offers that are Active and have at least one item bonus.
			SpecialOfferInfo[] activeItemOffers = _userInfo.SpecialOffers.Offers.Where((SpecialOfferInfo info) => info.Status.CurrentValue == SpecialOfferInfo.StatusType.Active && info.StorageOffer.Bonus.Any((Bonus b) => b.DataIsItem())).ToArray();
			if (activeItemOffers.Any())
			{
				// Takes the first matching offer in list order, then the first item bonus inside
				// that offer.
				_item = activeItemOffers.First().StorageOffer.Bonus.First((Bonus bonus) => bonus.DataIsItem()).DataAsItem().Id;
				string prefabPath = string.Empty;
				if (_item.IsArmor())
				{
					prefabPath = _item.TypeAsArmor().BaseArmorPrefab;
				}
				else if (_item.IsCompanion())
				{
					prefabPath = _item.TypeAsCompanion().Bot.Unit.GetBasePrefabPath();
				}
				else if (_item.IsWeapon())
				{
					prefabPath = _item.UiPrefab;
				}
				// For an item that is none of the three kinds, the path stays empty and ShowModel
				// is not called.
				if (!string.IsNullOrEmpty(prefabPath))
				{
					ShowModel(prefabPath);
				}
			}
			else
			{
				ShowDefaultModel();
			}
		}

		protected override ScreenType GetScreenType()
		{
			return ScreenType.SpecialOffers;
		}

		protected override void OnInstanceCreated(GameObject model, string path)
		{
			Animator animator = model.GetComponent<Animator>();
			if (animator == null)
			{
				return;
			}
			// Rebind brings an uninitialized animator up before the parameters below are written
			// to it.
			if (!animator.isInitialized)
			{
				animator.Rebind();
			}
			if (_item.IsArmor())
			{
				animator.SetInteger("interface", 1);
			}
			else if (_item.IsCompanion())
			{
				animator.SetInteger("interface", 0);
			}
			else if (_item.IsWeapon())
			{
				animator.SetBool("isAtBase", true);
			}
			// The restorer records the parameter values that were just set on this model.
			model.AddComponent<MecanimAnimatorParametersRestorer>().SaveState();
		}
	}
}
