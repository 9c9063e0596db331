/*
 * Holds the client's view of the player's current fight search and fight, refreshed from server
 * dictionaries. Parse pushes each value into its reactive holder, passing the holder's current
 * value as the fallback, and then rebuilds the participant list with the local player first. Mode
 * and FightStartTime are plain fields that subscribers cannot observe. LeaveRatingDelta is written
 * only by OnFightStart, so a fight-start message and a regular update each need their own method.
 */
using AmfData;
using Assets.Scripts.Common;
using ServerSide.Responces;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class FightInfo : BaseComponentInfo
    {
        public UnityBehavior<int> FightId = new UnityBehavior<int>(0);
        public UnityBehavior<int> PvpSizeId = new UnityBehavior<int>(0);
        public UnityBehavior<int> FindStartTimestamp = new UnityBehavior<int>(0);
        public UnityBehavior<int> FindUpdateTimestamp = new UnityBehavior<int>(0);
        public UnityBehavior<int> FindTry = new UnityBehavior<int>(0);
        public UnityBehavior<StateE> State = new UnityBehavior<StateE>(StateE.Undefined);
        public UnityBehavior<string> AuthKey = new UnityBehavior<string>(string.Empty);
        public UnityBehavior<string> ClientHost = new UnityBehavior<string>(string.Empty);
        public UnityBehavior<int> ClientPort = new UnityBehavior<int>(0);
        /// <summary>
        /// Rebuilt by FillFightUsers through Clear and Add calls, so observers of this list see a
        /// clear followed by one add per participant.
        /// </summary>
        public ReactiveList<MatchingUser> FightUsers = new ReactiveList<MatchingUser>();
        /// <summary>
        /// Set on every Parse with an empty-string fallback instead of its own value, so an update
        /// without "fightType" replaces it with whatever GetGameMode returns for an empty string.
        /// </summary>
        public GameMode Mode = GameMode.None;
        /// <summary>
        /// Passed as its own fallback in Parse, unlike Mode, and it is not reactive, so changes
        /// raise no notification.
        /// </summary>
        public int FightStartTime;
        /// <summary>
        /// Written only by OnFightStart; Parse never touches it.
        /// </summary>
        public UnityBehavior<int> LeaveRatingDelta = new UnityBehavior<int>(0);

        /// <summary>
        /// Fight lifecycle, read from "fightState" as text; Undefined is the value before any
        /// update arrives.
        /// </summary>
        public enum StateE
        {
            Undefined = 0,
            Waiting = 1,
            Started = 2,
        };

        /// <summary>
        /// One fight participant, filled by FillFightUsers from an entry's userId, name, avatar and
        /// country fields.
        /// </summary>
        public class MatchingUser
        {
            public int UserId;
            public string Name;
            public int AvatarId;
            public string CounryCode;

            public override string ToString()
            {
                return Utils.F("UserId={0}; Name={1}; CounryCode={2}", UserId, Name, CounryCode);
            }
        }

        public void Parse(Dictionary<string, object> data)
        {
            State.OnNext(ParseState(data, "fightState", State.CurrentValue));
            FightId.OnNext(ParseInt(data, "fightId", FightId.CurrentValue));
            PvpSizeId.OnNext(ParseInt(data, "fightSizeId", PvpSizeId.CurrentValue));
            FindStartTimestamp.OnNext(ParseInt(data, "fightFindTime", FindStartTimestamp.CurrentValue));
            FindUpdateTimestamp.OnNext(ParseInt(data, "fightUpdateTime", FindUpdateTimestamp.CurrentValue));
            FindTry.OnNext(ParseInt(data, "fightFindTry", FindTry.CurrentValue));
            AuthKey.OnNext(ParseString(data, "fightAuthKey", AuthKey.CurrentValue));

            Mode = FightMatchingInfo.GetGameMode(ParseString(data, "fightType", string.Empty));
            FightStartTime = ParseInt(data, "fightStartTime", FightStartTime);

            // Null is passed as the fallback here, and the result goes straight into the host and
            // port reads, which fall back to their current values.
            Dictionary<string, object> fightServer = ParseDictionary(data, "fightServer", null);
            ClientHost.OnNext(ParseString(fightServer, "client_host", ClientHost.CurrentValue));
            ClientPort.OnNext(ParseInt(fightServer, "client_port", ClientPort.CurrentValue));

            // Runs last; it only touches FightUsers and reads "fightUsers" again from the same
            // dictionary.
            FillFightUsers(data);
        }

        /// <summary>
        /// Handles the separate fight-start message and reads only "leaveRatingDelta" from it.
        /// </summary>
        public void OnFightStart(Dictionary<string, object> data)
        {
            LeaveRatingDelta.OnNext(JsonUtils.JsonGetInt("leaveRatingDelta", data));
        }

        /// <summary>
        /// Leaves FightUsers untouched when "fightUsers" is absent. Otherwise it empties the list
        /// and, only when some entry's "userId" equals the local Uid, adds the local player first
        /// and then every other entry in dictionary order. For example, entries for the local
        /// player and two others give [local, other1, other2]; entries that lack the local player
        /// leave the list empty.
        /// </summary>
        private void FillFightUsers(Dictionary<string, object> data)
        {
            if (data.ContainsKey("fightUsers") == false)
            {
                return;
            }

            var uid = AuthServer.Get().Uid;
            Dictionary<string, object> fightUsers = ParseDictionary(data, "fightUsers", null);
            var meUserInfo = fightUsers.FirstOrDefaultValue(item =>
            {
                var dict = item as CMixArray;
                // The local entry is matched by comparing "userId" as a string, while the loop
                // below compares the parsed int against the converted Uid.
                return dict != null && (string)dict.Dynamic["userId"] == uid;
            });
            var meUserData = meUserInfo as CMixArray;
            // Clearing before the null check means an update whose users exclude the local player
            // still empties the list.
            FightUsers.Clear();
            if (meUserData == null)
                return;

            var meFields = meUserData.Dynamic;
            var meUserId = Utils.StringToInt(uid);

            FightUsers.Add(new MatchingUser
            {
                UserId = meUserId,
                CounryCode = ParseString(meFields, "country", string.Empty),
                Name = ParseString(meFields, "name", string.Empty),
                AvatarId = ParseInt(meFields, "avatar", 0),
            });

            foreach (var userInfo in fightUsers)
            {
                var userData = userInfo.Value as CMixArray;
                // Entries that are not CMixArray are skipped instead of stopping the rebuild.
                if (userData == null)
                    continue;

                var fields = userData.Dynamic;
                var userId = ParseInt(fields, "userId", 0);
                // The local player was already added first, so a matching id is skipped here.
                if (userId == meUserId || fields == null)
                {
                    continue;
                }

                FightUsers.Add(new MatchingUser
                {
                    UserId = userId,
                    CounryCode = ParseString(fields, "country", string.Empty),
                    Name = ParseString(fields, "name", string.Empty),
                    AvatarId = ParseInt(fields, "avatar", 0),
                });
            }
        }

        /// <summary>
        /// Prints the reactive fields one per line; Mode, FightStartTime and LeaveRatingDelta are
        /// not included.
        /// </summary>
        public override string ToString()
        {
            return "FightId: " + FightId
                + "\nPvpSizeId: " + PvpSizeId
                + "\nFindStartTimestamp: " + FindStartTimestamp
                + "\nFindUpdateTimestamp: " + FindUpdateTimestamp
                + "\nFindTry: " + FindTry
                + "\nState: " + State
                + "\nAuthKey: " + AuthKey
                + "\nClientHost: " + ClientHost
                + "\nClientPort: " + ClientPort
                + "\nFightUsers: " + FightUsers
                + "\n";
        }

        /// <summary>
        /// Parses the "fightState" text through the base enum-from-string helper, with the given
        /// state as the fallback.
        /// </summary>
        static StateE ParseState(Dictionary<string, object> data, string key, StateE defaultState)
        {
            return ParseEnumFromString(data, key, defaultState);
        }
    }
}
