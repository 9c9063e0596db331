/*
 * Builds the runtime description of one gameplay wave from two optional sources. A JSON dictionary
 * supplies the move-to-next-point flag, destructible entries (each a prefab loaded from Resources
 * and matched to a map point) and an optional Bezier spline. A fight wave supplies the timings,
 * the bot limit, the spawn range, the bot entries and the active and unlocked point ids. Init
 * fills the fields and returns this, so it can be chained after AddComponent. IsValidPoint then
 * reads the two point-id sets to decide where a given bot may appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay.Bezier;
using MiniJSON;
using Network;
using Network.Client;
using ServerData;
using UnityEngine;
using Yarx;

namespace Assets.Prototype.Gameplay
{
    public class WaveDescription : MonoBehaviour
    {
        public const string DESTRUCTIBLES_KEY = "destructibles";
        public const string ORDER_KEY = "order";
        public const string SPLINE_KEY = "spline";
        public const string WAIT_SECONDS_KEY = "waitSeconds";
        public const string DESTRUCTIBLES_WAIT_SECONDS_KEY = "destructiblesWaitSeconds";
        public const string SLOT_SPAWN_WAIT_SECONDS_KEY = "slotSpawnWaitSeconds";
        public const string IS_MOVE_TO_NEXT_POINT_KEY = "isMoveToNextPoint";
        public const string MAP_POINTS = "mapPoints";
        public const string MAP_POINT_ID = "id";
        public const string MAP_POINT_X = "x";
        public const string MAP_POINT_Y = "y";
        public const string MAP_POINT_BOTS = "bots";
        public const string MAP_POINT_IS_LOCKABLE = "isLockable";

        public BotData[] Bots;
        public DestructableData[] Destructables;
        public int Order;

        public BezierSpline Spline;
        public float WaitSeconds;
        public float DestructablesWaitSeconds;
        public float SlotSpawnWaitSeconds;

        public int MaxBots;
        public bool IsMoveToNextPoint;
        public bool WaitDeathAllBots;
        
        /// <summary>
        /// Map point ids parsed from the fight wave. The set instances never change; Convert clears
        /// and refills their contents.
        /// </summary>
        private readonly HashSet<int> _activePoints = new HashSet<int>();
        private readonly HashSet<int> _unlockedPoints = new HashSet<int>();

        public Vector2 SpawnRange { get; set; }

        public HashSet<int> ActivePoints
        {
            get { return _activePoints; }
        }

        public HashSet<int> UnlockedPoints
        {
            get { return _unlockedPoints; }
        }

        /// <summary>
        /// Either source may be null, and then the fields it would set keep their inspector or
        /// earlier values.
        /// </summary>
        public WaveDescription Init(Storage storage, Dictionary<string, object> waveData, 
            List<MapPoint> points, Fight.Battle.IWave fightWave)
        {
            if (waveData != null)
            {
                IsMoveToNextPoint = JsonUtils.JsonGetBool(IS_MOVE_TO_NEXT_POINT_KEY, waveData);

                var destructibles = new List<DestructableData>();
                // The indexer throws when the "destructibles" key is missing, and the cast yields
                // null when the value is not a list, so waveData must hold that key with a list.
                // An entry that is not a dictionary becomes a null element here.
                var destructiblesData = (waveData[DESTRUCTIBLES_KEY] as List<object>).Select(part => part as Dictionary<string, object>).ToList();
                foreach (var destructibleData in destructiblesData)
                {
                    var path = JsonUtils.JsonGetString("path", destructibleData);
                    var point = JsonUtils.JsonGetInt("point", destructibleData);
                    var count = JsonUtils.JsonGetInt("count", destructibleData);

                    // An entry whose prefab fails to load is dropped with no error, so
                    // Destructables can be shorter than the JSON list.
                    var item = Resources.Load<GameObject>(Utils.GetResourcesPath(path));
                    if (item != null)
                    {
                        var destructibleWavePart = new DestructableData
                        {
                            Destructable = item.GetComponent<Destructable>(),
                            Point = points.Find(point1 => point1.Id == point),
                            Count = count
                        };
                        destructibles.Add(destructibleWavePart);
                    }
                }
                // Replaced on every call that has waveData, even when no entry loaded.
                Destructables = destructibles.ToArray();

                if (waveData.ContainsKey(SPLINE_KEY))
                {
                    // The spline lives on its own new GameObject, not under this component's
                    // object.
                    var objBezier = new GameObject();
                    Spline = objBezier.AddComponent<BezierSpline>();
                    Spline.Deserialize(waveData[SPLINE_KEY] as Dictionary<string, object>);
                }
            }

            if (fightWave != null)
            {
                var botParts = new List<BotData> ();
                // One BotData per fight-wave bot entry, kept in the same order.
                foreach (var botCount in fightWave.Bots)
                {
                    botParts.Add(new BotData(botCount));
                }

                WaitSeconds = fightWave.StartDelay;
                SlotSpawnWaitSeconds = fightWave.SpawnDelay;
                MaxBots = fightWave.MaxBots;
                WaitDeathAllBots = fightWave.WaitDeathAllPrevBots;
                // x holds the minimum and y the maximum of the range.
                SpawnRange = new Vector2(fightWave.SpawnRangeMin, fightWave.SpawnRangeMax);

                Bots = botParts.ToArray();

                // An empty id list leaves the matching set as it was, so earlier ids carry over.
                Convert(fightWave.ActivePoints, ActivePoints);
                Convert(fightWave.UnlockedPoints, UnlockedPoints);
            }
            return this;
        }

        /// <summary>
        /// A point qualifies only when it lists the bot code, is active, and is not unlocked.
        /// Example: with ActivePoints {3, 5} and UnlockedPoints {5}, point 3 listing the code
        /// passes and point 5 fails.
        /// </summary>
        public bool IsValidPoint(MapPoint point, string code)
        {
            var pointId = point.Id;
            var hasBot = point.BotsSet.Contains(code);
            return hasBot && ActivePoints.Contains(pointId) && !UnlockedPoints.Contains(pointId);
        }

        /// <summary>
        /// Each id string goes through int.Parse, which throws FormatException on non-numeric text.
        /// Duplicate ids collapse into one set entry.
        /// </summary>
        private void Convert(List<string> source, HashSet<int> dist)
        {
            if (source.Count > 0)
            {
                dist.Clear();
                foreach (var point in source)
                {
                    dist.Add(int.Parse(point));
                }
            }
        }

        [Serializable]
        public class BotData
        {
            public const string BOT_KEY = "bot";
            public const string POINT_KEY = "point";
            public const string COUNT_KEY = "count";

            /// <summary>
            /// Both multipliers default to 1 (no change); only the fight-wave constructor sets
            /// other values.
            /// </summary>
            private readonly float _hpModificator = 1f;
            private readonly float _damageModificator = 1f;

            public BotDescription Enemy;
            public int Count;
            /// <summary>
            /// Stays -1 unless the (id, itemId) constructor is used.
            /// </summary>
            public readonly int ItemId = -1;
            [HideInInspector]
            public Network.Client.Player.PlayerType Type;

            private Bot _storageBot;

            public BotData(int id)
            {
                Id = id;
            }

            public BotData(int id, int itemId)
            {
                Id = id;
                ItemId = itemId;
            }

            /// <summary>
            /// Looks the bot up by name both in storage and in botsInfo. Either lookup returning
            /// null makes the following member accesses throw, so code must name a known bot in
            /// both.
            /// </summary>
            public BotData(int id, string code, int count, List<Bot> botsInfo, Storage storage, bool notBlockWave = false)
            {
                Id = id;
                Info = new BotInfo {Code = code};
                Count = count;
                
                var bot = Utils.FirstOrDefaultValue(storage.Bots, x => x.Name == code);
                Rank = bot.Rank;
                var botInfo = botsInfo.Find(b => b.Name == code);
                Name = botInfo.Unit.Title;
                NotBlockWave = notBlockWave;

                // The logic JSON is applied first and then Health and UnitId are overwritten, so
                // the botsInfo values win over anything the JSON sets.
                var info = Json.Deserialize(botInfo.Logic.Info) as Dictionary<string, object>;
                Info.Deserialize(info);
                Info.Health = botInfo.Health;
                Info.UnitId = botInfo.Unit.Id;
            }

            public BotData(Fight.Battle.Wave.BotsBot botCount)
            {
                var bot = botCount.Bot;
                Id = bot.Id;
                Count = botCount.Count;
                NotBlockWave = botCount.NotBlockWave;
                Rank = bot.Rank;
                Name = bot.Unit.Title;
                
                var info = Json.Deserialize(bot.Logic.Info) as Dictionary<string, object>;
                
                // Here Health and UnitId are set before Deserialize runs, the reverse of the order
                // in the other constructor, so values set by Deserialize would win.
                Info = new BotInfo
                {
                    Code = bot.Name,
                    Health = bot.Health,
                    UnitId = bot.Unit.Id
                };
                Info.Deserialize(info);
                _hpModificator = botCount.HpModificator;
                _damageModificator = botCount.DamageModificator;
            }

            public int Id { get; private set; }

            public Bot.RankE Rank { get; set; }
            
            public BotInfo Info { get; set; }

            public string Name { get; set; }
            
            public bool NotBlockWave { get; set; }

            public Bot StorageBot
            {
                // Read from the global storage by Id on first access and cached for later reads.
                get { return _storageBot ?? (_storageBot = Storage.GetStorage().Bots[Id]); }
            }
            
            public bool SpawnedByWaveManager { get; set; }

            public float HpModificator
            {
                get { return _hpModificator; }
            }

            public float DamageModificator
            {
                get { return _damageModificator; }
            }
        }

        [Serializable]
        public class DestructableData
        {
            public const string PATH_KEY = "path";
            public const string POINT_KEY = "point";
            public const string COUNT_KEY = "count";

            public Destructable Destructable;
            /// <summary>
            /// Null when no map point matched the JSON point id.
            /// </summary>
            public MapPoint Point;
            public int Count;
        }
    }
}
