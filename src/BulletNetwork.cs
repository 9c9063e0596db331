/*
 * Relays server-issued client RPCs to the Bullet on the same object, so every client replays that
 * bullet's setup, distance, effects, fade-out, finish, trail and freeze locally. The Bullet is
 * looked up once and cached.
 */
using GamePlay;
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Bullet))]
public class BulletNetwork : NetworkBehaviour
{
    private Bullet _currentBullet;

    /// <summary>
    /// The Bullet is fetched on first use and reused afterwards; RequireComponent keeps one
    /// attached to this object.
    /// </summary>
    private Bullet CurrentBullet
    {
        get
        {
            if (_currentBullet == null)
            {
                _currentBullet = GetComponent<Bullet>();
            }
            return _currentBullet;
        }
    }

    [ClientRpc]
    public void RpcInitBullet(CompressedVector compressedPosition, CompressedVector compressedTarget, string ownerId,
        uint velocityModifier, uint damageTypeId, uint enemyCount, uint counter)
    {
        // The velocity modifier travels as hundredths: 150 becomes 1.5.
        CurrentBullet.VelocityModifier = velocityModifier / 100f;
        // damageTypeId is an index into the stored damage type list.
        CurrentBullet.DamageType =
            ServerData.Storage.GetStorage().DamageTypes[(int) damageTypeId];
        CurrentBullet.EnemiesCount = (int) enemyCount;
        CurrentBullet.Counter = (int) counter;
        // Both positions are decoded relative to WorldCenter.Position.
        Vector3 position = compressedPosition.GetPosition(WorldCenter.Position);
        Vector3 pos = compressedTarget.GetPosition(WorldCenter.Position);

        // The two numeric arguments of Init are fixed at 0 here.
        CurrentBullet.Init(position, pos, 0, ownerId, 0);
    }

    [ClientRpc(channel = Channels.DefaultReliable)]
    public void RpcSetDistance(ushort distance)
    {
        // Distance travels in thousandths on the reliable channel: 2500 becomes 2.5.
        CurrentBullet.SetDistance(distance / 1000f);
    }

    [ClientRpc]
    public void RpcSpawnFx(string effectPath, Vector3 position, string unitId, Vector3 hit, bool isShotEffect)
    {
        CurrentBullet.SpawnFx(effectPath, position, unitId, hit, isShotEffect);
    }

    [ClientRpc]
    public void RpcFadeOut()
    {
        CurrentBullet.StartFadeOut();
    }

    [ClientRpc]
    public void RpcOnFinish()
    {
        CurrentBullet.OnFinish();
    }

    [ClientRpc]
    public void RpcUpdateTrail(Vector3 position)
    {
        CurrentBullet.UpdateTrail(position);
    }

    [ClientRpc]
    public void RpcFreeze(bool state)
    {
        CurrentBullet.Freeze(state);
    }

    [ClientRpc]
    public void RpcInitPsiBall(float radius, float explosionRadius)
    {
        // Only a PsiBallBullet reacts; other bullet types ignore this call.
        var psiBullet = CurrentBullet as PsiBallBullet;
        if (psiBullet != null)
        {
            psiBullet.InitializePsiBallClient(radius, explosionRadius);
        }
    }
}
