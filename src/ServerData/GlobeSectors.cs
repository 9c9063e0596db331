/*
 * Holds one globe sector read from a server data dictionary and decides which kind of point it
 * shows on the globe for the current user. The constructor copies scalar fields with defaults,
 * turns the "terrors" list into ints and builds the nested stash with its three-slot reward. Grid,
 * mission and bonus references stay as ids and are resolved against the shared Storage when their
 * properties are read. GetCurrentType combines the sector's static type with the user's live state
 * and the last selection in GamePlay, in a fixed priority order.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Globe;
using UnityEngine;

namespace ServerData
{
    using System; 

    public class GlobeSectors : ContentEntity
    {

        public Storage Storage;

        public readonly int Id;
        public readonly string Title;

        private readonly string _Grid;
        private GlobeGrids _GridObj;

        private readonly int _MissionId;

        public readonly bool IsAddMission;
        public readonly TypeE Type;

        public List<int> Terrors;

        public readonly float Distance;
        public readonly int X;
        public readonly int Y;

        public readonly StashStruct Stash;

        public GlobeSectors(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var getValues = new JsonUtils.GetValues(null, data);

            getValues.Get(out Id,              "id",               0);
            // Literal backslash-n pairs in the title become real line breaks, so a title stored as
            // A\nB displays on two lines.
            Title = getValues.GetString("title", string.Empty).Replace("\\n", "\n");
            getValues.Get(out _Grid,           "grid",             string.Empty);
            getValues.Get(out _MissionId,      "missionId",        0);
            getValues.Get(out IsAddMission,    "isAddMission",     false);
            // A missing type falls back to None rather than to @base, because @base is the zero
            // value of the enum.
            Type = (TypeE)JsonUtils.ParseEnum(data, "type", TypeE.None);
            Terrors = InitArrayTerrors(storage, JsonUtils.GetList<object>(data, "terrors"));
            getValues.Get(out Distance,        "distance",         0f);
            getValues.Get(out X,               "x",                0);
            getValues.Get(out Y,               "y",                0);
            // The stash is read from the nested "stash" hash, and its reward comes from a further
            // "reward" hash inside that one.
            Stash = new StashStruct(storage, GetHash(data, "stash"));
        }

        public GlobeGrids Grid
        {
            // The grid is looked up by name on first access and cached; while the lookup yields
            // null, every access searches again.
            get { return _GridObj ?? (_GridObj = Utils.FindValue(this.Storage.GlobeGrids, item => item.Name == _Grid)); }
        }

        public Mission MissionId
        {
            get { return this.GetFrom(this.Storage.Missions, _MissionId, "MissionId"); }
        }




        private List<int> InitArrayTerrors(Storage storage, List<object> data)
        {
            var list = new List<int>();

            foreach(var o in data)
            {
                list.Add(JsonUtils.CastToInt(o));
            }

            return list;
        }




        /// <summary>
        /// Set at runtime; the constructor does not read it from the data.
        /// </summary>
        public Vector2 Rotation { get; set; }

        /// <summary>
        /// Checks run in priority order and the first match wins. For example, a citadel sector
        /// whose mission is unpassed and whose previous mission is passed or absent returns
        /// mission, not citadel. A tournament type outranks everything, including the user's pvp
        /// challenge point.
        /// </summary>
        public GlobePoints.TypeE GetCurrentType()
        {
            var userInfo = UserInfo.GetUserInfo();

            if (Type == TypeE.tournament)
                return GlobePoints.TypeE.tournament;

            if (Id == userInfo.PvpChallenge.PointId.CurrentValue)
                return GlobePoints.TypeE.pvp;

            // A mission point is shown only when its mission is unpassed and unlocked, meaning
            // there is no previous mission or the previous one is passed; otherwise evaluation
            // continues with the sector type.
            if (MissionId != null && !MissionId.IsPassed(userInfo))
            {
                if (MissionId.PrevId == null || MissionId.PrevId.IsPassed(userInfo))
                    return GlobePoints.TypeE.mission;
            }

            if (Type == TypeE.citadel)
                return GlobePoints.TypeE.citadel;

            if (Type == TypeE.@base)
                return GlobePoints.TypeE.blakeBase;

            if (userInfo.Mines.UserPointByGlobePointId.ContainsKey(Id))
                return GlobePoints.TypeE.mine;

            if (userInfo.Stashes.Points.Any(stash => stash.GlobePointId == Id))
                return GlobePoints.TypeE.stash;

            if (userInfo.FailedTerrors.Points.Any(terrorPoint => terrorPoint.GlobePointId == Id))
                return GlobePoints.TypeE.terrorFailed;

            // Only terror points with status New count here; a terror point in any other status
            // falls through to the later checks.
            if (userInfo.TerrorInfo.Points.Any(terror => terror.GlobePointId == Id && terror.Status.CurrentValue == TerrorInfo.TerrorPoint.StatusE.New))
                return GlobePoints.TypeE.terror;

            if (userInfo.EnemyBases.Points.Any(enemyBase => enemyBase.GlobePointId == Id))
                return GlobePoints.TypeE.enemyBase;

            if (userInfo.Patrol.Points.Any(patrolPoint => patrolPoint.GlobeSector.Id == Id))
                return GlobePoints.TypeE.patrol;

            // True when the last selected point is neither terror nor terrorFailed; it decides
            // which of the two fallbacks below can apply.
            var isNotTerror = GamePlay.LastSelected.Type != GlobePoints.TypeE.terror && !(GamePlay.LastSelected.Type == GlobePoints.TypeE.terrorFailed);

            // Outside a terror selection, the sector of the last fought terror point is shown as
            // terrorFake.
            if (isNotTerror && GamePlay.LastFightInformation.GetLastTerrorPointId() == Id)
                return GlobePoints.TypeE.terrorFake;

            // While a terror or failed terror point is selected, its own sector is shown as fake.
            if (!isNotTerror && GamePlay.LastSelected.Sector != null && GamePlay.LastSelected.Sector.Id == Id)
                return GlobePoints.TypeE.fake;

            return GlobePoints.TypeE.None;
        }

        /// <summary>
        /// Reachable when the modified helicopter distance is at least the sector's Distance, with
        /// equal values counting. A modified distance of 12 against a Distance of 12 is reachable,
        /// while 11.9 is not. The result compares only these two values.
        /// </summary>
        public bool IsReachable(UserInfo userInfo)
        {
            var distance = HelicopterUtils.GetHelicopterModifiedDistance();
            return distance >= Distance;
        }



        /// <summary>
        /// Stash settings of the sector: a reward and a lifetime that defaults to 0 when absent.
        /// </summary>
        public class StashStruct : ContentEntity
        {
            public Storage Storage;

            public readonly StashReward Reward;

            public readonly int Lifetime;

            public StashStruct(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;

                var getValues = new JsonUtils.GetValues(null, data);

                Reward = new StashReward(storage, GetHash(data, "reward"));
                getValues.Get(out Lifetime,              "lifetime",               0);
            }

            public class StashReward : ContentEntity
            {
                public Storage Storage;

                /// <summary>
                /// Bonus ids for the three reward slots, 0 when a slot key is missing; each one
                /// resolves against Storage.Bonuses on every property read.
                /// </summary>
                private readonly int _Slot1;
                private readonly int _Slot2;
                private readonly int _Slot3;

                public StashReward(Storage storage, Dictionary<string, object> data)
                {
                    this.Storage = storage;

                    var getValues = new JsonUtils.GetValues(null, data);

                    getValues.Get( out _Slot1,              "slot1",               0);
                    getValues.Get( out _Slot2,              "slot2",               0);
                    getValues.Get( out _Slot3,              "slot3",               0);
                }

                public Bonuses Slot1
                {
                    get { return this.GetFrom(this.Storage.Bonuses, _Slot1, "Slot1"); }
                }

                public Bonuses Slot2
                {
                    get { return this.GetFrom(this.Storage.Bonuses, _Slot2, "Slot2"); }
                }

                public Bonuses Slot3
                {
                    get { return this.GetFrom(this.Storage.Bonuses, _Slot3, "Slot3"); }
                }
            }
        }

        

        public enum TypeE
        {
            @base          = 0,
            controlled     = 1,
            mine           = 2,  // Шахта
            citadel        = 3,  // Цитадель
            enemyBase      = 4,  // Вражеская база
            tournament     = 5,  // Турнирная звёздочка
            None           = int.MaxValue
        }
    }
}
