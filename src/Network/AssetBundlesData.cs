/*
 * Lists the prefab paths the receiver should load before a match, each with a count, along with
 * the world center and scene name. Create walks every player and collects unit and weapon prefabs,
 * plus, for bots, the units they may spawn. It can optionally reserve those counts with
 * SpawnManager. It then adds the airstrike trajectory prefab and the scene logic prefabs, which
 * are never reserved. Counts are sent as single bytes.
 */
using GamePlay.Sync;
using Network.AI;
using Network.Client;
using Newtonsoft.Json;
using ServerData;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class AssetBundlesData : BaseData
    {
        public const short MsgType = 1071;

        public AssetBundlesData()
        {
            Bundles = new Dictionary<string, int>();
        }

        public override short MessageType { get { return AssetBundlesData.MsgType; } }

        public Vector3 WorldCenter { get; private set; }

        public string SceneName { get; private set; }

        public Dictionary<string, int> Bundles { get; private set; }

        public static AssetBundlesData Create(Game game, bool reserved)
        {
            AssetBundlesData result = DataFactory.Create<AssetBundlesData>();
            // Ensures the map starts empty whatever instance the factory returns.
            result.Bundles.Clear();
            result.WorldCenter = GamePlay.Sync.WorldCenter.Position;
            result.SceneName = game.World.SceneName;
            Storage storage = ServerData.Storage.GetStorage();
            var bots = storage.Bots.ToList().ConvertAll(item => item.Value);
            // Counts bots that have a detonate action, capped at 6. This becomes the count
            // requested for the trajectory prefab.
            int canCallAirstrike = 0;

            foreach (Network.Client.Player player in game.Players)
            {
                result.AddBundle(player.UnitPrefabPath, 1);

                foreach (Weapon weapon in player.Weapons)
                {
                    result.AddWeaponPath(weapon.PrefabPath);
                }

                Network.AI.Bot bot = player as Network.AI.Bot;

                if (bot != null)
                {
                    foreach (ServerData.Bot spawnableBot in bot.Description.Info.GetSpawnableBots(bots))
                    {
                        string botUnitPerfabPath = spawnableBot.Unit.PrefabPath;
                        result.AddBundle(botUnitPerfabPath, 1);

                        result.AddWeaponPath(Assets.Scripts.Common.Utils.GetResourcesPath(spawnableBot.Unit.WeaponPrefab));
                    }

                    if (HasDetonateAction(bot))
                    {
                        // Pre-increment then clamp, so a seventh detonating bot still leaves the
                        // count at 6.
                        canCallAirstrike = Mathf.Clamp(++canCallAirstrike, 0, 6);
                    }               
                }
            }

            // Only bundles collected so far are reserved. The entries added below are sent but not
            // reserved.
            if (reserved)
            {
                foreach (var bundle in result.Bundles)
                {
                    SpawnManager.Reserve(bundle.Key, bundle.Value);
                }
            }

            // Backslashes become forward slashes before the path is used as a key. If this path is
            // already in the map, it is incremented instead of taking the airstrike count.
            result.AddBundle(storage.WeaponSettings.DetonateTrajectoryPrefab.Replace("\\", "/"), canCallAirstrike);
            foreach(var logicPath in game.World.LogicPathes) {
                // Each logic path becomes Assets/Resources/Scenes/<path>.prefab and is requested
                // with a count of 0.
                result.AddBundle(GetPrefabPath(Path.Combine("Resources/Scenes/", logicPath)), 0);
            }


            return result;
        }

        private void AddWeaponPath(string path)
        {
            // Non-empty paths are expanded to the full resources path. Empty or null ones pass
            // through and are dropped by AddBundle. New weapon entries start at a count of 2.
            AddBundle(Assets.Scripts.Common.Utils.IsNonEmpty(path) ? Assets.Scripts.Common.Utils.GetFullResourcesPath(path) : path, 2);
        }

        private static bool HasDetonateAction(Network.AI.Bot bot)
        {
            foreach (var action in bot.Description.Info.Actions)
            {
                if (action is DetonateAction)
                    return true;
            }

            return false;
        }

        private static string GetPrefabPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            return Path.Combine("Assets/", path) + ".prefab";
        }

        /// <summary>
        /// A new path gets minCount, while a repeated path ignores minCount and adds one, capped at
        /// 15. For example, a weapon path seen three times goes 2, 3, 4, and a logic path at 0
        /// becomes 1 if added again.
        /// </summary>
        private void AddBundle(string path, int minCount = 1)
        {
            if (string.IsNullOrEmpty(path)) { return; }

            if (Bundles.ContainsKey(path))
            {
                Bundles[path] = Mathf.Min(15, Bundles[path]+1);
            }
            else
            {
                Bundles.Add(path, minCount);
            }
        }

        public override void Deserialize(NetworkReader reader)
        {
            WorldCenter = reader.ReadVector3();
            SceneName = reader.ReadString();
            // The bundle total is a four-byte int, but each bundle count is a single byte, which
            // the cap of 15 keeps in range.
            int count = reader.ReadInt32();
            Bundles.Clear();

            for (int i = 0; i < count; i++)
            {
                Bundles.Add(reader.ReadString(), reader.ReadByte());
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(WorldCenter);
            writer.Write(SceneName);
            writer.Write(Bundles.Count);

            foreach (var pair in Bundles)
            {
                writer.Write(pair.Key);
                writer.Write((byte)pair.Value);
            }
        }

        public override string EventName
        {
            get
            {
                return "Connector.assetsBundles";
            }
        }
    }
}
