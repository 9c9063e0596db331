/*
 * Builds and drives the battle consumable list. Each fight consumable message rebuilds the list
 * from grenade, launcher and stasis slots, pads it to three entries, sorts it by battle order and
 * initialises the item views in that order. EVENT_CLICK from a view sends a UseConsumable message
 * with a target chosen per type, but only while the list is enabled, the player is alive, nothing
 * is locked and the count is non-zero. Consumable changes keep counts and the grenade active flag
 * in sync, and a lock can cancel aiming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;


namespace GamePlay.BattleHUD
{
    public class ConsumableListView : MonoBehaviour
    {
        /// <summary>
        /// A posted bool switches whether clicks are acted on at all.
        /// </summary>
        public const string EVENT_SET_ENABLED = "ConsumableListView.EventSetEnabled";
        [SerializeField]
        private List<ConsumableItemView> _itemViews;

        private CompositeDisposable _subscriptions;
        
        private Animator _animator;
        

        private bool _enabled = true;
        private Storage _storage;
        private List<ConsumableInfo> _list;

        private bool _isLocked;
        private Unit _playerUnit;

        private void Awake()
        {
            _storage = _storage ?? (_storage = Storage.GetStorage());
            // Unity's bool conversion treats a destroyed or missing animator as absent.
            _animator = _animator ? _animator : GetComponent<Animator>();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<FightConsumableData>("Connector.fightConsumableData", OnEventFightConsumableData),
                CommandsStreams.Main.Subscribe<ConsumableInfo>(ConsumableItemView.EVENT_CLICK, OnEventClick),
                CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
                CommandsStreams.Main.Subscribe<LockConsumablesData>("Connector.lockConsumable", OnLockConsumablesData),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ENABLED, OnEventSetEnabled),
            };
        }

        private void OnEventSetEnabled(bool value)
        {
            _enabled = value;
        }

        private void OnLockConsumablesData(LockConsumablesData lockConsumablesData)
        {
            _isLocked = lockConsumablesData.ShouldLock;

            // _list is null until the first FightConsumableData arrives; a lock before that only
            // updates the lock state.
            if (_list != null && _list.Any(item => item.IsActive) && lockConsumablesData.CancelConsumables)
            {
                // The cancel goes out only if some listed item is active and the lock message asks
                // for it.
                CancelAiming();
            }
        }

        private void OnConsumableChanged(ConsumableData data)
        {
            if (_list == null) return;
            // Matched by item id; changes for items not in the list are ignored.
            var first = _list.Find(count => count.ItemId == data.ItemId);
            if (first == null) return;
            first.Count = data.Count;
            // Only grenades track the active flag here, and the aim display is told of each
            // change.
            if (first.Item.ConsumableType == ConsumableType.Grenade && data.ItemId == first.ItemId)
            {
                first.IsActive = data.IsActive;
                CommandsStreams.Main.OnNext("Aim.EventChangeStateGrenadeAim", first.IsActive);
            }
        }

        private void OnEventClick(ConsumableInfo info)
        {
            if (!_enabled) return;
            // The player unit is cached, and Unity's bool check fetches it again if the cached one
            // was destroyed.
            _playerUnit = _playerUnit ? _playerUnit : Unit.GetPlayerUnit();
            // A null info comes from stub slots; a zero count or a lock also ends the click here.
            if (!_playerUnit.IsAlive || _isLocked || info == null || info.Count == 0)
                return;

            ConsumableClick(info);
        }

        private void ConsumableClick(ConsumableInfo info)
        {
            // Firing is reset before any consumable message is sent, even if a grenade later finds
            // no target.
            CommandsStreams.Main.OnNext("PlayerController.resetFire");
            var item = Storage.GetStorage().Items[info.ItemId];

            var itemType = item.TypeAsBattle();

            var consumableType = itemType.GetConsumableType();

            var unit = Unit.GetPlayerUnit();

            BaseData data;

            // Stays null for types other than launcher and grenade; it is passed to
            // ConsumePrepareClient.
            Vector3? planTarget = null;

            switch (consumableType)
            {
                case ConsumableType.Stasis:
                    // Stasis targets the player's own position.
                    data = UseConsumableData.Create(item.Id, consumableType, unit.transform.position, string.Empty);
                    break;
                case ConsumableType.Launcher:
                    // Launcher aims at the screen centre projected onto terrain, as in
                    // ConsumableButton.
                    var position = 0.5f * new Vector2(Screen.width, Screen.height);
                    var target = GetTarget(position);
                    planTarget = target;
                    data = UseConsumableData.Create(item.Id, consumableType, GetTarget(position), string.Empty);
                    break;
                case ConsumableType.Grenade:
                    var aimTarget = GamePlay.Aiming.PlayerAimingManager.GetTarget();
                    // With no aim target, nothing is sent for a grenade.
                    if (aimTarget == null)
                        return;
                    var throwPosition = aimTarget.GetRoot().position;
                    var height = _storage.FightSettings.HeightForRaycast;
                    // Casts straight down from a settings-given height above the target's root so
                    // the grenade lands on the terrain below it.
                    var ray = new Ray(throwPosition + Vector3.up * height, Vector3.down);
                    var hit =
                        TerrainContainer.RayCastInTerrain(ray, _storage.FightSettings.GrenadeRaycastDistance);
                    if (hit.HasValue)
                    {
                        throwPosition = hit.Value.point;
                    }
                    else
                    {
                        // Without terrain, the point is lowered by a fixed offset, e.g. root y 2
                        // and offset 1 give y 1.
                        throwPosition += Vector3.down * _storage.FightSettings.GrenadeTargetOffsetWithoutTerr;
                    }
                    planTarget = throwPosition;
                    data = UseConsumableData.Create(item.Id, consumableType, throwPosition, string.Empty);
                    break;
                default:
                    data = UseConsumableData.Create(item.Id, consumableType);
                    break;
            }
            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", (short)Codes.ClientCodes.UseConsumable, data);
            // The prepare event is posted only while the networking client is active and the unit
            // is the player.
            if (NetworkClient.active && unit.IsPlayer)
            {
                CommandsStreams.Main.OnNext("ClientFireController.ConsumePrepareClient", item, planTarget);
            }
        }

        private static void CancelAiming()
        {
            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage",
                (short)Codes.ClientCodes.CancelGrenadeAiming, CancelGrenadeAimingData.Create());
        }

        private static Vector3 GetTarget(Vector2 screenPosition)
        {
            var ray = Camera.main.ScreenPointToRay(screenPosition);
            // A miss within 50 units yields Vector3.zero.
            return TerrainContainer.RayCastInTerrain(ray, 50f)?.point ?? default(Vector3);
        }

        private void OnEventFightConsumableData(FightConsumableData data)
        {
            // Replaces any earlier list, so each fight message starts from scratch.
            _list = new List<ConsumableInfo>();

            // Only grenade, launcher and stasis slots make it into this list.
            var slots = data.Slots.FindAll(slot => slot.Type.IsOneOf(ConsumableType.Grenade, ConsumableType.Launcher, ConsumableType.Stasis));

            foreach (var slot in slots)
            {
                foreach (var consumableCount in slot.Consumables)
                {
                    _list.Add(new ConsumableInfo
                    {
                        ItemId = consumableCount.Key,
                        Count = consumableCount.Value
                    });
                }
            }

            if (_list.Count < 3)
            {
                // Pads to three entries, e.g. one real item gets two infos with item id 0, which
                // the views show as stubs.
                _list.AddRange(Enumerable.Repeat(new ConsumableInfo(), 3 - _list.Count));
            }

            // An info whose Item is null sorts as int.MaxValue, which in descending order puts it
            // ahead of every real item.
            _list = _list.OrderByDescending(item => item.Item != null ? item.Item.GetBattleOrder() : int.MaxValue).ToList();

            for (var i = 0; i < _list.Count; i++)
            {
                // Entries beyond the number of views are not shown, and views beyond the list keep
                // their previous binding.
                if (i < _itemViews.Count)
                {
                    _itemViews[i].Init(_list[i]);
                }
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
