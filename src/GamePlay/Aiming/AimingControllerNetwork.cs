/*
 * Relays client RPCs from the server to the AimingController on the same object: a reliable flag
 * for chest updates, and unreliable-channel rotation updates, where the body rotation arrives as a
 * CompressedQuaternion and is expanded before use.
 */
using UnityEngine;
using UnityEngine.Networking;
using GamePlay.Sync;

using UnityEngine.Networking.NetworkSystem;

namespace GamePlay.Aiming
{
    public class AimingControllerNetwork : NetworkBehaviour
    {
        private AimingController _aimingController;

        /// <summary>
        /// Looks the component up on first use and caches it; the null check runs on every access,
        /// so the lookup repeats until a component is found.
        /// </summary>
        private AimingController CurrentAimingController
        {
            get
            {
                if (_aimingController == null)
                {
                    _aimingController = GetComponent<AimingController>();
                }

                return _aimingController;
            }
        }
    

        [ClientRpc]
        public void RpcUpdateState(bool value)
        {
            CurrentAimingController.NeedUpdateChest = value;
        }

        [ClientRpc(channel = Channels.DefaultUnreliable)]
        public  void RpcSetRotations(CompressedQuaternion rotation)
        {
            CurrentAimingController.SetClientRotation(rotation.GetRotation());
        }

        [ClientRpc(channel = Channels.DefaultUnreliable)]
        public void RpcSetChestRotations(Quaternion rotation)
        {
            CurrentAimingController.SetChestRotation(rotation);
        }

    }
}
