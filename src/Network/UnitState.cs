/*
 * Holds one unit's replicated state as a fixed, ordered list of SyncValue objects. On the server,
 * SendState broadcasts the dirty values or sends a single player every value that differs from its
 * default. Each message carries a bit mask and then the selected values in list order. On a
 * client, Subscribe wires each value's update action to the Unit and listens for UnitStateData.
 * OnUnitState then applies only messages whose net id matches this unit. A static counter table
 * can be written out as a report.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;
using Network.AI;
using System.IO;
using System.Text;
using Network.Client;

namespace Network
{
    public partial class UnitState
    {
        private SyncPositionValue _aimingTarget;
        private SyncDetonateAiming _detonateAiming;
        private SyncMeleeAiming _meleeAiming;
        private SyncPositionValue _psiRayPosition;
        private SyncUnitPosition _unitPosition;

        private uint _netId;
        private SyncUnitStaticState _static;
        private SyncUnitWeaponsState _weapons;
        private SyncUIntValue _pointId;
        private SyncUIntValue _weaponIndex;
        private SyncUIntValue _currentPose;
        private SyncBooleanValue _hasPsiPotentialEffect;
        private SyncUIntValue _lastConsumable;
        private SyncUIntValue _throwableGrenadeInHand;
        private SyncBooleanValue _isAfk;
        private SyncBooleanValue _isImmortal;
        private SyncBooleanValue _disableAutoAimWithImmortal;
        private SyncBooleanValue _isLaserActive;
        private SyncBooleanValue _zoomed;
        private SyncBooleanValue _freezed;
        private SyncBooleanValue _isDetonateOrMelee;
        private SyncBooleanValue _isLockAiming;
        private SyncBooleanValue _updateChestState;
        private SyncRotationValue _aimingRotation;
        private SyncRotationValue _chestRotation;
        private SyncUIntValue _desctuctibleId;

        private Unit _unit;
        
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// The order here is the wire order: Serialize and Deserialize both walk it, so a value
        /// added here is added for sender and receiver alike.
        /// </summary>
        private List<SyncValue> _syncValues;
        
        

        public UnitState()
        {
            _static = new SyncUnitStaticState();
            _weapons = new SyncUnitWeaponsState();
            _unitPosition = new SyncUnitPosition();
            _pointId = new SyncUIntValue(BasePoint.InValid, UnitStateFlags.PointId);
            _weaponIndex = new SyncUIntValue(0, UnitStateFlags.WeaponIndex);
            _currentPose = new SyncUIntValue((int)UnitPose.Stands, UnitStateFlags.CurrentPose);
            _hasPsiPotentialEffect = new SyncBooleanValue(false, UnitStateFlags.HasPsiPotentialEffect);
            _lastConsumable = new SyncUIntValue(0, UnitStateFlags.LastConsumable);
            _throwableGrenadeInHand = new SyncUIntValue(0, UnitStateFlags.ThrowableGrenadeInHand);
            _isAfk = new SyncBooleanValue(false, UnitStateFlags.IsAfk);
            _isImmortal = new SyncBooleanValue(false, UnitStateFlags.IsImmortal);
            _disableAutoAimWithImmortal = new SyncBooleanValue(false, UnitStateFlags.DisableImmortalAutoAim);
            _isLaserActive = new SyncBooleanValue(false, UnitStateFlags.IsLaserActive);
            _zoomed = new SyncBooleanValue(false, UnitStateFlags.Zoomed);
            _freezed = new SyncBooleanValue(false, UnitStateFlags.Freezed);
            _isDetonateOrMelee = new SyncBooleanValue(false, UnitStateFlags.IsDetonateOrMeleeAim);
            // Server-side only: it has no flag and is not in the synced list.
            _isLockAiming = new SyncBooleanValue(false, 0);
            _detonateAiming = new SyncDetonateAiming();
            _meleeAiming = new SyncMeleeAiming();
            _updateChestState = new SyncBooleanValue(false, UnitStateFlags.UpdateChestState);
            _aimingRotation = new SyncRotationValue(Quaternion.identity, UnitStateFlags.AimingRotation);
            _chestRotation = new SyncRotationValue(Quaternion.identity, UnitStateFlags.ChestRotation);
            _aimingTarget = new SyncPositionValue(Vector3.zero, UnitStateFlags.AimingTarget);
            _psiRayPosition = new SyncPositionValue(Vector3.zero, UnitStateFlags.PsiRayPosition);
            _desctuctibleId = new SyncUIntValue(0, UnitStateFlags.DesctuctibleId);

            _syncValues = new List<SyncValue>()
            {
                _weapons,
                _static,
                _unitPosition,
                _pointId,
                _weaponIndex,
                _currentPose,
                _hasPsiPotentialEffect,
                _lastConsumable,
                _throwableGrenadeInHand,
                _isAfk,
                _isImmortal,
                _disableAutoAimWithImmortal,
                _isLaserActive,
                _zoomed,
                _freezed,
                _isDetonateOrMelee,
                _detonateAiming,
                _meleeAiming,
                _updateChestState,
                _aimingRotation,
                _chestRotation,
                _aimingTarget,
                _psiRayPosition,
                _desctuctibleId
            };
        }

        /// <summary>
        /// The setter forwards to the unit, so Subscribe must have set _unit before NetId is
        /// assigned, including through Init.
        /// </summary>
        public uint NetId
        {
            get { return _netId; }
            set
            {
                _netId = value;
                _unit.SetNetId(_netId);
            }
        }

        /// <summary>
        /// Set by Init(Player) when the player has armor; otherwise BotId is set instead.
        /// </summary>
        public int ArmorId { get; private set; }

        public int BotId { get; private set; }

        public SyncUnitStaticState Static
        {
            get { return _static; }
        }

        public SyncUnitWeaponsState Weapons
        {
            get { return _weapons; }
        }

        public SyncUnitPosition UnitPosition
        {
            get { return _unitPosition; }
        }

        public SyncUIntValue PointId
        {
            get { return _pointId; }
        }

        public SyncUIntValue WeaponIndex
        {
            get { return _weaponIndex; }
        }

        public SyncUIntValue CurrentPose
        {
            get { return _currentPose; }
        }

        public SyncBooleanValue HasPsiPotentialEffect
        {
            get { return _hasPsiPotentialEffect; }
        }

        public SyncUIntValue LastConsumable
        {
            get { return _lastConsumable; }
        }

        public SyncUIntValue ThrowableGrenadeInHand
        {
            get { return _throwableGrenadeInHand; }
        }

        public SyncBooleanValue IsAfk
        {
            get { return _isAfk; }
        }

        public SyncBooleanValue IsImmortal
        {
            get { return _isImmortal; }
        }

        public SyncBooleanValue DisableAutoAimWithImmortal
        {
            get { return _disableAutoAimWithImmortal; }
        }

        public SyncBooleanValue IsLaserActive
        {
            get { return _isLaserActive; }
        }

        public SyncBooleanValue Zoomed
        {
            get { return _zoomed; }
        }

        public SyncBooleanValue Freezed
        {
            get { return _freezed; }
        }

        public SyncBooleanValue IsDetonateOrMelee
        {
            get { return _isDetonateOrMelee; }
        }

        public SyncBooleanValue IsLockAiming
        {
            get { return _isLockAiming; }
        }

        public SyncDetonateAiming DetonateAiming
        {
            get { return _detonateAiming; }
        }

        public SyncMeleeAiming MeleeAiming
        {
            get { return _meleeAiming; }
        }

        public SyncBooleanValue UpdateChestState
        {
            get { return _updateChestState; }
        }

        public SyncRotationValue AimingRotation
        {
            get { return _aimingRotation; }
        }

        public SyncRotationValue ChestRotation
        {
            get { return _chestRotation; }
        }

        public SyncPositionValue AimingTarget
        {
            get { return _aimingTarget; }
        }

        public SyncPositionValue PsiRayPosition
        {
            get { return _psiRayPosition; }
        }

        public SyncUIntValue DesctuctibleId
        {
            get { return _desctuctibleId; }
        }

        /// <summary>
        /// Assigning NetId calls into _unit, so this overload must follow Subscribe.
        /// </summary>
        public void Init(uint netId, int botId)
        {
            NetId = netId;
            BotId = botId;
        }

        public void Init(Player player)
        {
            if (player.Armor != null)
            {
                ArmorId = player.Armor.Id;
            }
            else
            {
                // A player without armor is treated as a Bot; any other player type gives a null
                // from the as cast and throws here.
                BotId = (player as Bot).Description.Id;
            }
        }

        public void Subscribe(Unit unit)
        {
            // Each value is reset before the new unit is attached, so state from a previous unit
            // does not carry over.
            Reset();
            _unit = unit;

            // Update actions and the message subscription are set up only on a client; the server
            // only writes the values.
            if(NetworkClient.active)
            {
                // Drops any earlier subscription so one instance never listens twice.
                Unsubscribe();

                _static.SetUpdateAction((value) =>
                {
                    _unit.Init();
                });
                _weapons.SetUpdateAction(_unit.AddWeapons);
                _weaponIndex.SetUpdateAction(_unit.WeaponChange);
                // Only a true value triggers the effect; receiving false does nothing here.
                _hasPsiPotentialEffect.SetUpdateAction((value) =>
                {
                    if (value)
                    {
                        _unit.EnablePsiPotentialEffect();
                    }
                });
                _lastConsumable.SetUpdateAction(value => _unit.OnSetConsumableActive((ConsumableType)value));
                _throwableGrenadeInHand.SetUpdateAction(value => _unit.InsertThrowableGranadeInHand((ConsumableType)value));
                _isAfk.SetUpdateAction(_unit.SetAfk);
                _isImmortal.SetUpdateAction((immortalMode) => { _unit.SetImmortalMode(immortalMode, false); });
                _isLaserActive.SetUpdateAction(_unit.SetActiveLaser);
                _zoomed.SetUpdateAction(_unit.Zoom);
                _freezed.SetUpdateAction(_unit.SetFreezeState);
                _detonateAiming.SetUpdateAction(_unit.ShowOnClientDetonateAiming);
                _meleeAiming.SetUpdateAction(_unit.OnMeleeAiming);
                _aimingRotation.SetUpdateAction(_unit.AimingController.SetClientRotation);
                _chestRotation.SetUpdateAction(_unit.AimingController.SetChestRotation);
                _desctuctibleId.SetUpdateAction((id) =>
                {
                    _unit.InitDetructible(id);
                });
                // The psi ray value gets its action only when the unit has a PsiRayController.
                // Otherwise incoming positions are still read but nothing reacts to them.
                if (_unit.PsiRayController != null)
                {
                    _psiRayPosition.SetUpdateAction(_unit.PsiRayController.UpdateRayEndPosition);
                }

                // Values not given an action in this method, such as _pointId or _currentPose, are
                // still deserialized.
                _subscriptions = new CompositeDisposable()
                {
                    CommandsStreams.Main.Subscribe<UnitStateData>("UnitStateData.unitState", OnUnitState)
                };
            }
        }

        private void Reset()
        {
            foreach (SyncValue value in _syncValues)
            {
                value.Reset();
            }
        }

        public void Unsubscribe()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void SendState(Game game)
        {
            // Flag 0 makes Serialize fall back to the dirty bits, so dirtiness must still be set
            // when serialization runs. It is cleared only after the broadcast call.
            if (NetworkServer.active== true)
            {
                if (IsDirty())
                {
                    game.Broadcast<UnitStateData>(MsgType.UnitState, UnitStateData.Create(NetId, this, 0));
                    UnsetDirty();
                }
            }
        }

        public void SendState(Player player)
        {
            // The non-default mask lets one player receive all current state at once, whether or
            // not it is dirty, and leaves the dirty marks untouched.
            uint notDefaultFlag = GetNotDefaultFlag();
            if (NetworkServer.active == true && notDefaultFlag != 0)
            {
                player.Send(MsgType.UnitState, UnitStateData.Create(NetId, this, notDefaultFlag));
            }
        }

        private uint GetNotDefaultFlag()
        {
            uint flags = 0;
            foreach (SyncValue value in _syncValues)
            {
                if (value.IsNotDefault())
                {
                    flags |= value.Flag;
                }
            }
            return flags;
        }

        public void Serialize(NetworkWriter writer, uint flag)
        {
            // A flag of 0 means "send whatever is dirty". With nothing dirty it writes a zero mask
            // and no values.
            if (flag == 0)
            {
                flag = GetFlags();
            }
            // The mask precedes the payloads, so the reader learns which values follow before
            // reading any of them.
            writer.WritePackedUInt32(flag);
            foreach (SyncValue value in _syncValues)
            {
                if ((flag & value.Flag) != 0)
                {
                    value.Serialize(writer);
                }
            }
        }

        public void Deserialize(NetworkReader reader)
        {
            // A value is read when any of its flag bits is in the received mask, matching the test
            // Serialize used to write it.
            uint receivedFlag = reader.ReadPackedUInt32();
            foreach (SyncValue value in _syncValues)
            {
                if ((value.Flag & receivedFlag) != 0)
                {
                    value.Deserialize(reader);
                }
            }
        }

        public void UnsetDirty()
        {
            foreach (SyncValue value in _syncValues)
            {
                value.UnsetDirty();
            }
        }

        private uint GetFlags()
        {
            uint flags = 0;
            foreach (SyncValue value in _syncValues)
            {
                if (value.IsDirty)
                {
                    flags |= value.Flag;
                }
            }

            return flags;
        }

        private bool IsDirty()
        {
            foreach (SyncValue value in _syncValues)
            {
                if (value.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Maps a flag to a count for PrintStats; Clear empties it. Being static, it is shared by
        /// every UnitState.
        /// </summary>
        private static Dictionary<uint, int> _stats = new Dictionary<uint, int>();

        public static void Clear()
        {
            _stats.Clear();
        }

        public static void PrintStats(string filename)
        {
            var builder = new StringBuilder();
            foreach (KeyValuePair<uint, int> keyValuePair in _stats)
            {
                // The key fills both the order and flag slots, so the two columns show the same
                // number.
                builder.AppendFormat("Unit field order : {0} flag : {1} count: {2}", keyValuePair.Key,
                    keyValuePair.Key.ToString(), keyValuePair.Value);
                builder.AppendLine();

            }

            Debug.Log(string.Format("<color=green>{0}</color>",builder.ToString()));
            // The report goes to a file under Application.dataPath named by the caller, replacing
            // any earlier file of that name.
            File.WriteAllText(Application.dataPath + "/" + filename, builder.ToString());
        }

        private void OnUnitState(UnitStateData data)
        {
            // Every instance receives every unit state message, so this net id check picks out the
            // messages for this unit.
            if (data.NetId == NetId)
            {
                Deserialize(data.Reader);
            }
        }
    }
}
