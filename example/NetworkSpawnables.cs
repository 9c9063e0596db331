// The engine's part of the online fights' art: the network spawnable-objects asset (Resources "SpawnableObjects") and the
// blank placeholder prefabs the fight spawns, each carrying the asset id the asset lists it under.
using System;
using Network;
using UnityEngine;

namespace Example
{
    public static class NetworkSpawnables
    {
        public static void Create()
        {
            var spawnables = ScriptableObject.CreateInstance<SpawnableObjects>();
            // The PvP and coop arena of the fight tables (TestArena, key Main): its logic layer (the coop terror's enemy
            // comes out of map point 1 onto its neighbour 2) and its static layer, shared by the server's games; the units
            // the players and bots are made of.
            GameObject logic = Spawnable(spawnables, "Scenes/TestArena_Main_World.prefab", typeof(SpawnObject));
            FightScene.EnemyPoints(logic);
            Spawnable(spawnables, "Scenes/TestArena__World.prefab", typeof(SpawnObject), typeof(UnityEngine.Networking.NetworkIdentity), typeof(ConnectionIdentity));
            FightScene.UnitAnimator(FightScene.HitCollider(Spawnable(spawnables, "Units/Hero", typeof(Animator), typeof(Unit), typeof(GamePlay.Sync.SmoothTransform))));
            FightScene.UnitAnimator(FightScene.HitCollider(Spawnable(spawnables, "Units/Enemy", typeof(Animator), typeof(Unit), typeof(GamePlay.Sync.SmoothTransform))));
            // The gun and its bullet, which the fight server spawns on the clients, as a local fight's; the psi sphere.
            FightScene.Gun(Spawnable(spawnables, "Weapons/Gun", typeof(Weapon)), Spawnable(spawnables, "Weapons/Bullet", typeof(Bullet)).GetComponent<Bullet>());
            Spawnable(spawnables, "Fx/PsiSphere", typeof(PsiSphere));
            Resources.AddPlaceholder("Fx/Trajectory", StartObjects.Prefab("Trajectory", typeof(GamePlay.DetonateTrajectory)));
            Resources.AddPlaceholder(SpawnableObjects.RESOURCE_PATH, spawnables);
        }

        private static GameObject Spawnable(SpawnableObjects spawnables, string path, params Type[] components)
        {
            GameObject prefab = StartObjects.Prefab(path);
            string assetId = (spawnables.Objects.Count + 1).ToString("x32");
            StartObjects.Set(prefab.AddComponent<AssetId>(), "_assetId", assetId);
            foreach (Type component in components)
            {
                StartObjects.Deserialized(prefab.AddComponent(component), 3);
            }
            var item = new SpawnableObjects.Item { Path = path };
            StartObjects.Set(item, "_assetId", assetId);
            spawnables.Objects.Add(item);
            Resources.AddPlaceholder(path, prefab);
            return prefab;
        }
    }
}
