/*
 * Relays the server's whirlpool setup RPC to the Whirlpool component on the same object, which is
 * looked up on first use and cached.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network.Client.PsiPower
{
	[RequireComponent (typeof (Whirlpool))]
	public class NetworkWhirlpool : NetworkBehaviour {
		private Whirlpool _currentWhirlpool;
		
		private Whirlpool CurrentWhirlpool
		{
			get { return _currentWhirlpool ?? (_currentWhirlpool = GetComponent<Whirlpool> ()); }
		}

		[ClientRpc]
		public void RpcInitWhirlpool (int itemId, float duration, float radius, float dps, bool isView)
		{
			// Passes null as the second argument and forwards the RPC values in order.
			CurrentWhirlpool.Init (itemId, null, duration, radius, dps, isView);
		}
	}
}
