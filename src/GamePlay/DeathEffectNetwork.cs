using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay
{
    [RequireComponent(typeof(DeathEffect))]
    public class DeathEffectNetwork : NetworkBehaviour
    {
        private DeathEffect _deathEffect;

        /// <summary>
        /// Looked up lazily, so an RPC that arrives first still finds the component.
        /// </summary>
        private DeathEffect CurrentDeathEffect
        {
            get
            {
                if (_deathEffect == null)
                {
                    _deathEffect = GetComponent<DeathEffect>();
                }
                return _deathEffect;
            }
        }
        /// <summary>
        /// Sent by the server and run on every client, so each plays the view effect itself.
        /// </summary>
        [ClientRpc]
        public void RpcStartEffect()
        {
            CurrentDeathEffect.StartEffectOnView();
        }

        /// <summary>
        /// The sending side of the RPC, which the UNet weaver generates; here the RPC runs in this
        /// process.
        /// </summary>
        public void CallRpcStartEffect()
        {
            RpcStartEffect();
        }
    }
}
