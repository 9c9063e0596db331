/*
 * Keeps a history of each player's visual place in PlayerPrefs, as JSON keyed by the unix time of
 * each save. This lets the tournament table show how far each player moved since about
 * DeltaLookupInterval seconds ago. SaveIfNeeded adds a snapshot at most once per
 * DeltaSaveFrequency and trims older ones. LoadNearestRecord picks the snapshot whose time is
 * closest to a target, and GetPlacesDeltas compares that snapshot with the current places.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace ServerSide
{
    public static class TournamentPlacesDeltaHelper
    {
        private const string PLACES_PREFS_KEY = "Tournament.Places";

        private static string Places
        {
            // Yields an empty string when nothing has been saved, which every reader treats as no
            // history.
            get => PlayerPrefs.GetString(PLACES_PREFS_KEY);
            set => PlayerPrefs.SetString(PLACES_PREFS_KEY, value);
        }

        public static void SaveIfNeeded(Dictionary<int, UI.Screens.AnotherPlayerProfile.TournamentPlayerData> players)
        {
            var currentTable = new Dictionary<string, object>();
            foreach (var pair in players)
            {
                currentTable.Add(pair.Key.ToString(), pair.Value.VisualPlace);
            }

            var dict = new Dictionary<string, object>();
            var table = string.IsNullOrEmpty(Places) ? null : JsonUtils.DeserializeAlwaysDict(Places);

            var now = ServerSide.UserInfoComponents.TimeManager.Get().Now;
            // The throttle runs before any pruning, so a skipped save leaves the stored history
            // untouched.
            if (!CanSave(now, table))
            {
                return;
            }

            // Keeps every snapshot at or after the lookup time, plus the newest one older than it,
            // so a record near the lookup point survives. With lookup time 6400 and saves at 5000,
            // 6000 and 7000, the history keeps 6000 and 7000 and drops 5000.
            if (table != null)
            {
                var lookupTime = GetLookupTime();

                var maxRejectedTime = 0;
                foreach (var pair in table)
                {
                    var time = int.Parse(pair.Key);
                    if (time >= lookupTime)
                    {
                        dict.Add(pair.Key, pair.Value);
                    }
                    else
                    {
                        if (time > maxRejectedTime)
                        {
                            maxRejectedTime = time;
                        }
                    }
                }
                
                var key = maxRejectedTime.ToString();
                // A value of 0 means no snapshot was older than the lookup time.
                if (maxRejectedTime > 0)
                {
                    dict.Add(key, table[key]);
                }
            }

            dict.Add(Utils.GetUnixTimeStamp(now).ToString(), currentTable);
            
            Utils.CLog("Saved", dict);
            Places = JsonUtils.Serialize(dict);
        }

        private static bool CanSave(DateTime now, Dictionary<string, object> prevData)
        {
            if (prevData == null)
            {
                return true;
            }

            // Looking for the record nearest int.MaxValue returns the newest save.
            var added = LoadNearestRecord(int.MaxValue);
            if (added.Value == null)
            {
                return true;
            }

            var timestamp = added.Key;
            var frequency = ServerData.Storage.GetStorage().TournamentSettings.DeltaSaveFrequency;

            var lastSave = Utils.CreateFromUnixTime(timestamp);
            var nextSave = lastSave.AddSeconds(frequency);

            // A save is allowed only after DeltaSaveFrequency seconds have passed since the newest
            // one. With the last save at 1000 and a frequency of 600, the next save must come
            // after 1600.
            return nextSave < now;
        }

        private static int GetLookupTime()
        {
            var interval = ServerData.Storage.GetStorage().TournamentSettings.DeltaLookupInterval;
            var cdTime   = Utils.GetUnixTimeStamp(ServerSide.UserInfoComponents.TimeManager.Get().Now) - interval;
            return cdTime;
        }

        public static Dictionary<string, object> LoadNearest()
        {
            return LoadNearestRecord(GetLookupTime()).Value;
        }

        /// <summary>
        /// Returns default, with key 0 and a null value, when nothing is stored. Keys that are not
        /// integers are skipped. When two records are equally close, the one enumerated first
        /// stays, because the comparison is strict.
        /// </summary>
        private static KeyValuePair<int, Dictionary<string, object>> LoadNearestRecord(int lookupTime)
        {
            var data = Places;
            if (string.IsNullOrEmpty(data))
            {
                return default;
            }
            
            var dict = JsonUtils.DeserializeAlwaysDict(data);

            var nearest = 0;
            
            foreach (var key in dict.Keys)
            {
                var unixTime = 0;
                if (!int.TryParse(key, out unixTime))
                {
                    continue;
                }
                
                if (nearest == 0)
                {
                    nearest = unixTime;
                }

                if (Mathf.Abs(lookupTime - nearest) > Mathf.Abs(lookupTime - unixTime))
                {
                    nearest = unixTime;
                }
            }

            var found = JsonUtils.JsonGetDict(nearest.ToString(), dict);
            return new KeyValuePair<int, Dictionary<string, object>>(nearest, found);
        }

        public static Dictionary<int, int> GetPlacesDeltas(Dictionary<int, UI.Screens.AnotherPlayerProfile.TournamentPlayerData> players)
        {
            var nearest = LoadNearest();
            var result  = new Dictionary<int, int>();
            if (nearest == null)
            {
                return result;
            }
            
            foreach (var pair in players)
            {
                var uid = pair.Key;
                // A uid absent from the snapshot leaves enemyPlace null.
                nearest.TryGetValue(uid.ToString(), out var enemyPlace);

                if (enemyPlace != null)
                {
                    // The double cast unboxes the stored value as a long, so it must be a boxed
                    // long.
                    var intedPlace = (int)(long)enemyPlace;
                    // A positive delta means the player moved up. An old place of 5 and a current
                    // place of 3 give +2.
                    var delta = intedPlace - pair.Value.VisualPlace;
                    // Players whose place did not change are left out of the result.
                    if (delta != 0)
                    {
                        result.Add(uid, delta);
                    }
                }
                else
                {
                    // int.MinValue marks a player with no saved place, so PlaceDelta can tell new
                    // players apart.
                    result.Add(uid, int.MinValue);
                }
            }

            return result;
        }
    }
}
