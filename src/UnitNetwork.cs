/*
 * Relays server-side events to the Unit component on the same game object. Each Rpc method, when
 * called on the server, is run by Unity's networking layer on the clients, where it forwards its
 * arguments to the matching Unit method. ClientRpc methods reach every client. TargetRpc methods
 * take a connection and run only on that client. Both start callbacks give the Unit this object's
 * network id, so server and client copies carry the same identifier.
 */
using UnityEngine;
using UnityEngine.Networking;
using GamePlay;
using GamePlay.Sync;
using GamePlay.Audio;

[RequireComponent(typeof(Unit))]
public class UnitNetwork : NetworkBehaviour
{
	/// <summary>
	/// Cache for the Unit; it stays null until CurrentUnit is first read.
	/// </summary>
	Unit _currentUnit;
	Unit CurrentUnit
	{
		get
		{
			// GetComponent runs only while the cache is null. Unity's overloaded null check also
			// treats a destroyed Unit as null, which triggers a fresh lookup; RequireComponent
			// keeps a Unit on the object when this component is added.
			if (_currentUnit == null)
				_currentUnit = GetComponent<Unit>();

			return _currentUnit;
		}
	}

	[ClientRpc]
	public void RpcInitUnit(string id, byte data)
	{
		CurrentUnit.InitOnClient(id, data);
	}

	/// <summary>
	/// Same effect as RpcInitUnit, but the target connection decides which single client runs it;
	/// the connection is not passed on to the Unit.
	/// </summary>
	[TargetRpc]
	public void TargetInitUnit(NetworkConnection target, string id, byte data)
	{
		CurrentUnit.InitOnClient(id, data);
	}

	// show afk
	[ClientRpc] public void RpcShowAfk() { CurrentUnit.ShowAfk(); }

	// sync aiming target
	[ClientRpc] public void RpcSyncAimingTarget(CompressedVector position) { CurrentUnit.SyncAimingTarget(position.GetPosition()); }

	// hide afk
	[ClientRpc] public void RpcHideAfk() { CurrentUnit.HideAfk(); }

	// enable effect
	[ClientRpc] public void RpcEnablePsiPotentialEffect() { CurrentUnit.EnablePsiPotentialEffect(); }

	/// <summary>
	/// Forwards the consumable type and whether a weapon should be activated with it.
	/// </summary>
	[ClientRpc] public void RpcSetConsumbaleActive(ConsumableType type, bool activateWeapon) { CurrentUnit.SetConsumableActive(type, activateWeapon); }

	// zoom in
	[ClientRpc]
	public void RpcOnZoomIn(float fov, ZoomMode zoomMode, ServerData.WeaponKinds type)
	{
		// Passes the field of view, zoom mode and weapon kind through unchanged.
		CurrentUnit.ZoomIn(fov, zoomMode, type);
	}

	// zoom out
	[ClientRpc]
	public void RpcOnZoomOut()
	{
		CurrentUnit.ZoomOut();
	}

	// update slot & point id
	[ClientRpc]
	public void RpcUpdateSlotAndPosition(int pointId, int slotIndex)
	{
		CurrentUnit.SetSlotAndUpdatePosition(pointId, slotIndex);
	}

	[ClientRpc]
	public void RpcAddWeapon(int id, string prefab, float scatterAngle, float dynamicScatterTarget)
	{
	    CurrentUnit.AddWeapon(id, prefab, scatterAngle, dynamicScatterTarget);
	}

	/// <summary>
	/// Single-client counterpart of RpcAddWeapon; the arguments are forwarded identically.
	/// </summary>
	[TargetRpc]
	public void TargetAddWeapon(NetworkConnection target, int id, string prefab, float scatterAngle, float dynamicScatterTarget)
	{
	    CurrentUnit.AddWeapon(id, prefab, scatterAngle, dynamicScatterTarget);
	}

	[ClientRpc]
	public void RpcRemoveWeapons()
	{
		CurrentUnit.RemoveWeapons();
	}

	/// <summary>
	/// Single-client counterpart of RpcRemoveWeapons.
	/// </summary>
	[TargetRpc]
	public void TargetRemoveWeapons(NetworkConnection target)
	{
		CurrentUnit.RemoveWeapons();
	}

	// change weapon
	[ClientRpc]
	public void RpcWeaponChange(int weaponIndex)
	{
		CurrentUnit.WeaponChange(weaponIndex);
	}

