/*
 * View model for one item on the weapon production screen. It exposes reactive production state,
 * selection, tech requirement and produced count. UpdateState derives the state from user info in
 * priority order. UpdateCount reports how many were produced since this model was created.
 */
using System;
using ServerData;
using ServerSide;
using static ServerSide.UserInfoComponents.ProductionInfo;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.WeaponProduction
{
	public sealed class ProductionItem
	{
		public enum ProductionStates
		{
			Default,
			Announced,
			Ready,
			InProduction,
			Unavailable,
			Produced,
		}

		public DateTime ProductionStart { get; private set; }
		public DateTime ProductionEnd { get; private set; }
		public int Id
		{
			get { return Item.Id; }
		}

		public Item Item { get; private set; }

		public UnityBehavior<ProductionStates> ProductionState { get; private set; }

		public IUnityObservable<bool> IsSelected { get; private set; }

		public UnityBehavior<bool> IsNeedTech { get; private set; }

		public UnityBehavior<int> ProducedCount { get; private set; }
		private readonly int _initialCount;

		public ProductionItem(Item item, IUnityObservable<ProductionItem> selectedItem)
		{
			Item = item;
			ProductionState = new UnityBehavior<ProductionStates>(ProductionStates.Default);
			ProductionStart = ProductionEnd = DateTime.MinValue;
			// Selected means the shared selected-item stream currently holds this exact instance,
			// compared by reference.
			IsSelected = selectedItem.Select(i => i == this);
			IsNeedTech = new UnityBehavior<bool>(false);
			// Baseline count at construction. For example, owning 5 then and 7 later makes
			// ProducedCount 2.
			_initialCount = item.CountForLocalUser();
			ProducedCount = new UnityBehavior<int>(0);
		}

		public void UpdateCount()
		{
			ProducedCount.OnNext(Item.CountForLocalUser() - _initialCount);
		}

		public void UpdateState(UserInfo userInfo)
		{
			IsNeedTech.OnNext(IsNeedTechnology(userInfo));

			// States are checked in priority order. A hidden item gets Default. If any slot is in
			// production, this item gets InProduction when it is the one being made and
			// Unavailable otherwise. Next, a missing technology gives Announced, an earlier
			// production gives Produced, and anything else is Ready.
			if (!Item.IsVisibleInProduction(userInfo))
			{
				ProductionState.OnNext(ProductionStates.Default);
				return;
			}

			var currentSlot = userInfo.ProductionInfo.GetCurrentSlotInProduction();
			if (currentSlot != null)
			{
				bool isCurrentItem = currentSlot.ItemId == Id;
				if (isCurrentItem)
				{
					// Start and end times change only for the item in production; otherwise they
					// keep their last values.
					ProductionStart = currentSlot.StartTime;
					ProductionEnd = currentSlot.EndTime;
				}

				ProductionState.OnNext(isCurrentItem ? ProductionStates.InProduction : ProductionStates.Unavailable);
				return;
			}

			if (IsNeedTech.CurrentValue)
			{
				ProductionState.OnNext(ProductionStates.Announced);
				return;
			}

			if (userInfo.ProductionInfo.IsAnyProduced(Item.Id))
			{
				ProductionState.OnNext(ProductionStates.Produced);
				return;
			}

			ProductionState.OnNext(ProductionStates.Ready);
		}

		private bool IsNeedTechnology(UserInfo userInfo)
		{
			// Only the single failed condition returned is inspected, so a tech restriction counts
			// only when it is the one reported.
			var failedCondition = userInfo.GetFailedCondition(Item.ProduceRestrictions);
			bool isTechnologyFailed = failedCondition != null && failedCondition.ConditionType == ConditionType.Technology;

			return isTechnologyFailed;
		}
	}
}
