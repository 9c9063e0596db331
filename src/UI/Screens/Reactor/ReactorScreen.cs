/*
 * Fills the reactor building screen. After the base update it shows current income and capacity,
 * the gain the next level brings, and two bars scaled against the max-level values. It then
 * refreshes the tech-dependent animator and the required technology phrase. Building data comes
 * from the base class's controller, which this class supplies as the reactor controller.
 */
using System;
using Assets.Scripts.ServerData;
using ServerData;
using static ServerData.Building;
using ServerSide.UserInfoComponents;
using UI.Screens.ColliderScreen;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace UI.Screens.Reactor
{
	[UiScreen(Type = ScreenType.Reactor)]
	public class ReactorScreen : BuildingScreenBase<ServerData.Building.Reactor>
	{
		[SerializeField] private Text _incomeValue;
		[SerializeField] private Text _incomeDiff;
		[SerializeField] private Text _capacityValue;
		[SerializeField] private Text _capacityDiff;
		[SerializeField] private SlicedProgressbar _capacityBar;
		[SerializeField] private SlicedProgressbar _incomeBar;
		[SerializeField] private SetPhrase _requirements;
		[SerializeField] private TechDependentScreenAnimator _screenAnimator;
		private ServerSide.UserInfo _userInfo;

		protected override BuildingController<ServerData.Building.Reactor> GetBuildingController(ServerSide.UserInfo userInfo)
		{
			return userInfo.Buildings.ReactorController;
		}

		protected override void UpdateScreenInformation()
		{
			base.UpdateScreenInformation();
			_userInfo = ServerSide.UserInfo.GetUserInfo();
			var reactorSettings = _userInfo.Buildings.ReactorController.Reactor.ReactorSettings;
			// The next-level entry may be null; SetupLabels and SetupProgressBars treat that as
			// maxed.
			int nextLevel = _buildingController.GetCurrentLevel() + 1;
			var nextReactorSettings = _buildingController.GetMetaByLevel(nextLevel);
			var maxReactorSettings = _buildingController.GetMetaByLevel(_buildingController.MaxLevel);
			SetupLabels(reactorSettings, nextReactorSettings);
			SetupProgressBars(reactorSettings, nextReactorSettings, maxReactorSettings);
			_screenAnimator.UpdateAnimator(_buildingController);
			var techRequirement = _userInfo.Buildings.ReactorController.GetRequiredTechnology();
			// Without a required technology, the phrase keeps its previous text.
			if (techRequirement != null)
			{
				_requirements.UpdatePhrase(techRequirement.GetTitle());
			}
		}

		private void SetupLabels(ServerData.Building.Reactor reactorSettings, ServerData.Building.Reactor nextReactorSettings)
		{
			_incomeValue.text = reactorSettings.IncomeResourcePerHour.ToString();
			_capacityValue.text = reactorSettings.Capacity.ToString();
			var nextReactorSettingsNotNull = nextReactorSettings != null;
			if (nextReactorSettingsNotNull)
			{
				var incomeDifference = nextReactorSettings.IncomeResourcePerHour - reactorSettings.IncomeResourcePerHour;
				var capacityDifference = nextReactorSettings.Capacity - reactorSettings.Capacity;
				// Income of 100 now and 150 next shows "+ 50".
				_incomeDiff.text = "+ " + incomeDifference;
				_capacityDiff.text = "+ " + capacityDifference;
			}
			else
			{
				_incomeDiff.text = string.Empty;
				_capacityDiff.text = string.Empty;
			}
		}

		private void SetupProgressBars(ServerData.Building.Reactor currentReactor, ServerData.Building.Reactor nextReactor, ServerData.Building.Reactor maxReactor)
		{
			var useNextReactor = nextReactor != null;
			var capacity = useNextReactor ? nextReactor.Capacity : currentReactor.Capacity;
			// Bars are fractions of the max level: capacity 500 now, 800 next and 2000 at max give
			// 0.25 and 0.4.
			var oldCapacityBar = (float)currentReactor.Capacity / maxReactor.Capacity;
			var newCapacityBar = (float) capacity / maxReactor.Capacity;
			var curValue = _capacityBar.GetValue();
			// A bar still at the current fraction or at 0 is set directly; any other shown value
			// goes through ShowValueAnimation with the same two fractions.
			if (Mathf.Approximately(curValue, oldCapacityBar) || Mathf.Approximately(curValue, 0.0f))
			{
				_capacityBar.SetValue(oldCapacityBar, newCapacityBar);
			}
			else
			{
				_capacityBar.ShowValueAnimation(oldCapacityBar, newCapacityBar);
			}
			
			// With no next level both fractions are equal and the bar is flagged as maxed.
			_capacityBar.SetIsMaxed(!useNextReactor);

			var income = useNextReactor ? nextReactor.IncomeResourcePerHour : currentReactor.IncomeResourcePerHour;
			var oldIncomeBar = (float)currentReactor.IncomeResourcePerHour / maxReactor.IncomeResourcePerHour;
			var newIncomeBar = (float) income / maxReactor.IncomeResourcePerHour;
			curValue = _incomeBar.GetValue();
			if (Mathf.Approximately(curValue, oldIncomeBar) || Mathf.Approximately(curValue, 0.0f))
			{
				_incomeBar.SetValue(oldIncomeBar, newIncomeBar);
			}
			else
			{
				_incomeBar.ShowValueAnimation(oldIncomeBar, newIncomeBar);
			}
			_incomeBar.SetIsMaxed(!useNextReactor);
		}
	}
}