	[ClientRpc]
	public void RpcSetActiveLaser(bool value)
	{
	    CurrentUnit.SetActiveLaser(value);
	}

	[ClientRpc]
	public void RpcRunOut()
	{
		CurrentUnit.RunOut();
	}

	[ClientRpc]
	public void RpcShowMuzzle()
	{
	    CurrentUnit.ShowMuzzle();
	}

	[ClientRpc]
	public void RpcShowLauncherEffect()
	{
		CurrentUnit.ShowLauncherEffect();
	}

	// set point id
	[ClientRpc]
	public void RpcSetPointId(int id)
	{
		CurrentUnit.SetPointId(id);
	}

	// begin & end movement
	[ClientRpc]
	public void RpcBeginMovement()
	{
		CurrentUnit.BeginMovement();
	}

	[ClientRpc]
	public void RpcEndMovement()
	{
		CurrentUnit.EndMovement();
	}

	// set name
	[ClientRpc]
	public void RpcSetName(string name)
	{
		CurrentUnit.SetName(name);
	}

	// show explosion
	[ClientRpc]
	public void RpcShowExplosion(Vector3 position)
	{
		CurrentUnit.ShowExplosion(position);
	}

	// blow
	[ClientRpc]
	public void RpcExplode()
	{
		CurrentUnit.Explode();
	}

	[ClientRpc]
	public void RpcSpawnMedicFx(string fx)
	{
		CurrentUnit.SpawnMedicFx(fx);
	}

	// active
	[ClientRpc]
	public void RpcSetActive()
	{
		// Always passes 0, since this RPC carries no argument of its own.
		CurrentUnit.SetActive(0);
	}

	// sound
	[ClientRpc]
	public void RpcPlayFootstepSound()
	{
		CurrentUnit.PlayFootstepSound();
	}

	// pose
	[ClientRpc]
	public void RpcUpdatePose(byte value)
	{
		// The pose travels as a byte and is cast back to Pose here; the cast does not check the
		// value, so any byte is accepted.
		CurrentUnit.UpdatePose((Pose)value);
	}

	// throw
	[ClientRpc]
	public void RpcInsertThrowableGranadeInHand(ConsumableType type)
	{
		CurrentUnit.InsertThrowableGranadeInHand(type);
	}

	// sound
	[ClientRpc]
	public void RpcPlayWeaponSound(WeaponSounds sound)
	{
		CurrentUnit.PlayWeaponSound(sound);
	}

	[ClientRpc]
	public void RpcEnableLift(bool value)
	{
		CurrentUnit.EnableLift(value);
	}

	[ClientRpc]
	public void RpcSetFreezeState(bool freezed)
	{
		CurrentUnit.SetFreezeState(freezed);
	}

	[ClientRpc]
	public void RpcDisableMeleeAiming()
	{
		CurrentUnit.DisableMeleeAiming();
	}

	[ClientRpc]
	public void RpcEnableMeleeAiming(Vector3 position, Vector3 target, float damageZoneAngle, float damageZoneAdditionalLength)
	{
		CurrentUnit.SetMeleeAimingState(position, target, damageZoneAngle, damageZoneAdditionalLength);
	}

	[ClientRpc]
	public void RpcExpandCamera(bool value)
	{
		// Sets a Unit property directly instead of calling a method.
		CurrentUnit.ExpandCamera = value;
	}

	[ClientRpc]
	public void RpcSetImmortalMode(bool immortalMode)
	{
		CurrentUnit.SetImmortalMode(immortalMode);
	}

	[ClientRpc]
	public void RpcShowStasisActivationEffect()
	{
		CurrentUnit.ShowStasisActivationEffect();
	}

	[ClientRpc]
	public void RpcShowDetonateAiming(bool isAiming, Vector3 position, float radius, float detonateTime)
	{
		CurrentUnit.ShowDetonateAiming(isAiming, position, radius, detonateTime);
	}

	[ClientRpc]
	public void RpcSetDetonateOrMelee(bool value)
	{
		CurrentUnit.IsDetonateOrMelee = value;
	}

    /// <summary>
    /// Runs on each client when the object spawns there; netId.Value is the unsigned numeric form
    /// of the network instance id.
    /// </summary>
    public override void OnStartClient()
    {
		CurrentUnit.SetNetId(netId.Value);
    }

	/// <summary>
	/// Runs on the server at spawn; on a host both callbacks run and store the same id.
	/// </summary>
	public override void OnStartServer()
	{
		CurrentUnit.SetNetId(netId.Value);
	}
}
