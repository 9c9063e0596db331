/*
 * Describes one point on the globe map: its position, a static type and a travel distance, all
 * read from JSON. GetCurrentType works out what the point shows right now by checking the current
 * user's state (PvP challenge, mines, stashes, terror points, enemy bases and the last fight) in a
 * fixed priority order, using the static type only for citadels and Blake bases. IsReachable
 * compares the point's distance with the helicopter's modified range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerData
{
    public class GlobePoints : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly string Title;
        public readonly string Name;
        public readonly TypeE Type;
        public readonly float X;
        public readonly float Y;
        public readonly float Z;
        public readonly float Distance;
        public readonly bool IsBase;

        public GlobePoints(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
            values.Get(out Id, "id", 0);
            // Turns literal two-character \n sequences from the JSON into real line breaks.
            Title = values.GetString("title", string.Empty).Replace("\\n", "\n");
            Name = values.GetString("name", string.Empty).Replace("\\n", "\n");
            // Falls back to TypeE.None when no type is parsed, which is distinct from mission, the
            // first member.
            Type = JsonUtils.ParseEnum(data, "type", TypeE.None);
            values.Get(out X, "x", 0f);
            values.Get(out Y, "y", 0f);
            values.Get(out Z, "z", 0f);
            values.Get(out Distance, "distance", 0f);
            values.Get(out IsBase, "isBase", false);
        }

        /// <summary>
        /// Packs only X and Y; Z is not part of the rotation.
        /// </summary>
        public Vector2 Rotation
        {
            get { return new Vector2(X, Y); }
        }
        
        /// <summary>
        /// Checks run in priority order and the first match wins, so a point that is both the
        /// active PvP challenge and a mine returns pvp; a point whose static Type is neither
        /// citadel nor blakeBase and matches no user state returns mission.
        /// </summary>
        public TypeE GetCurrentType()
        {
            var storage = Storage.GetStorage();
            UserInfo user = UserInfo.GetUserInfo();

            // The PvP challenge check comes before the static type, so it overrides even citadel
            // and Blake base points.
            if (this.Id == user.PvpChallenge.PointId.CurrentValue)
                return TypeE.pvp;

            if (this.Type == TypeE.citadel || this.Type == TypeE.blakeBase)
                return this.Type;

            if (user.Mines.UserPointByGlobePointId.ContainsKey(this.Id))
                return TypeE.mine;
            
            if (user.Stashes.Points.Any(stash => stash.GlobePointId == this.Id))                
                return TypeE.stash;            
            
            if (user.FailedTerrors.Points.Any(terrorPoint => terrorPoint.GlobePointId == this.Id))
                return TypeE.terrorFailed;
            
            // Only terror points whose status is still New count here; failed ones were already
            // caught by the check above.
            if (user.TerrorInfo.Points.Any(terror => terror.PointId == this.Id && terror.Status.CurrentValue == TerrorInfo.Point.StatusE.New))
                return TypeE.terror;

            // Marks the point of the last terror fight when no current terror entry claimed it.
            if (LastFightInformation.GetLastTerrorPointId() == this.Id)
                return TypeE.terrorFake;

            if (user.EnemyBases.Points.Any(enemyBase => enemyBase.GlobePointId == this.Id))
                return TypeE.enemyBase;

            return TypeE.mission;
        }

        public bool IsReachable(UserInfo userInfo)
        {
            // The helicopter's range after the user's distance bonus; for example, a range of 230
            // reaches a point at distance 230 but not one at 250.
            int lvl = HelicopterUtils.GetHelicopterModifiedDistance();
            if(lvl < this.Distance)
                return false;
            
            return true;
        }
        
        public enum TypeE
        {
            mission,
            pvp,
            terror,
            blakeBase,
            mine,
            dailyBonuses,
            citadel,
            stash,
            universal,
            terrorFailed,
            terrorFake,
            enemyBase,
            patrol,
            fake,
            tournament,
            /// <summary>
            /// Set to Int32.MaxValue so the parse fallback stays apart from the members numbered 0
            /// upward.
            /// </summary>
            None = Int32.MaxValue
        }
    }
}
