/*
 * One row of the offers list. It shows the offered item's two name parts, its icon, and, while the
 * discount time is still ahead, a countdown and a discount percent. Init must be called before
 * Update does any work. Update polls once per frame while the row is on sale. When DiscountTime
 * passes, UpdateSale clears the animator's isSale flag, and Update then skips every later frame.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;

namespace UI.Screens.SpecialOffers
{
	[RequireComponent(typeof(Animator))]
	public class SpecialOfferListItem : MonoBehaviour
	{
		[SerializeField]
		private SpecialOfferListItemIcon _icon;

		[SerializeField]
		private Text _timerLabel;

		[SerializeField]
		private Text _firstTitlePart;

		[SerializeField]
		private Text _secondTitlePart;

		[SerializeField]
		private Text _salePercent;

		private Animator _animator;

		private SpecialOfferInfo _offerInfo;

		/// <summary>
		/// True while the current time is before DiscountTime. Only UpdateSale sets it.
		/// </summary>
		private bool _isSale;

		/// <summary>
		/// Becomes true once a discount percent has been found, so the text stops being rebuilt
		/// every frame.
		/// </summary>
		private bool _isDiscountInited;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public void Init(SpecialOfferInfo offerInfo)
		{
			_offerInfo = offerInfo;
			// Precondition: the offer has an item bonus, otherwise First throws.
			// SpecialOffersScreen lists only offers of that kind.
			ServerData.Bonus.BonusItem bonusItem = _offerInfo.StorageOffer.Bonus.First((ServerData.Bonus bonus) => bonus.DataIsItem()).DataAsItem();
			_firstTitlePart.text = bonusItem.Id.FirstName;
			_secondTitlePart.text = bonusItem.Id.SecondName;
			_icon.Init(_offerInfo);
			UpdateSale();
		}

		private void Update()
		{
			if (_isSale)
			{
				if (!_isDiscountInited)
				{
					if (SpecialOfferDiscounts.HasDiscount(_offerInfo.StorageOffer))
					{
						_isDiscountInited = true;
						_salePercent.text = SpecialOfferDiscounts.GetDiscount(_offerInfo.StorageOffer) + "%";
					}
					else
					{
						// Placeholder shown until HasDiscount returns true on a later frame.
						_salePercent.text = "%";
					}
				}
				// When this call sets _isSale to false, Update stops calling it, and the row stays
				// out of sale until Init runs again.
				UpdateSale();
			}
		}

		private void UpdateSale()
		{
			DateTime now = TimeManager.Get().Now;
			_isSale = now < _offerInfo.DiscountTime;
			_animator.SetBool("isSale", _isSale);
			if (_isSale)
			{
				// Example: a DiscountTime 90 minutes ahead of now is formatted as an
				// hours-and-minutes timer.
				_timerLabel.text = Utils.ToHoursMinutesTimerString(_offerInfo.DiscountTime - now);
			}
		}

		[UsedImplicitly]
		public void OnClick()
		{
			_offerInfo.OpenDetailsScreen();
		}
	}
}
