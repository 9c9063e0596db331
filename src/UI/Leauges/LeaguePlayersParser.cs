/*
 * Fetches the current user's league table from the auth server, turns the JSON reply into
 * LeaguePlayer objects and publishes them, ordered by LeaguePlayerOrderer, through
 * SortedLeaguePlayers. The constructor sends the first request and each UpdatePlayers call sends
 * another. The reply is handed to the main thread before parsing, and a successful parse replaces
 * the whole list, which views such as LeaguePlayersShower subscribe to. Request errors are only
 * logged, and a reply missing any expected level logs an error and leaves the list as it was.
 */
namespace UI.Leauges
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using MiniJSON;

    using Network;

    using UnityEngine;

    using Yarx.Subjects;

    public class LeaguePlayersParser
    {
        // Variables
        // ReSharper disable InconsistentNaming
        private readonly string _getPlayersRequest = "http://{0}/proj/pub/client_api.php?format=js&action=League:users&data[uid]={1}";

        // Constructors
        public LeaguePlayersParser()
        {
            // The list exists before the first request, so subscribers can observe it right away;
            // it stays empty until a reply is parsed.
            this.SortedLeaguePlayers = new ReactiveList<LeaguePlayer>();
            this.UpdatePlayers();
        }

        // Properties
        public ReactiveList<LeaguePlayer> SortedLeaguePlayers { get; private set; }

        // Public methods
        public void UpdatePlayers()
        {
            int userId = ServerSide.UserInfo.GetUserInfo().UserId.CurrentValue;
            string url = Utils.F(this._getPlayersRequest, ServerSide.AuthServer.DomainName, userId);
            // The success callback passes the reply to DoOnMainThread, so parsing and the list
            // update happen on the main thread, where subscribers change Unity UI objects.
            HttpRequestInThread request = new HttpRequestInThread { Url = url, OnError = Debug.LogError, OnSuccess = response =>
            {
                Singleton<DoOnMainThread>.Instance.InvokeAsync(() =>
                {
                    this.ParseLeaguePlayersFromResponse(response);
                });
                return null;
            } };

            request.Start(string.Empty, HttpRequestInThread.ModeE.SingleShot);
        }

        // Private methods
        private void ParseLeaguePlayersFromResponse(string response)
        {
            List<object> playersData = GetLeaguePlayersList(response);

            // A null list means the reply was malformed; the error is already logged and the
            // current players stay in place.
            if (playersData == null)
            {
                return;
            }

            List<LeaguePlayer> players = new List<LeaguePlayer>();

            foreach (object playerData in playersData)
            {
                Dictionary<string, object> playerDictionary = playerData as Dictionary<string, object>;
                players.Add(this.ParseLeaguePlayer(playerDictionary));
            }

            // Players are collected in reply order and then ordered as a whole before the visible
            // list is touched.
            IEnumerable<LeaguePlayer> sortedPlayers = LeaguePlayerOrderer.Order(players);
            // Clear followed by AddRange replaces the whole contents instead of merging them with
            // the previous reply.
            this.SortedLeaguePlayers.Clear();
            this.SortedLeaguePlayers.AddRange(sortedPlayers);
        }

        /// <summary>
        /// Expects a reply shaped like {"data": {"list": [ ... ]}} and returns the inner list. Each
        /// level that is missing or has the wrong type logs its own error and returns null.
        /// </summary>
        private static List<object> GetLeaguePlayersList(string response)
        {
            Dictionary<string, object> result = Json.Deserialize(response) as Dictionary<string, object>;

            if (result == null || !result.ContainsKey("data"))
            {
                Debug.LogError("Response with league players dont contain 'data'");
                return null;
            }

            Dictionary<string, object> usersData = result["data"] as Dictionary<string, object>;

            if (usersData == null || !usersData.ContainsKey("list"))
            {
                Debug.LogError("Response with league players dont contain users 'list'");
                return null;
            }

            List<object> users = usersData["list"] as List<object>;

            if (users == null)
            {
                Debug.LogError("Users list has wrong format");
                return null;
            }

            return users;
        }

        /// <summary>
        /// Each field is read by its JSON key through the BaseComponentInfo helpers, with an empty
        /// string or 0 passed as the fallback. LeaguePlayersShower matches uid against the current
        /// user's id.
        /// </summary>
        private LeaguePlayer ParseLeaguePlayer(Dictionary<string, object> playerData)
        {
            LeaguePlayer player = new LeaguePlayer
            {
                Name = ServerSide.UserInfoComponents.BaseComponentInfo.ParseString(playerData, "name", string.Empty), 
                Level = ServerSide.UserInfoComponents.BaseComponentInfo.ParseInt(playerData, "level", 0), 
                AvatarId = ServerSide.UserInfoComponents.BaseComponentInfo.ParseInt(playerData, "avatar", 0), 
                Rating = ServerSide.UserInfoComponents.BaseComponentInfo.ParseInt(playerData, "rating", 0), 
                RatingDiff = ServerSide.UserInfoComponents.BaseComponentInfo.ParseInt(playerData, "rating_diff", 0), 
                Uid = ServerSide.UserInfoComponents.BaseComponentInfo.ParseInt(playerData, "uid", 0), 
                Country = ServerSide.UserInfoComponents.BaseComponentInfo.ParseString(playerData, "country", string.Empty)
            };

            return player;
        }
    }
}
