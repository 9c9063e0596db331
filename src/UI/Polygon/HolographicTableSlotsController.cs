/*
 * Drives the holographic table slots from user data while the component is enabled. OnEnable gives
 * each slot item its array index as its slot index, plus a state-to-material map, refreshes them
 * once, then refreshes again on money, base and slot-unit events. Each refresh builds a list of
 * placeable squads and hands it to the slots in order, and each slot may claim one. OnDisable
 * drops the event subscriptions and disposes each slot, so the next OnEnable inits them afresh.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI;
using UI.Polygon;
using UI.Polygon.Platz;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;
using System.Collections.Generic;

namespace UI.Polygon
{
    public class HolographicTableSlotsController : MonoBehaviour
    {
        [SerializeField]
        private HolographicTableSlotItem[] _slotItems;
        
        [SerializeField]
        private Material _defaultMaterial;

        [SerializeField]
        private Material _availableMaterial;
        
        [SerializeField]
        private Material _notificationMaterial;

        private CompositeDisposable _subscriptions;

        private BaseInfo _userBase;

        private void OnEnable()
        {
            // Active slots get the notification material; every highlight state has an entry,
            // which the slot items' lookups require.
            var materials = new Dictionary<HolographicTableSlotItem.HighlightState, Material>
            {
                {HolographicTableSlotItem.HighlightState.Default, _defaultMaterial},
                {HolographicTableSlotItem.HighlightState.Active, _notificationMaterial},
                {HolographicTableSlotItem.HighlightState.Available, _availableMaterial}
            };
            
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();

            _userBase = userInfo.Base;

            for (int i = 0, length = _slotItems.Length; i < length; i++)
            {
                _slotItems [i].Init(storage, userInfo, i, materials);
            }

            UpdateItems();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("UserInfo.MoneyUpdated",
                    UpdateItems),
                CommandsStreams.Main.Subscribe("BaseInfo.Update",
                    UpdateItems),
                CommandsStreams.Main.Subscribe<FlatUnitInfo, FlatUnitInfo>("PlatzSlotUnitScreen.EventSlotUnitSet",
                    OnUnitChanged)
            };
        }

        private void UpdateItems()
        {
            // A new list is built per refresh because slot items remove the squads they claim from
            // it.
            List<SquadInfo> squads = BaseDefenceBarrack.GetAllSquads().FindAll(IsSquadAvailable);

            for (int i = 0, length = _slotItems.Length; i < length; i++)
            {
                _slotItems [i].UpdateItem(squads);
            }
        }

        private bool IsSquadAvailable(SquadInfo squad)
        {
            // A squad is excluded when it or its data is missing, or when any base slot already
            // holds the same SquadId and UnitId pair.
            if (squad == null || squad.BaseUnit == null || _userBase == null || _userBase.Slots == null || _userBase.Slots.Any(baseSlot => baseSlot.SquadId == squad.SquadId && baseSlot.UnitId == squad.UnitId))
            {
                return false;
            }

            var unit = squad.BaseUnit;
            var creationState = unit.GetCreationState(squad.SquadId);
            // Otherwise it counts if already created, or if not created yet but with enough
            // blueprints to create it; any other creation state excludes it.
            return creationState == BaseUnits.CreationState.Created ||
                   (creationState == BaseUnits.CreationState.NotCreated && unit.HasEnoughBlueprints(squad.SquadId));
        }

        private void OnUnitChanged(FlatUnitInfo info, FlatUnitInfo defaultInfo)
        {
            UpdateItems();
        }

		private void OnDisable()
		{
            Utils.DisposeAndSetNull(ref _subscriptions);

            for (int i = 0, length = _slotItems.Length; i < length; i++)
            {
                _slotItems[i].Dispose();
            }
		}
    }
}
