/*
 * One enemy list row shows a unit's icon, count and armor badge and takes part in a
 * single-selection group over the command stream. Selecting a row broadcasts its unit. Every
 * subscribed row with a different unit then deselects itself, and the reset event deselects all
 * rows. Initialize replaces earlier subscriptions and forces the row unselected. OnDisable
 * unsubscribes and clears the unit, so a pooled row needs Initialize again before reuse.
 */
using Assets.Scripts.Common;
using GamePlay.Audio;
using JetBrains.Annotations;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare
{
    public class EnemyItem : MonoBehaviour
    {
        public const string EVENT_ENEMY_ITEM_SELECTED = "EnemyItem.Selected";
        public const string EVENT_ENEMY_ITEM_RESET_SELECTION = "EnemyItem.ResetSelection";
        private const string SELETED_ANIMATOR_KEY = "isSelected";

        [SerializeField] private Animator _animator;
        [SerializeField] private GameObject _armorIcon;
        [SerializeField] private Text _count;
        [SerializeField] private Image _icon;
        [SerializeField] private PlaySoundByUiEvent _soundPlayer;

        private Units _unit;
        private bool _isSelected;
        private CompositeDisposable _subscriptions;
        private bool _isSelectable;

        public void Initialize(Units unit, int count, bool isSelectable)
        {
            _unit = unit;
            _isSelectable = isSelectable;

            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Units>(EVENT_ENEMY_ITEM_SELECTED, OnItemSelected),
                CommandsStreams.Main.Subscribe(EVENT_ENEMY_ITEM_RESET_SELECTION, () => SetSelection(false, true))
            };

            // Forced so that a reused row drops an old selection even when it isn't selectable;
            // deselecting never broadcasts.
            SetSelection(false, true);
            _armorIcon.SetActive(_unit.Armored);
            // With an empty picture the sprite from the row's earlier use stays on the icon.
            if (!string.IsNullOrEmpty(_unit.Picture))
            {
                _icon.sprite = Tools.AtlasManager.Load(_unit.Picture);
            }

            _count.text = count.ToString();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            // Not forced, so a non-selectable row keeps its state here.
            SetSelection(false);
            _unit = null;
        }

        private void OnItemSelected(Units newSelectedUnit)
        {
            // The row's own broadcast also reaches it, but the unit matches, so it stays selected.
            if (newSelectedUnit != _unit)
            {
                SetSelection(false);
            }
        }

        [UsedImplicitly]
        public void OnItemClicked()
        {
            SetSelection(true);
        }

        /// <summary>
        /// State changes only when it differs and the row is selectable, or when force skips both
        /// checks. Example: clicking row A while B is selected sets A, plays the sound and
        /// broadcasts A. B sees a different unit and deselects.
        /// </summary>
        public void SetSelection(bool newState, bool force = false)
        {
            if ((_isSelected != newState && _isSelectable) || force)
            {
                _isSelected = newState;
                _animator.SetBool(SELETED_ANIMATOR_KEY, _isSelected);
                if (newState)
                {
                    _soundPlayer.PlaySound();
                    CommandsStreams.Main.OnNext(EVENT_ENEMY_ITEM_SELECTED, _unit);
                }
            }
        }
    }
}
