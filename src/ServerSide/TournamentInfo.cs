/*
 * Keeps the player's current tournament as observables filled from a server response. Update reads
 * the "tournament" section, sets the id, times, letter flag and group index, rebuilds the player
 * table, and only then publishes EVENT_UPDATED on the main command stream. ParsePlayers ranks
 * players in the order the server lists them, works out display places that allow for ties, and
 * stamps when the table was refreshed. The query methods combine these values with the TimeManager
 * clock and the settings in _storage, so they need Update to have run at least once.
 * GetSectorState folds all of this into one state for a globe sector.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;

namespace ServerSide
{
    public class TournamentInfo
    {
        public const string EVENT_UPDATED = "TournamentInfo.EventUpdated";

        private const string TOURNAMENT_KEY = "tournament";
        
        public readonly UnityBehavior<int>    Id                  = new UnityBehavior<int>(0);
        public readonly UnityBehavior<DateTime>     TimeStart           = new UnityBehavior<DateTime>(DateTime.MinValue);
        public readonly UnityBehavior<DateTime>     TimeEnd             = new UnityBehavior<DateTime>(DateTime.MinValue);
        public readonly UnityBehavior<bool>   LetterSended        = new UnityBehavior<bool>(false);
        public readonly UnityBehavior<int>    GroupTableIndex     = new UnityBehavior<int>(0);
        public readonly UnityBehavior<int>    LastTableUpdateTime = new UnityBehavior<int>(0);

        /// <summary>
        /// Keyed by each player's uid and rebuilt on every update that carries a "users" section.
        /// </summary>
        public readonly Dictionary<int, UI.Screens.AnotherPlayerProfile.TournamentPlayerData> Players = new Dictionary<int, UI.Screens.AnotherPlayerProfile.TournamentPlayerData>();

        private Storage _storage;
        
        public void Update(Storage storage, Dictionary<string, object> data)
        {
            // Stored before the early returns, so the storage-based queries still work when a
            // response has no tournament section.
            _storage = storage;
            
            if (!data.ContainsKey(TOURNAMENT_KEY))
            {
                return;
            }

            var tournament = JsonUtils.JsonGetDict(TOURNAMENT_KEY, data);
            var id         = JsonUtils.JsonGetIntAlways("id", tournament, 0);
            // An id of 0 means there is no tournament, and every previous value is left as it was.
            if (id == 0)
            {
                return;
            }
            
            Id.OnNext(id);
            
            var timestamp = JsonUtils.JsonGetIntAlways("timeStart", tournament, 0);
            TimeStart.OnNext(Utils.CreateFromUnixTime(timestamp));

            var timeEndStamp = JsonUtils.JsonGetIntAlways("timeEnd", tournament, 0);
            TimeEnd.OnNext(Utils.CreateFromUnixTime(timeEndStamp));
            
            LetterSended.OnNext(JsonUtils.JsonGetBool("letterSended", tournament, false));
            // The server index is one-based, so subtracting 1 stores it zero-based; a missing
            // value defaults to 1 and becomes 0.
            GroupTableIndex.OnNext(JsonUtils.JsonGetIntAlways("groupTableIndex", tournament, 1) - 1);

            ParsePlayers(tournament);
            
            // Published last so listeners read a fully parsed table.
            CommandsStreams.Main.OnNext(EVENT_UPDATED);
        }

        private void ParsePlayers(Dictionary<string, object> dict)
        {
            // With no "users" section, the previous table and refresh time are kept.
            if (!dict.ContainsKey("users"))
            {
                return;
            }

            Players.Clear();
            var tableDict = JsonUtils.JsonGetDict("users", dict);

            // Place is zero-based and follows the order in which the users dictionary enumerates,
            // which is treated as the ranking.
            var place = 0;
            var flat  = new List<UI.Screens.AnotherPlayerProfile.TournamentPlayerData>();

            foreach (var pair in tableDict)
            {
                var userDict = JsonUtils.JsonGetDict(pair.Value);
                var playerData = new UI.Screens.AnotherPlayerProfile.TournamentPlayerData(userDict)
                {
                    Place = place++
                };

                flat.Add(playerData);
                // Dictionary.Add throws on a repeated uid, so each uid may appear only once in the
                // list.
                Players.Add(playerData.Id, playerData);
            }
            
            // Walks from the bottom so each row can copy the already-set place of the row below it
            // when the scores tie. For scores 50, 40, 40, 30, the last row gets 4, the 40 above it
            // gets 3, the tied 40 copies 3 and the 50 gets 1. Tied players therefore share the
            // larger place number.
            for(var i = flat.Count - 1; i >= 0; i--)
            {
                var tournamentPlayerData = flat[i];
                if (i == flat.Count - 1)
                {
                    tournamentPlayerData.VisualPlace = flat.Count;
                }
                else if (tournamentPlayerData.Score == flat[i + 1].Score)
                {
                    tournamentPlayerData.VisualPlace = flat[i + 1].VisualPlace;
                }
                else
                {
                    tournamentPlayerData.VisualPlace = tournamentPlayerData.Place + 1;
                }
            }
            
            PrintTable();

            var currentUnixTime = Utils.GetUnixTimeStamp(TimeManager.Get().Now);
            // IsValid and IsTournamentFinished both read this refresh time as a unix timestamp.
            LastTableUpdateTime.OnNext(currentUnixTime);
        }

        private void PrintTable()
        {
            var sb = new System.Text.StringBuilder("\n");
            // Deltas are computed from the players of the global user's tournament, not from this
            // instance's dictionary.
            var deltas = TournamentPlacesDeltaHelper.GetPlacesDeltas(UserInfo.GetUserInfo().Tournament.Players);
            
            foreach (var pair in Players)
            {
                var player = pair.Value;
                var str = Utils.F("{0}\t[{1}]\t{2}\tsc: {3}\tfc: {4}\tat: {5}\tscoa: {6}",  
                    player.PlaceDelta(deltas), player.VisualPlace, player.Id, player.Score, player.FightsCount, player.Attacked, player.ScoreOnAttack);
                sb.AppendLine(str);
            }
            
            Utils.CLogBlue("Table", sb);
        }

        public bool IsUserInvolved()
        {
            var currentTime = TimeManager.Get().Now;
            // Both ends are inclusive, so the user counts as involved at the exact start and end
            // instants.
            return TimeStart.CurrentValue <= currentTime && currentTime <= TimeEnd.CurrentValue;
        }

        public bool IsTournamentFinished()
        {
            // Requires a table loaded at least once, and a real end time that is no longer the
            // MinValue default and is already past.
            return LastTableUpdateTime.CurrentValue > 0 && DateTime.MinValue < TimeEnd.CurrentValue && TimeEnd.CurrentValue < TimeManager.Get().Now;
        }

        public bool IsLastTournamentAvailable()
        {
            if (!IsTournamentFinished())
            {
                return false;
            }

            // True only when now plus the cooldown in hours is still before the next scheduled
            // start. With a 2-hour cooldown, a start 5 hours away gives true and a start 1 hour
            // away gives false.
            var addCooldownTo = TimeManager.Get().Now.AddHours(_storage.TournamentSettings.PreviousTournamentShowCooldown);
            return (addCooldownTo < TournamentTypes.GetNearestTournamentSchedule().Value.GetStartTime(false));
        }

        public bool IsValid()
        {
            // The table counts as fresh if it was refreshed within TableUpdateCooldown seconds.
            // With a cooldown of 300 and now at 10000, the threshold is 9700, so a refresh at 9800
            // is valid.
            var unixTime = Utils.GetUnixTimeStamp(TimeManager.Get().Now) - _storage.TournamentSettings.TableUpdateCooldown;

            return LastTableUpdateTime.CurrentValue > unixTime;
        }

        public UI.Screens.AnotherPlayerProfile.TournamentPlayerData GetCurrentPlayerData()
        {
            var uid = UserInfo.GetUserInfo().UserId.CurrentValue;
            // Returns null when the current user is not in the table.
            return Players.ContainsKey(uid) ? Players[uid] : null;
        }

        public DateTime GetRegistrationFinish()
        {
            var tournamentTypes = _storage.TournamentTypes;
            if (!tournamentTypes.ContainsKey(Id.CurrentValue))
            {
                // Id 0, or an id that is not among the stored types, yields MinValue.
                return DateTime.MinValue;
            }

            var tournamentType = tournamentTypes[Id.CurrentValue];
            return tournamentType.GetRegistrationFinish();
        }

        public enum StateE
        {
            UnreachableByHelicopterDistance,
            UserIsInvolvedNow,
            WaitingForNextTournament,
            WaitingForResults,
            AvailForRegistration,
        }

        /// <summary>
        /// The checks run in a fixed order: reachability comes first, then whether a current
        /// tournament exists, then registration, then whether it is running. Only after all of
        /// these does the letter flag choose between waiting for the next tournament and waiting
        /// for results.
        /// </summary>
        public StateE GetSectorState(GlobeSectors sector, UserInfo userInfo)
        {
            if (!sector.IsReachable(userInfo))
            {
                return StateE.UnreachableByHelicopterDistance;
            }
            
            var nearestTournamentType = TournamentTypes.GetCurrentTournamentType();
            if (nearestTournamentType == null)
            {
                return StateE.WaitingForNextTournament;
            }

            bool IsUserRegisteredOnNearestTournament()
            {
                return userInfo.Tournament.Id.CurrentValue == nearestTournamentType.Id;
            }

            if (!IsUserRegisteredOnNearestTournament())
            {
                return StateE.AvailForRegistration;
            }

            if (userInfo.Tournament.IsUserInvolved())
            {
                return StateE.UserIsInvolvedNow;
            }

            var sended = userInfo.Tournament.LetterSended.CurrentValue;
            return sended ? StateE.WaitingForNextTournament : StateE.WaitingForResults;
        }
    }
}
