// The engine's part of what a fight throws and casts: a unit's weapon bone, grenade, hand slot and psi ray; the launcher
// that the player's unit carries, with its missile; the psi powers' prefabs; the detonation's mark. Blank placeholders,
// each where the fight loads it.
using System;
using GamePlay;
using Network.Client.PsiPower;
using ServerData;
using UnityEngine;

namespace Example
{
    internal static class FightThrows
    {
        internal static void Unit(GameObject unit)
        {
            // The thrown grenade: it flies to its target and explodes there, hurting the units in its radius.
            var grenade = Asset("Weapons/Grenade", prefab => FightScene.Fill(FightScene.Add(prefab, typeof(Grenade))));
            // The grenade in the hand while the unit aims it.
            var inHand = Asset("Weapons/GrenadeInHand", prefab => { });
            // The psi ray's beam, which the unit's psi ray controller shows from its right hand.
            var ray = Asset("Fx/PsiRay", prefab => FightScene.Fill(FightScene.Add(prefab, typeof(WeaponRay))));
            // The player's grenade launcher, which its unit hangs on its weapon bone: it fires its missile, a grenade of the
            // missile type, from its muzzle.
            Asset(global::Unit.LAUNCHER_PREFAB_PATH, prefab =>
            {
                var launcher = (Weapon)FightScene.Add(prefab, typeof(Weapon));
                launcher.FireBones = new[] { StartObjects.Child(prefab, "Muzzle").transform };
                launcher.Bullet = Asset("Weapons/Missile", missile => FightScene.Fill(FightScene.Add(missile, typeof(Grenade))));
            });

            StartObjects.Child(unit, "WeaponBone").tag = global::Unit.WEAPON_BONE_TAG;
            var unitScript = unit.GetComponent<global::Unit>();
            StartObjects.Set(unitScript, "_grenade", grenade);
            StartObjects.Set(unitScript, "_throwableGrenadePrefab", inHand);
            StartObjects.Set(unitScript, "_rightHandSlot", StartObjects.Child(unit, "Slot_weapon_R").transform);
            StartObjects.Set(FightScene.Add(unit, typeof(PsiRayController)), "_weaponRayPrefab", ray.GetComponent<WeaponRay>());
            unit.AddComponent<PsiRayState>();
            // The bone over the head that the psi ray aims at and the damage labels rise from.
            unitScript.HpBarBone = StartObjects.Child(unit, "HpBarBone").transform;
            unitScript.HpBarBone.localPosition = new Vector3(0f, 2f, 0f);

            // The mark where a detonating unit will blow up.
            var trajectory = Resources.Load<GameObject>("Fx/Trajectory");
            if (trajectory != null && trajectory.GetComponent<DetonateTrajectory>() == null)
            {
                FightScene.Add(trajectory, typeof(DetonateTrajectory));
            }

            // The psi powers' prefabs where the data's psi items name them: the whirlpool, whose Expire clip ends it, and
            // the psi ball, a bullet that explodes where it hits.
            var storage = Storage.GetStorage();
            if (storage == null)
            {
                return;
            }
            foreach (var item in storage.Items.Values)
            {
                var psi = item.TypeAsPsi();
                if (psi == null || string.IsNullOrEmpty(item.Prefab))
                {
                    continue;
                }
                if (psi.PsiPropertiesType == Item.Psi.PsiPropertiesE.Whirlpool)
                {
                    Asset(item.Prefab, prefab =>
                    {
                        prefab.AddComponent<Animator>();
                        prefab.AddComponent<MecanimEventBroadcaster>();
                        FightScene.Add(prefab, typeof(Whirlpool));
                        ClipEvent.Add(prefab.GetComponent<Animator>(), "Expire", "EventHandler").Argument = "WhirlpoolExpired";
                    });
                }
                else if (psi.PsiPropertiesType == Item.Psi.PsiPropertiesE.Ball)
                {
                    Asset(item.Prefab, prefab => FightScene.Fill(FightScene.Add(prefab, typeof(PsiBallBullet))));
                }
            }
        }

        // The unit animator's psi ray state: a prepare's trigger is taken by its state, and a psi prepare whose spell (its
        // PsiPower int's) is a ray goes on at the finish's trigger to the ray's state, which takes it before the throw's
        // clip can: the ray is cast at the finish itself, and only the other throws and casts wait for GrenadeThrown.
        private class PsiRayState : MonoBehaviour
        {
            private bool _ray;

            private void Update()
            {
                var animator = GetComponent<Animator>();
                foreach (var prepare in new[] { "GrenadePrepare", "LauncherPrepare", "PsiPrepare" })
                {
                    if (animator.GetBool(prepare))
                    {
                        animator.ResetTrigger(prepare);
                        _ray = prepare == "PsiPrepare" && PsiPowerHelper.GetItem(Storage.GetStorage(), animator.GetInteger("PsiPower"))
                            .TypeAsPsi().PsiPropertiesType == Item.Psi.PsiPropertiesE.Ray;
                    }
                }
                if (_ray && animator.GetBool("PrepareFinish"))
                {
                    animator.ResetTrigger("PrepareFinish");
                    _ray = false;
                }
            }
        }

        // A prefab asset under its Resources path, made once.
        private static GameObject Asset(string path, Action<GameObject> make)
        {
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                prefab = StartObjects.Prefab(path);
                make(prefab);
                Resources.AddPlaceholder(path, prefab);
            }
            return prefab;
        }
    }
}
