/*
 * UNet companion of SplineMovement whose ClientRpc methods forward enable, disable and amount
 * changes to the SplineMovement on the same object. It turns byte point ids and slot indexes back
 * into slots with MapPoint.GetSlot. The CallRpc methods run the RPCs directly in this process.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    [RequireComponent(typeof(SplineMovement))]
    public class SplineMovementNetwork : NetworkBehaviour
    {
        private SplineMovement _currentSplineMovement;

        /// <summary>
        /// Looks the component up once and caches it.
        /// </summary>
        private SplineMovement CurrentSplineMovement
        {
            get
            {
                if (_currentSplineMovement == null)
                    _currentSplineMovement = GetComponent<SplineMovement>();
                return _currentSplineMovement;
            }
        }

        #region Network

        [ClientRpc]
        public void RpcEnableMove(byte currentPoint,
            byte currentSlot,
            byte nextPoint,
            byte nextSlot)
        {
            CurrentSplineMovement.EnableMove( MapPoint.GetSlot(currentPoint, currentSlot), 
                MapPoint.GetSlot(nextPoint, nextSlot));
        }

        [ClientRpc]
        public void RpcDisableMove()
        {
            CurrentSplineMovement.DisableMove();
        }

        /// <summary>
        /// Amount updates use the unreliable channel; while moving, SplineMovement can send a new
        /// one each frame, so a lost update is soon replaced.
        /// </summary>
        [ClientRpc(channel = Channels.DefaultUnreliable)]
        public void RpcUpdateAmount(float amount)
        {
            CurrentSplineMovement.UpdateAmount(amount);
        }

        /// <summary>
        /// The sending side of the RPC, which the UNet weaver generates; here the RPC runs in this
        /// process.
        /// </summary>
        public void CallRpcEnableMove(byte currentPoint, byte currentSlot, byte nextPoint, byte nextSlot)
        {
            RpcEnableMove(currentPoint, currentSlot, nextPoint, nextSlot);
        }

        public void CallRpcDisableMove()
        {
            RpcDisableMove();
        }

        public void CallRpcUpdateAmount(float amount)
        {
            RpcUpdateAmount(amount);
        }
        #endregion
    }
}
