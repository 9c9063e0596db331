/*
 * Stores one-time device stats in PlayerPrefs under keys prefixed with "PerformanceStatsManager."
 * and sends them to the server. A stat counts as needing to be sent only while its key is absent.
 * SaveStat therefore marks it done before any send is attempted, and a failed send is only logged.
 */
using ServerSide.Commands;
using System.Collections.Generic;
using UnityEngine;
using Yarx;

namespace Tools.PerformanceStats
{
	public static class PerformanceStatsManager
	{
		private static string GetPrefsKey(string statId)
		{
			return "PerformanceStatsManager." + statId;
        }

		public static bool NeedSendStat(string statId)
		{
			return !PlayerPrefs.HasKey(GetPrefsKey(statId));
		}

		public static void SaveStat(string statName, int value, bool send = false)
		{
            PlayerPrefs.SetInt(GetPrefsKey(statName), value);
			PlayerPrefs.Save();

			if(send)
				SendStats(new Dictionary<string, object> { { statName, value } });
        }

        public static void SaveStat(string statName, float value, bool send = false)
		{
            PlayerPrefs.SetFloat(GetPrefsKey(statName), value);
            PlayerPrefs.Save();

			if(send)
				SendStats(new Dictionary<string, object> { { statName, value } });
        }

		public static void SendStats(Dictionary<string, object> statsData)
		{
			// Writes the device model into the caller's dictionary before it is wrapped in the
			// command.
			statsData["device"] = global::MRGS.MRGSDevice.getInstance().GetModel();

			SetDeviceStatsCommand command = new SetDeviceStatsCommand(statsData)
			{
				OnSuccess = data => { },
				OnError = Debug.LogError,
			};

			CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
		}
	}
}
