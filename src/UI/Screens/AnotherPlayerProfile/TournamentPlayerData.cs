/*
 * Reads one player's tournament row from server data on top of the base profile fields.
 * TournamentInfo later sets Place, a zero-based list position, and VisualPlace, a one-based
 * position shared by tied scores.
 */
using Assets.Scripts.Common;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public class TournamentPlayerData : AnotherPlayerProfileData
    {
        public TournamentPlayerData(Dictionary<string, object> userData) : base(userData)
        {
            Id                = JsonUtils.JsonGetIntAlways("uid", userData, 0);
            Score             = JsonUtils.JsonGetIntAlways("score", userData, 0);
            ScoreOnAttack     = JsonUtils.JsonGetIntAlways("scoreOnAttack", userData, 0);
            Attacked          = JsonUtils.JsonGetBool("attacked", userData, false);
            FightsCount       = JsonUtils.JsonGetIntAlways("fightCount", userData, 0);
            HasPremium        = JsonUtils.JsonGetBool("premium", userData, false);
        }

        public int Id {get; private set;}
        public int Score {get; private set;}
        public int ScoreOnAttack {get; private set;}
        public int Place {get; set;}
        public bool Attacked {get; set;}
        public int VisualPlace { get; set; }
        public int FightsCount { get; set; }
        public bool HasPremium {get; private set;}
        

        /// <summary>
        /// Reads the value GetPlacesDeltas produced for this Id. A missing entry means the place
        /// did not change and returns 0. The int.MinValue marker for a player with no saved place
        /// also becomes 0 unless ignoreNewPlayers is false.
        /// </summary>
        public int PlaceDelta(Dictionary<int, int> deltas, bool ignoreNewPlayers = true)
        {
            if (deltas.ContainsKey(Id))
            {
                if (ignoreNewPlayers)
                {
                    return deltas[Id] > int.MinValue ? deltas[Id] : 0;
                }
                
                return deltas[Id];
            }

            return 0;
        }
    }
}
