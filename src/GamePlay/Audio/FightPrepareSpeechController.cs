/*
 * Plays short lines on the pre-battle preparation screen when the player picks a weapon or toggles
 * a consumable. Awake turns the inspector lists into dictionaries keyed by weapon or item id, and
 * OnEnable subscribes to the selection events. Each handler looks up the line by id and plays it.
 * IsSoundPlayRestricted reports a restriction while the audio source is missing or still playing.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using Tools;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.Audio
{
    public class FightPrepareSpeechController : SpeechControllerBase
    {
        [SerializeField]
        private List<WeaponSpeech> _weaponSpeechesView;

        [SerializeField]
        private List<ConsumableItemSpeech> _consumableSpeechesView;

        private Dictionary<int, SpeechBase> _weaponSpeeches;
        private Dictionary<int, SpeechBase> _consumableSpeeches;

        private void Awake()
        {
            _weaponSpeeches = ConvertCooldownSpeechesToDictionary<int, WeaponSpeech>(_weaponSpeechesView);
            _consumableSpeeches = ConvertCooldownSpeechesToDictionary<int, ConsumableItemSpeech>(_consumableSpeechesView);
        }

        private void OnEnable()
        {
            // Subscribes on every enable, replacing _subscriptions with a new set each time.
            SubscribeOnEvents();
        }
        
        protected override bool IsSoundPlayRestricted()
        {
            return _audioSource == null || _audioSource.isPlaying;
        }

        protected override void SubscribeOnEvents()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ServerSide.UserInfoComponents.WeaponInfo>(
                    "WeaponIcon.EventSelectWeapon", OnSelectWeapon),
                CommandsStreams.Main.Subscribe<ServerSide.UserInfoComponents.WeaponInfo, bool>(
                    "FightPrepareWeaponToogle.eventWeaponSwap", OnSwapWeapon),
                CommandsStreams.Main.Subscribe<ServerData.Item, bool, object>(
                    "FightPrepareConsumableItem.EventConsumableTriggerClick", OnConsumableTriggerClick),
            };
        }

        private void OnConsumableTriggerClick(Item consumableItem, bool isSelectedNow, object context)
        {
            // A line plays only when the click arrives with isSelectedNow false.
            if (!isSelectedNow)
            {
                var consumableSpeech = Assets.Scripts.Common.Utils.GetValueAlways(_consumableSpeeches, consumableItem.Id);
                Play(consumableSpeech, true);
            }
        }

        private void OnSwapWeapon(ServerSide.UserInfoComponents.WeaponInfo weaponInfo, bool isBeforeBattle)
        {
            // Swaps with isBeforeBattle false reuse the selection line; swaps flagged as before
            // battle say nothing.
            if (!isBeforeBattle)
            {
                OnSelectWeapon(weaponInfo);
            }
        }

        private void OnSelectWeapon(ServerSide.UserInfoComponents.WeaponInfo weaponInfo)
        {
            var weaponSpeech = Assets.Scripts.Common.Utils.GetValueAlways(_weaponSpeeches, weaponInfo.Id);
            Play(weaponSpeech, true);
        }
        
        /// <summary>
        /// Weapon-id and item-id entries feed the two dictionaries built in Awake.
        /// </summary>
        [System.Serializable]
        private class WeaponSpeech : IdentifiedSpeechBase<int>
        {
            [SerializeField, ShowStorageSelect(ShowStorageSelect.CollectionE.Weapons)]
            private int _id;

            public override int GetId()
            {
                return _id;
            }
        }

        [System.Serializable]
        private class ConsumableItemSpeech : IdentifiedSpeechBase<int>
        {
            [SerializeField, ShowStorageSelect(ShowStorageSelect.CollectionE.Consumables)]
            private int _id;

            public override int GetId()
            {
                return _id;
            }
        }
    }
}
