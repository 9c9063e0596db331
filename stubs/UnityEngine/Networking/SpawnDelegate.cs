// Stand-in for the engine's UnityEngine.Networking.SpawnDelegate and UnSpawnDelegate (UNet).
namespace UnityEngine.Networking
{
    public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);

    public delegate void UnSpawnDelegate(GameObject spawned);
}
