/*
 * Raises graphics quality by one step while the device charges, and undoes that step when charging
 * stops. Update polls the battery watcher every frame, and the watcher reports state changes
 * through the subscription made in Awake.
 */
using UnityEngine;
using Yarx;

namespace UI
{
	public class QualityOnChargingController : MonoBehaviour
	{
		private BatteryChargingWatcher _batteryChargingWatcher;
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Set only when this controller raised the quality, so on unplugging it lowers only a
		/// level it raised itself.
		/// </summary>
		private bool _shouldRevertToHigh;

		private void Awake()
		{
			_batteryChargingWatcher = new BatteryChargingWatcher();
			_subscriptions = new CompositeDisposable
			{
				_batteryChargingWatcher.IsCharging.Subscribe(OnChargingStateChanged)
			};
		}

		private void OnDestroy()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void Update()
		{
			_batteryChargingWatcher.Check();
		}

		private void OnChargingStateChanged(bool isCharging)
		{
			int qualityLevel = QualitySettingsController.GetQualityLevel();
			int maxQualityLevel = QualitySettingsController.GetUltraQualityLevel();

			// Example: if the ultra level is 5, the high level is 4. Charging at 4 sets the flag
			// and asks for the next level. Unplugging while at 5 with the flag set asks for the
			// previous level.
			int highQualityLevel = maxQualityLevel - 1;

			if (isCharging)
			{
				if (qualityLevel == highQualityLevel)
				{
					_shouldRevertToHigh = true;
					CommandsStreams.Main.OnNext("QualitySettingsController.setNextQuality");
				}
			}
			else
			{
				// If the quality is no longer the maximum when unplugged, nothing is lowered and
				// the flag stays set.
				if (qualityLevel == maxQualityLevel && _shouldRevertToHigh)
				{
					_shouldRevertToHigh = false;
					CommandsStreams.Main.OnNext("QualitySettingsController.setPrevQuality");
				}
			}
		}
	}
}
