/*
 * Weapon tile in the profile that shows the weapon sprite, class icon and level progress. It also
 * sets the animator's equipped state and recommendation flag, and posts the select-weapon command
 * when clicked. UpdateView must run before OnClick, because the click sends the weapon stored
 * there. While shown, the tile carries a tutorial identifier built from the weapon id, and the
 * identifier is cleared on disable.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.UI;
using UI.Screens.Common;

namespace UI.Screens.PlayerProfile.Weapons
{
    [RequireComponent(typeof (Animator))]
    public class WeaponIcon : MonoBehaviour
    {
        public const string EVENT_SELECT_WEAPON = "WeaponIcon.EventSelectWeapon";
        [SerializeField] private Image _image;
        [SerializeField] private Text _progress;
        [SerializeField] private Image _grade;
        
        private WeaponInfo _info;
        private Animator _animator;
        private TutorialButton _tutorialButton;

        /// <summary>
        /// Builds the identifier as "WeaponIcon_" plus the weapon id, so each weapon's tile is a
        /// separate tutorial target.
        /// </summary>
        public static string GetTutorialButtonIdentifier(WeaponInfo weaponInfo)
        {
            return "WeaponIcon_" + weaponInfo.Id;
        }
        
        private WeaponInfo Info
        {
            get { return _info; }
            set { _info = value; }
        }

        private void Awake()
        {
            _tutorialButton = GetComponent<TutorialButton>();
        }

        /// <summary>
        /// Clearing the identifier stops a disabled tile from answering to the weapon it last
        /// showed.
        /// </summary>
        private void OnDisable()
        {
            if (_tutorialButton != null)
            {
                _tutorialButton.Identifier = string.Empty;
            }
        }

        /// <summary>
        /// Each visual part is optional and skipped when unassigned. "isHot" marks a recommended
        /// weapon.
        /// </summary>
        public void UpdateView(WeaponAdapter.WeaponData data, WeaponInfo selectedWeapon, bool isRecommended = false)
        {
            Info = data.Info;
            if (_image != null)
            {
                _image.sprite = Info.Item.LoadSprite();
            }
            if (_grade != null)
            {
                _grade.sprite = Info.ItemWeapon.Class.LoadIconSprite();
            }
            if (_progress != null)
            {
                _progress.text = Utils.F("{0}/{1}", Info.GetWeaponLevel(), Info.GetWeaponMaxLevel());
            }
            SetState(selectedWeapon);
            GetAnimator().SetBool("isHot", isRecommended);
            if (_tutorialButton != null)
            {
                _tutorialButton.Identifier = GetTutorialButtonIdentifier(Info);
            }
        }

        [CalledFrom(typeof(Button), "WeaponIcon.prefab")]
        [UsedImplicitly]
        public void OnClick()
        {
            CommandsStreams.Main.OnNext(EVENT_SELECT_WEAPON, Info);
        }

        /// <summary>
        /// The callback sent with the storage-and-server command compares the selected weapon with
        /// this tile's weapon using ==. A match sets State to Equipped (2); otherwise State is
        /// Default (0).
        /// </summary>
        private void SetState(WeaponInfo selectedWeapon)
        {
            CommandsStreams.Main.OnNext<Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", (storage, server) =>
            {
                var state = selectedWeapon == Info ? State.Equipped : State.Default;
                GetAnimator().SetInteger("State", (int) state);
            });
        }

        private Animator GetAnimator()
        {
            return _animator ?? (_animator = GetComponent<Animator>());
        }

        private enum State
        {
            Default,
            Selected,
            Equipped,
            SelectedAndEquipped
        }
    }
}
