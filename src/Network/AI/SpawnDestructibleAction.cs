/*
 * Loads a destructible prefab from Resources and has the game spawn it at the unit's Spawn-tagged
 * child, finishing in the same step.
 */
using System;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Network.AI
{
    [Serializable]
    public class SpawnDestructibleAction : ActionBase
    {
        private const string SPAWN_TAG = "Spawn";

        [HideInInspector] public string DesructiblePath = "Prefabs/Spawnable/ban_env_spawn_barrel_prefab";

        public override float BeginInvoke(Bot bot)
        {
            var spawnSlot = Utils.FindChildByTag(bot.CurrentUnit.transform, SPAWN_TAG);
            if (spawnSlot == null)
            {
                // Without a tagged child, the unit's own transform serves as the spawn point.
                spawnSlot = bot.CurrentUnit.transform;
            }

            var res = Resources.Load<GameObject>(Utils.GetResourcesPath(DesructiblePath));
            // If the prefab cannot be loaded, nothing is spawned and the action still ends.
            if (res != null)
            {
                bot.CurrentGame.SpawnDestructible(res, spawnSlot);
            }

            return 0f;
        }
    }

    [AddComponentMenu("AI/Spawn Destructible Action")]
    public class SpawnDestructibleActionDescription : ActionDescription
    {
        public SpawnDestructibleAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
