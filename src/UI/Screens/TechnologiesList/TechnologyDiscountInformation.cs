/*
 * Shows a technology's discount condition and discount size while the technology is Available and
 * has discount targets, and clears them otherwise. Initialize binds it to one technology and
 * subscribes to that technology's state, and each state change decides between showing and hiding.
 * The received-discount text is filled once per Initialize. Dispose ends the subscription.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.TechnologiesList
{
	[Serializable]
	public class TechnologyDiscountInformation : IDisposable
	{
		[SerializeField]
		private Text _condition;

		[SerializeField]
		private Text _discountDescription;

		[SerializeField]
		private Text _receivedDiscountDescription;

		private const string DISCOUNT_TEXT_ID = "TechInfoDiscountText";
		private const string RECEIVED_DISCOUNT_TEXT_ID = "TechInfoDiscountReceivedText";

		private Storage _storage;
		private CompositeDisposable _subsctiptions;

		public UserInfo.Technology UserTechnology { get; private set; }

		/// <summary>
		/// True only when the storage technology lists at least one discount target; a null list
		/// counts as none.
		/// </summary>
		public bool IsTechnologyHasDiscount { get { return UserTechnology.StorageTech.DiscountTargets != null && UserTechnology.StorageTech.DiscountTargets.Count >= 1; } }

		public void Initialize(UserInfo.Technology userTechnology)
		{
			UserTechnology = userTechnology;
			_storage = Storage.GetStorage();
			// The earlier subscription is passed to DisposeAndSetNull before a new one is made, so
			// repeated Initialize calls still keep a single subscription field.
			Utils.DisposeAndSetNull(ref _subsctiptions);

			_subsctiptions = new CompositeDisposable(UserTechnology.State.Subscribe(OnStateChanged));

			// Formats the localized phrase with the economic TechnologyDiscount value; state
			// changes never touch this text.
			_receivedDiscountDescription.text = Utils.F(GeneratorUtils.GetPhrase(_storage, RECEIVED_DISCOUNT_TEXT_ID), _storage.EconomicSettings.TechnologyDiscount);
		}

		private string GetDiscountConditionText(Target discountTarget, UserInfo.Technology technology)
		{
			string statId = discountTarget.GetStatisticId();
			// Once the technology has its discount, the target's own value is shown; until then
			// the player's current statistic for that target is shown.
			int statValue = technology.HasDiscount ? discountTarget.GetValue() : technology.GetStatisticValue(statId);
			return discountTarget.GetDiscountDescription(_storage, statValue);
		}

		private void ShowDiscountInformation()
		{
			if (UserTechnology.StorageTech.DiscountTargets.Count < 1)
			{
				return;
			}

			// Only the first discount target is shown, even when more are listed.
			_condition.text = GetDiscountConditionText(UserTechnology.StorageTech.DiscountTargets[0], UserTechnology);
			int discount = _storage.EconomicSettings.TechnologyDiscount;
			_discountDescription.text = Utils.F(GeneratorUtils.GetPhrase(_storage, DISCOUNT_TEXT_ID), discount);
		}

		private void HideDiscountInformation()
		{
			_condition.text = _discountDescription.text = string.Empty;
		}

		private void OnStateChanged(UserInfo.Technology.StateE newState)
		{
			if (UserTechnology == null)
			{
				HideDiscountInformation();
				return;
			}

			// Any state other than Available, or a technology without targets, clears the
			// condition and description texts.
			var isTechnologyAvailable = newState == UserInfo.Technology.StateE.Available;
			if (isTechnologyAvailable && IsTechnologyHasDiscount)
			{
				ShowDiscountInformation();
			}
			else
			{
				HideDiscountInformation();
			}
		}

		public bool HasReceivedDiscount()
		{
			return UserTechnology.HasDiscount;
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subsctiptions);
		}
	}
}
