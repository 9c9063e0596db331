/*
 * Shows the time left until the user's next energy regeneration, and rebuilds the label only when
 * the whole-second count changes.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.Screens.Energy
{
	public class EnergyRegenTimer : MonoBehaviour
	{
		[SerializeField]
		private SetPhrase _regenTimeLabel;

		private RegenerativeMoneyCount _userEnergy;

		private int _timeToRegen;

		private void OnEnable()
		{
			_userEnergy = UserInfo.GetUserInfo().Energy;
		}

		private void Update()
		{
			System.TimeSpan timeToNextRegen = _userEnergy.TimeToNextRegen;
			int secondsToNextRegen = (int)timeToNextRegen.TotalSeconds;
			// _timeToRegen starts at 0, so a first reading of 0 seconds leaves the label untouched
			// until the value changes.
			if (_timeToRegen != secondsToNextRegen)
			{
				_timeToRegen = secondsToNextRegen;
				_regenTimeLabel.UpdatePhrase(timeToNextRegen.ToGameString(true));
			}
		}
	}
}
