/*
 * Scrolling screen that lists special offers, built on VirtualList. While enabled it subscribes to
 * the user's offer list. Every change builds a fresh OffersAdapter snapshot, hands it to
 * SetAdapter, and sets the animator's isOffer flag when the snapshot is not empty. UpdateItem
 * fills each row object's SpecialOfferListItem with the offer the adapter supplies for it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.Mail;
using UI.Screens.PlayerProfile;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Tools.MRGS;

namespace UI.Screens.SpecialOffers
{
	[UiScreen(Type=ScreenType.SpecialOffers)]
	[RequireComponent(typeof(Animator))]
	public class SpecialOffersScreen : VirtualList
	{
		private CompositeDisposable _subscriptions;

		private Animator _animator;

		/// <summary>
		/// A snapshot taken in the constructor. Later offer changes show up only when
		/// OnOffersChange builds a new adapter.
		/// </summary>
		private class OffersAdapter : IAdapter
		{
			private readonly List<SpecialOfferInfo> _offers;

			public OffersAdapter()
			{
				ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
				// Keeps Active offers with at least one item bonus, which
				// SpecialOfferListItem.Init requires. It then sorts them by OffersComparer in
				// descending order.
				_offers = userInfo.SpecialOffers.Offers.Where((SpecialOfferInfo info) => info.Status.CurrentValue == SpecialOfferInfo.StatusType.Active && info.StorageOffer.Bonus.Any((ServerData.Bonus b) => b.DataIsItem())).OrderByDescending((SpecialOfferInfo someOffer) => someOffer, new OffersComparer()).ToList();
			}

			public int GetCount()
			{
				return _offers.Count;
			}

			public object GetItem(int index)
			{
				return _offers[index];
			}

			public int GetIndex(object item)
			{
				// Returns -1 for an object that is not a SpecialOfferInfo in this snapshot.
				return _offers.IndexOf(item as SpecialOfferInfo);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			_animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			// Resets the list position to 0 on every enable, before offers arrive.
			SetPosition(0f);
			ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
			_subscriptions = new CompositeDisposable
			{
				userInfo.SpecialOffers.Offers.Subscribe(OnOffersChange)
			};
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnOffersChange(ReactiveListCommand listCommand, SpecialOfferInfo[] offers)
		{
			SetAdapter(new OffersAdapter());
			// The count is read through the adapter field of the base list, which SetAdapter has
			// just replaced.
			_animator.SetBool("isOffer", _adapter.GetCount() > 0);
		}

		protected override void UpdateItem(GameObject go, object data)
		{
			go.GetComponent<SpecialOfferListItem>().Init(data as SpecialOfferInfo);
		}
	}
}
