/*
 * Warehouse building screen that shows, for each configured resource, the current storage capacity
 * and the gain the next level adds. Each refresh runs the base update first and then drives the
 * tech-dependent animator. It then looks up each resource by money code in the current, next and
 * max-level metadata, and scales every bar against the max-level capacity.
 */
using System;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.ColliderScreen;
using UI.Screens.Common;
using UI.Screens.Reactor;
using UnityEngine;
using UnityEngine.UI;
using static ServerData.Building;

namespace UI.Screens
{
	[UiScreen(Type = ScreenType.Warehouse)]
	public class WarehouseScreen : BuildingScreenBase<Warehouse>
	{
		[Serializable]
		public class CapacityItem
		{
			public AdminInfo.CommonMoneyCodes ResourceCode;
			public Text CapacityLabel;
			public Text CapacityDeltaLabel;
			public SlicedProgressbar Progressbar;
		}
#pragma warning disable 0649
		[SerializeField] TechDependentScreenAnimator _screenAnimator;
		[SerializeField] CapacityItem[] _capacityItems;
#pragma warning restore 0649

		protected override BuildingController<Warehouse> GetBuildingController(UserInfo userInfo)
		{
			return userInfo.Buildings.WarehouseController;
		}

		protected override void UpdateScreenInformation()
		{
			base.UpdateScreenInformation();

			_screenAnimator.UpdateAnimator(_buildingController);

			var currentBuildingMeta = _buildingController.CurrentBuildingMeta;
			// Null at max level. This selects the branch that hides the delta label and shows the
			// bar without a growth segment.
			var nextLevelMeta = _buildingController.IsMaxLevel() ? null : _buildingController.GetMetaByLevel(_buildingController.CurrentBuilding.CurrentValue.Level + 1);
			var maxLevelMeta = _buildingController.GetMetaByLevel(_buildingController.MaxLevel);

			foreach (var capacityItem in _capacityItems)
			{
				var moneyCode = (int)capacityItem.ResourceCode;
				Predicate<Warehouse.StorageResource> filter = resource => resource.MoneyType.Code == moneyCode;

				var currentResource = currentBuildingMeta.Resources.Find(filter);
				var maxResource = maxLevelMeta.Resources.Find(filter);

				capacityItem.CapacityLabel.text = currentResource.Capacity.ToString();

				// Share of max-level capacity, e.g. capacity 500 against a max of 2000 gives 0.25;
				// the 1f forces float division. Each configured code must exist in the current and
				// max-level metadata.
				var value = 1f * currentResource.Capacity / maxResource.Capacity;
				if (nextLevelMeta != null)
				{
					var nextLevelResource = nextLevelMeta.Resources.Find(filter);
					capacityItem.CapacityDeltaLabel.gameObject.SetActive(true);
					capacityItem.CapacityDeltaLabel.text = "+ " + (nextLevelResource.Capacity - currentResource.Capacity);

					var targetValue = 1f * nextLevelResource.Capacity / maxResource.Capacity;
					var fromValue = capacityItem.Progressbar.GetValue();
					// Sets the bar directly when it already shows the current value or still sits
					// at zero, as on first display. Otherwise it animates from the old value, for
					// example after an upgrade.
					if (Mathf.Approximately(fromValue, value) || Mathf.Approximately(fromValue, 0))
					{
						capacityItem.Progressbar.SetValue(value, targetValue);
					}
					else
					{
						capacityItem.Progressbar.ShowValueAnimation(value, targetValue);
					}
				}
				else
				{
					capacityItem.CapacityDeltaLabel.gameObject.SetActive(false);

					var fromValue = capacityItem.Progressbar.GetValue();
					if (Mathf.Approximately(fromValue, value) || Mathf.Approximately(fromValue, 0))
					{
						// At max level the current and target values are equal, so no growth part
						// is drawn.
						capacityItem.Progressbar.SetValue(value, value);
					}
					else
					{
						capacityItem.Progressbar.ShowValueAnimation(value, value);
					}
				}

				capacityItem.Progressbar.SetIsMaxed(_buildingController.IsMaxLevel());
			}
		}
	}
}
