/*
 * Relays the server's view-initialisation RPC, with its group, to the PsiSphere component on the
 * same object, which is cached after the first lookup.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	[RequireComponent (typeof (PsiSphere))]
	public class PsiSphereNetwork : NetworkBehaviour
	{
		private PsiSphere _psiSphere;
		
		private PsiSphere PsiSphere
		{
			get { return _psiSphere ?? (_psiSphere = GetComponent<PsiSphere> ()); }
		}

		[ClientRpc]
		public void RpcInitView (Groups group)
		{
			PsiSphere.InitView (group);
		}
	}
}
