using UnityEngine;
using UnityEngine.Networking;
using Network;

[RequireComponent(typeof(CollectedObject))]
public class CollectedObjectNetwork : NetworkBehaviour
{
	private CollectedObject _currentCollectedObject;

	/// <summary>
	/// Looks up the sibling CollectedObject lazily; RequireComponent guarantees one exists.
	/// </summary>
	private CollectedObject CurrentCollectedObject
	{
		get
		{
			if (_currentCollectedObject == null)
				_currentCollectedObject = GetComponent<CollectedObject>();

			return _currentCollectedObject;
		}
	}

	[ClientRpc]
	public void RpcReset(Vector3 position, ConsumableType type, Groups group)
	{
		// Clients run the same Reset, which shows the right model at the given position.
		CurrentCollectedObject.Reset(position, type, group);
	}

	[ClientRpc]
	public void RpcCollect(string unitId)
	{
		CurrentCollectedObject.Collect(unitId);
	}

	/// <summary>
	/// The sending side of the RPCs, which the UNet weaver generates; here the RPCs run in this
	/// process.
	/// </summary>
	public void CallRpcReset(Vector3 position, ConsumableType type, Groups group)
	{
		RpcReset(position, type, group);
	}

	public void CallRpcCollect(string unitId)
	{
		RpcCollect(unitId);
	}
}
