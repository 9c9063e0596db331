/*
 * Holds the setup of one fight: ids, game mode, the PlayerInfo list and the bot multipliers.
 * Create builds it from a server JSON dictionary and turns each entry of "users" into a PlayerInfo
 * through PlayerInfo.Create. The short constructor gives an empty player list and mode -1.
 * GetAveragePlayersRating and GetCoopInitiator only read the Players list.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network.AI;
using UnityEngine;

namespace Network
{
    public class GameInfo
    {
        public int FightId { get; private set; }
        public int FightIndex { get; private set; }
        public int SizeId { get; private set; }
        public string UserId { get; private set; }
        public List<PlayerInfo> Players { get; private set; }
        public GameMode Mode { get; private set; }
        public bool IsAutotestGame { get; private set; }
        /// <summary>
        /// Backing field for BotDamageMultiplier; while left at 0 it reads as 1.
        /// </summary>
        private float _botDamageMultiplier;
        public float BotHpMultiplier { get; set; }

        public string EnemyPlayerCountry { get; set; }

        public string EnemyPlayerName { get; set; }

        public GameInfo(int fightId, int sizeId) : this(fightId, new List<PlayerInfo>(), (GameMode)(-1), sizeId)
        {
        }

        public GameInfo(int fightId, List<PlayerInfo> players, GameMode mode, int sizeId = -1, bool isAutotestGame = false, String enemyPlayerCountry = "")
        {
            IsAutotestGame = isAutotestGame;
            FightId = fightId;
            Players = players;
            Mode = mode;
            SizeId = sizeId;
            UserId = String.Empty;
            EnemyPlayerCountry = enemyPlayerCountry;
        }

        /// <summary>
        /// A stored value near 0, an unset field included, reads as 1, so the getter never returns
        /// a multiplier of about zero.
        /// </summary>
        public float BotDamageMultiplier
        {
            get { return Mathf.Approximately(_botDamageMultiplier, 0) ? 1 : _botDamageMultiplier; }
            set { _botDamageMultiplier = value; }
        }

        public static GameInfo Create(Dictionary<string, object> gameData)
        {
            int fightId = gameData.JsonGetIntAlways("fightId");
            int sizeId = gameData.JsonGetIntAlways("sizeId");
            List<object> users = gameData["users"] as List<object>;
            var players = new List<PlayerInfo>();
            players.AddRange(users.ConvertAll(user => PlayerInfo.Create(user as Dictionary<string, object>)));
            // The boxed value is unboxed straight to long, so "mode" must hold a long; any other
            // numeric type throws InvalidCastException.
            GameMode gameMode = (GameMode) ((long) gameData["mode"]);
            // The initializer runs after the constructor, so the "user_id" value replaces the
            // empty UserId set there.
            GameInfo gameInfo = new GameInfo(fightId, players, gameMode, sizeId)
            {
                FightIndex = gameData.JsonGetIntAlways("fightIndex"),
                BotHpMultiplier = 1f,
                BotDamageMultiplier = 1f,
                UserId = gameData.JsonGetString("user_id")
            };
            return gameInfo;
        }

        public int GetAveragePlayersRating()
        {
            int sum = 0;
            int counter = 0;
            foreach (var playerInfo in Players)
            {
                if (playerInfo.Rating <= 0)
                {
                    continue;
                }
                sum += playerInfo.Rating;
                counter++;
            }
            // Players rated 0 or below are skipped. Dividing by at least 1 gives 0 when no player
            // is rated. Ratings 1000, 0, 1200 and 1401 give 3601 / 3 = 1200.33, which rounds to
            // 1200.
            return Mathf.RoundToInt(sum / Mathf.Max(1f, counter));
        }

        public PlayerInfo GetCoopInitiator()
        {
            // Returns the first player whose IsAlly is false, or null when every player is an ally
            // or the list is empty.
            return Players.Find((PlayerInfo info) => !info.IsAlly);
        }
    }
}
