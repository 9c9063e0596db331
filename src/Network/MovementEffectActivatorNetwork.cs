/*
 * Network side of the movement effect: a client RPC that passes a show or hide flag to the
 * MovementEffectActivator on the same object.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class MovementEffectActivatorNetwork : NetworkBehaviour
    {
        #region Private

        private MovementEffectActivator _movementEffectActivator;

        /// <summary>
        /// The component is looked up on first use and then cached. While none is found, each
        /// access searches again.
        /// </summary>
        private MovementEffectActivator MovementEffectActivator
        {
            get
            {
                if(_movementEffectActivator == null)
                {
                    _movementEffectActivator = GetComponent<MovementEffectActivator>();
                }
                return _movementEffectActivator;
            }
        }

        #endregion

        #region Network functions

        /// <summary>
        /// UNet sends a ClientRpc from the server to the clients and runs it there.
        /// </summary>
        [ClientRpc]
        public void RpcSetActive(bool isActive)
        {
            MovementEffectActivator.SetActive(isActive);
        }

        /// <summary>
        /// The sending side of the RPC, which the UNet weaver generates; here the RPC runs in this
        /// process.
        /// </summary>
        public void CallRpcSetActive(bool isActive)
        {
            RpcSetActive(isActive);
        }

        #endregion
    }
}
