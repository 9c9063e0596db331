/*
 * Turns server-sent client RPCs into calls on the Grenade component attached to the same object,
 * so each client sets up and shows the grenade the way the server says. RpcInitGrenade copies the
 * server's parameters into the grenade and then starts its client-side setup. The other RPCs pass
 * their arguments straight through to the matching Grenade method.
 */
using System;
using Network;
using static Network.Client.Player;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay {
    [RequireComponent(typeof(Grenade))]
    public class GrenadeNetwork : NetworkBehaviour {
        
        private Grenade _currentGrenade;
        
        /// <summary>
        /// Looks up the Grenade once and caches it; RequireComponent keeps a Grenade on this object
        /// for the lookup to find.
        /// </summary>
        private Grenade CurrentGrenade {
            get {
                if (_currentGrenade == null) {
                    _currentGrenade = GetComponent<Grenade>();
                }

                return _currentGrenade;
            }
        }
        
        [ClientRpc]
        public void RpcReset(Vector3 position) {}
        
        [ClientRpc]
        public void RpcFreezeTrail(bool isFreezed) {
            CurrentGrenade.FreezeTrail(isFreezed);
        }
        
        [ClientRpc]
        public void RpcInitGrenade(int id, string playerId, PlayerType playerType, Groups group,
            float height, float radius, float criticalRadius, Grenade.TypeE type) {
            // Every field is assigned before InitOnClient runs, so the client-side setup sees the
            // full configuration.
            CurrentGrenade.Id = id;
            CurrentGrenade.PlayerId = playerId;
            CurrentGrenade.PlayerType = playerType;
            CurrentGrenade.Group = group;
            CurrentGrenade.Height = height;
            CurrentGrenade.Radius = radius;
            CurrentGrenade.CriticalRadius = criticalRadius;
            CurrentGrenade.Type = type;
            CurrentGrenade.InitOnClient();
        }

        [ClientRpc]
        public void RpcShowArea(float timeToExplosion) {
            CurrentGrenade.ShowArea(timeToExplosion);
        }
        
        /// <summary>
        /// The position and effect path arrive as RPC arguments rather than being read from the
        /// grenade's own state.
        /// </summary>
        [ClientRpc]
        public void RpcShowExplosion(Vector3 position, string effectPath, float duration) {
            CurrentGrenade.ShowExplosion(position, effectPath, duration);
        }
    }
}
