/*
 * Client-side relay that forwards server RPCs to the PsiRayController on the same object, which is
 * looked up on first use and then cached.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network.Client.PsiPower
{
	[RequireComponent (typeof (PsiRayController))]
	public class NetworkPsiRayController : NetworkBehaviour
	{
		private PsiRayController _psiRayController;
		
		private PsiRayController PsiRayController
		{
			get { return _psiRayController ?? (_psiRayController = GetComponent<PsiRayController> ()); }
		}

		[ClientRpc]
		public void RpcShowRay (float duration, float radius)
		{
			PsiRayController.ShowRay (duration, radius);
		}

		/// <summary>
		/// Uses channel 1, separate from the default channel used by the other RPCs, for frequent
		/// position updates.
		/// </summary>
		[ClientRpc(channel = 1)]
		public void RpcUpdateRayPosition (Vector3 endRayPosition)
		{
			PsiRayController.UpdateRayEndPosition (endRayPosition);
		}

		[ClientRpc]
		public void RpcInitPsiRayController (string playerId, bool isView)
		{
			// Only the player id is passed on to Init.
			PsiRayController.Init (playerId);
		}
	}
}
