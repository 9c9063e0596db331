/*
 * Represents one Platz slot that answers the EVENT_GET_SLOT request while enabled, so GetSlots
 * collects every enabled slot through the command stream. After collection, Init gives the slot
 * its index, its placed unit from the user's base, and its unit type from the base-defence fight's
 * wave at that index.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Fight.Battle;
using ServerSide;
using UnityEngine;
using Yarx;

namespace UI.Polygon.Platz
{
    public class PlatzSlot : MonoBehaviour
    {
        public const string EVENT_GET_SLOT = "PlatzSlot.EventGetSlot";

        public Transform   TextAnchor;
        public GameObject  LabelBackground;


        private CompositeDisposable _subscriptions;
        private Storage            _storage;
        private UserInfo           _userInfo;

        public int Index { get; private set; }
        public BaseUnitTypes BaseUnitType { get; private set; }
        public BaseUnits BaseUnit { get; private set; }


        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            // Disposed in OnDisable, so disabled slots do not answer GetSlots.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<PlatzSlot>>(EVENT_GET_SLOT, OnEventGetSlot));
        }

        public static List<PlatzSlot> GetSlots()
        {
            return Utils.GetListFromStream<PlatzSlot>(EVENT_GET_SLOT, null);
        }

        private void OnEventGetSlot(Action<PlatzSlot> callback)
        {
            callback(this);
        }

        public void Init(int index)
        {
            Index = index;

            // Storage and user info are fetched on the first Init and reused afterwards.
            _storage = _storage ?? (_storage = Storage.GetStorage());
            _userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());

            var slot = _userInfo.Base.Slots[index];
            // Only a positive unit id sets BaseUnit; otherwise BaseUnit keeps any earlier value.
            if (slot != null && slot.UnitId > 0)
            {
                BaseUnit = _storage.BaseUnits[slot.UnitId];
            }

            var waves = _storage.BaseDefenseSettings.FightId.Fight.Data.Waves;
            // With no wave at the index, for example 3 waves and index 3, BaseUnitType is left
            // unchanged.
            if (waves.Count <= index)
            {
                return;
            }
            var waveSlot = waves[index];
            BaseUnitType = waveSlot.BaseUnitType;
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
