/*
 * Compares the time zone offset stored on the server with the device's offset and lets the player
 * sync the server to the device. On enable it shows the change cooldown in days. If Utils.Near
 * finds the offsets within fifteen minutes, it sets the animator to Off; otherwise it shows both
 * offsets and sets it to On. ChangeTime checks the cooldown since the last change, then either
 * opens a confirmation popup that sends ChangeTimeZoneCommand or shows the time left. The
 * command's result sets the animator state again.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.Settings
{
	/// <summary>
	/// Кнопка смены времени в настройках
	/// </summary>
	public class ChangeTimeInSettings : MonoBehaviour
	{
		[SerializeField] private SetPhrase _changeAllowancePeriod;
		[SerializeField] private SetPhrase _serverTimeZoneInHours;

		private const string STATE             = "TimeState";
		/// <summary>
		/// 900 seconds, used both as the match tolerance and as the rounding step for display.
		/// </summary>
		private const int    FIFTEEN_MINUTES   = 15 * 60;

		/// <summary>
		/// Static so the static command callbacks can reach it; all instances share it, and the
		/// last one enabled sets it.
		/// </summary>
		private static Animator _animator;

		/// <summary>
		/// Integer values written to the animator's "TimeState" parameter.
		/// </summary>
		private enum States
		{
			On  = 0,
			Off = 1
		}

		private void OnEnable()
		{
			_animator = GetComponent<UnityEngine.Animator>();

			_changeAllowancePeriod.UpdatePhrase(ServerData.Storage.GetStorage().Settings.TimezoneChangeCD.Days.ToString());

			var serverZone = GetServerTimeZoneInSec();
			var clientZone = GetClientTimeZoneInSec();

			if (Utils.Near(serverZone, clientZone, FIFTEEN_MINUTES))
			{
				SetState(States.Off);
			}
			else
			{
				var serverTimeZone = GetTimeZoneString(serverZone);
				var clientTimeZone = GetTimeZoneString(clientZone);

				_serverTimeZoneInHours.UpdatePhrase(serverTimeZone, clientTimeZone);
				SetState(States.On);
			}
		}

		/// <summary>
		/// The device's offset at the current local time, so daylight saving is included.
		/// </summary>
		private static int GetClientTimeZoneInSec()
		{
			return (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalSeconds;
		}

		private static int GetServerTimeZoneInSec()
		{
			return UserInfo.GetUserInfo().TimeZoneOffset.CurrentValue;
		}

		private static void SetState(States state)
		{
			_animator.SetInteger(STATE, (int)state);
		}

		/// <summary>
		/// Поменять время
		/// </summary>
		[UsedImplicitly]
		public void ChangeTime()
		{
			var now = Utils.TotalSeconds(UserInfoComponents.TimeManager.Get().Now);
			var setTimeAllowedFrom = UserInfo.GetUserInfo().TimeZoneTimeChange;

			// Example: a last change at 1000 s with a 7-day cooldown (604800 s) allows a new
			// change from 605800 s.
			var neededTime = setTimeAllowedFrom.CurrentValue + ServerData.Storage.GetStorage().Settings.TimezoneChangeCD.TotalSeconds;
			if (neededTime <= now)
			{
				ShowPopup(() => SendChangeTime(GetClientTimeZoneInSec()));
			}
			else
			{
				var days = ServerData.Storage.GetStorage().Settings.TimezoneChangeCD.Days;
				var time = neededTime - now;
				// The remaining seconds are cut to a whole number before they are formatted.
				var timeInSec = new TimeSpan(0, 0, (int)time);
				var message = ServerData.Storage.GetStorage().GetPhrase("NotificationSyncTimeError")
					.F(days, timeInSec.ToDaysHoursMinutesTimerString());

				Notification.Show(message, Notification.NotificationScreenType.Notification);
			}
		}

		private static void ShowPopup(Action action)
		{
			var serverTimeZone = GetTimeZoneString(GetServerTimeZoneInSec());
			var clientTimeZone = GetTimeZoneString(GetClientTimeZoneInSec());

			var storage = ServerData.Storage.GetStorage();

			var content = new OkCancelPopup.Content
			{
				Header  = storage.GetPhrase("Settings_TimeText"),
				Body    = storage.GetPhrase("Settings_TimeHint").F(serverTimeZone, clientTimeZone),
				Handler = action
			};

			UIManager.OpenScreen(ScreenType.OkCancelPopup, Utils.WrapToContext(content));
		}

		/// <summary>
		/// Example: 10800 gives "+3", 19800 gives "+5:30" and -12600 gives "-3:30". For the
		/// negative case, TimeSpan gives -3 hours and -30 minutes, and Math.Abs removes the second
		/// minus sign.
		/// </summary>
		private static string GetTimeZoneString(int timeZoneInSec)
		{
			return $"{GetSign(timeZoneInSec)}{FormatToQuarter(timeZoneInSec)}";
		}

		private static string FormatToQuarter(int totalSec)
		{
			// Rounds to the nearest quarter hour; for example, 1000 s is 1.11 quarters, which
			// rounds to 1 and gives 900 s.
			totalSec = RoundTo(totalSec, FIFTEEN_MINUTES);
			var time = new TimeSpan(0, 0, totalSec);

			var h = time.Hours;
			var m = time.Minutes;
			var s = time.Seconds;

			if (m == 0 && s == 0)
			{
				return h.ToString();
			}

			return $"{h}:{Math.Abs(m)}";
		}

		/// <summary>
		/// A zero step returns the value unchanged, so there is no division by zero.
		/// </summary>
		private static int RoundTo(int value, int rounder)
		{
			if (rounder == 0)
			{
				return value;
			}

			var d          = (float)value / rounder;
			var roundedInt = Mathf.RoundToInt(d);
			return roundedInt * rounder;
		}

		/// <summary>
		/// Negative offsets get their minus sign from the formatted hours, so only values of zero
		/// or more get "+", and zero shows as "+0".
		/// </summary>
		private static string GetSign(int zone)
		{
			return zone >= 0 ? "+" : string.Empty;
		}

		/// <summary>
		/// The command goes out through the main command stream. Success sets the animator to Off
		/// and an error sets it back to On.
		/// </summary>
		private static void SendChangeTime(int clientTimeZoneInSec)
		{
			GameCommandBase command = new ChangeTimeZoneCommand(clientTimeZoneInSec)
			{
				OnSuccess = s => SetState(States.Off),
				OnError   = s => SetState(States.On)
			};

			CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
		}
	}
}
