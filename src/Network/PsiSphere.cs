/*
 * A spawnable pickup sphere that a player collects by moving a unit inside the configured radius.
 * Init supplies the player list and storage and turns on the per-frame distance check. A copy set
 * up through OnSpawnOnClient only gets its group and never checks for pickup. Spawn and unspawn
 * are announced on the main command stream, and a pickup is sent on the server stream before the
 * object deactivates itself.
 */
using System.Collections.Generic;
using Network.Client;
using ServerData;
using UnityEngine;

namespace Network
{
    public class PsiSphere : AbstractSpawnable<PsiSphereSpawnData>
    {
        public const string EVENT_SPAWNED = "PsiSphere.EventSpawned";
        public const string EVENT_UNSPAWNED = "PsiSphere.EventUnspawned";
        public const string EVENT_COLLECT_PSI_SPHERE = "PsiSphere.EventCollectPsiSphere";

        public Groups Group;
        private bool _init;
        private List<Player> _players;
        private Storage _storage;

        private void OnDrawGizmos()
        {
            Color col = Gizmos.color;
            Gizmos.color = Color.magenta;
            // Editor marker whose radius is half the x scale.
            Gizmos.DrawSphere(transform.position, transform.localScale.x * 0.5f);
            Gizmos.color = col;
        }

        public void Init(List<Player> players, Groups group)
        {
            _storage = Storage.GetStorage();
            _players = players;
            _init = true;

            InitView(group);
        }

        public void InitView(Groups group)
        {
            Group = group;

            CommandsStreams.Main.OnNext(EVENT_SPAWNED, this);
        }

        private void Update()
        {
            // Nothing is checked until Init has run.
            if (!_init)
            {
                return;
            }

            foreach (Player player in _players)
            {
                // Players whose psi power already reaches the number of spells, or who have no
                // current unit, are passed over.
                if (player.PsiPower >= _storage.PsiSettings.Spells.Count || player.CurrentUnit == null)
                {
                    continue;
                }

                if (Vector3.Distance(player.CurrentUnit.transform.position, transform.position) < _storage.PsiSettings.PsiSphereRadius)
                {
                    CommandsStreams.Server.OnNext(EVENT_COLLECT_PSI_SPHERE, player, this);
                    // Deactivating triggers OnDisable, which announces the unspawn and turns the
                    // check off again.
                    gameObject.SetActive(false);
                }
            }
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext(EVENT_UNSPAWNED, this);
            _init = false;
        }

        public override void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
        {
            InitView((Groups) ((PsiSphereSpawnData) data.Data).Group);
        }

        public override BaseData GetCustomData()
        {
            // The group is sent as one byte and cast back to Groups in OnSpawnOnClient.
            return PsiSphereSpawnData.Create((byte) Group);
        }
    }
}
