/*
 * Drives one cell of the profile item list. UpdateView fills the sprite, grade and level progress,
 * then derives the cell's state from whether this item is the selected one and whether the user
 * has it equipped. The state goes to the Animator as an integer, together with an isNew flag for
 * items not yet viewed. Selecting or equipping publishes events carrying this cell's item on the
 * main command stream and plays a weapon or armor sound. While enabled, the cell also recomputes
 * its state whenever a state-update event names the selected item.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.PlayerProfile
{
    [RequireComponent(typeof(Animator))]
    public class ProfileScreenListItem : MonoBehaviour
    {
        public const string EVENT_SELECT_ITEM = "ProfileScreenItem.SelectItem";
        public const string EVENT_EQUIP_ITEM = "ProfileScreenItem.EquipItem";
        public const string EVENT_UPDATE_ITEM_STATE = "ProfileScreenItem.UpdateState";
        
        [SerializeField] private Image _image;
        [SerializeField] private Text _progress;
        [SerializeField] private Image _grade;
        [SerializeField] private Animator _animator;

        private IItemInfo _info;
        private State _state;
        private Yarx.CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<IItemInfo>(EVENT_UPDATE_ITEM_STATE, UpdateItemState)
            };
            
            // Pushes the stored state so the animator matches it right after enabling.
            UpdateAnimator();
        }
        
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        private void UpdateItemState(IItemInfo selected)
        {
            SetState(selected);
        }

        public void UpdateView(IItemInfo data, IItemInfo selectedWeapon)
        {
            _info = data;
            if (_image != null)
            {
                _image.sprite = _info.Item.LoadSprite();
            }

            if (_grade != null)
            {
                _grade.sprite = _info.LoadGradeImage();
            }

            if (_progress != null)
            {
                // Levels are shown one-based, so level 0 of max 4 reads 1/5.
                _progress.text = "{0}/{1}".F(_info.Level + 1, _info.MaxLevel + 1);
            }

            SetState(selectedWeapon);
        }

        public void EquipItem()
        {
            CommandsStreams.Main.OnNext(EVENT_EQUIP_ITEM, _info);

            BaseScene.SoundManager.ActionE? sound = null;
            if (_info.Item.IsWeapon())
            {
                sound = BaseScene.SoundManager.ActionE.ProfileWeaponEquip;
            }
            
            // This check runs after the weapon test, so an item that is both gets the armor sound;
            // an item that is neither plays no sound.
            if (_info.Item.IsArmor())
            {
                sound = BaseScene.SoundManager.ActionE.ProfileArmorEquip;
            }

            if (sound.HasValue)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", sound.Value);
            }
        }
        
        public void SelectItem()
        {
            _animator.SetBool("isNew", false);
            
            _info.Item.MarkAsVieved();
            
            // Captured before the select event goes out, so it reflects the state before this
            // click. Selecting an item that is already selected and equipped plays no sound.
            var needPlaySound = _state != State.SelectedAndEquipped;
            CommandsStreams.Main.OnNext(EVENT_SELECT_ITEM, _info);

            if (needPlaySound)
            {
                BaseScene.SoundManager.ActionE? sound = null;
                if (_info.Item.IsWeapon())
                {
                    sound = BaseScene.SoundManager.ActionE.ProfileWeaponSelect;
                }

                if (_info.Item.IsArmor())
                {
                    sound = BaseScene.SoundManager.ActionE.ProfileArmorSelect;
                }

                if (sound.HasValue)
                {
                    CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", sound.Value);
                }
            }
        }

        private void SetState(IItemInfo selectedItem)
        {
            // The state is computed inside a callback that receives storage and server through the
            // command stream, so _state and the animator change only when that callback runs.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getStorageAndServer", (Action<Storage, AuthServer>) ((storage, server) =>
            {
                var isEquipped = _info.IsEquiped(server.UserInfo.CurrentValue);
                // This is a reference comparison: the cell counts as selected only for the very
                // same IItemInfo instance.
                var isSelected = selectedItem == _info;
                
                if (isSelected)
                {
                    _info.Item.MarkAsVieved();
                }

                _state = GetState(isSelected, isEquipped);
                UpdateAnimator();

                // isNew stays on only for items that are neither selected nor viewed; selecting an
                // item marks it viewed just above.
                _animator.SetBool("isNew", !isSelected && !_info.Item.IsViewed());
            }));
        }
        
        private void UpdateAnimator()
        {
            _animator.SetInteger("State", (int) _state);
        }
        
        private static State GetState(bool isSelected, bool isEquipped)
        {
            if (isSelected)
            {
                return isEquipped ? State.SelectedAndEquipped : State.Selected;
            }

            return isEquipped ? State.Equipped : State.Default;
        }

        /// <summary>
        /// The integer values 0 to 3 are what the Animator's State parameter receives.
        /// </summary>
        public enum State
        {
            Default,
            Selected,
            Equipped,
            SelectedAndEquipped
        }
    }
}
