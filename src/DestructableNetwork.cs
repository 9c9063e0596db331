/*
 * Client RPCs that apply the server's name, id, reset and active state to the Destructable
 * component on the same object, fetching it per call.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Destructable))]
public class DestructableNetwork : NetworkBehaviour
{
    [ClientRpc]
    public void RpcSetId(int id, string name)
    {
        gameObject.name = name;
        GetComponent<Destructable>().Id = id;
    }

    [ClientRpc]
    public void RpcResetCommon()
    {
        GetComponent<Destructable>().ResetCommon();
    }
    
    [ClientRpc]
    public void RpcSetActiveGameobject(bool value)
    {
        GetComponent<Destructable>().SetActiveGameobject(value);
    }
}
