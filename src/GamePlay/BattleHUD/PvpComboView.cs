/*
 * Drives the PvP combo HUD. The game mode is stored on connect; on content load a combo controller
 * is built from the loaded data and that mode, and the local player's combo state is subscribed
 * to. Score changes fill two progress bars: one counts up to the combo start threshold, and one
 * spans from the start threshold to the max combo points. Changes in active state toggle the
 * animator, the pointer and a broadcast event. Update ticks the controller only in PVP once the
 * state exists, and the controller is disposed on destroy.
 */
using Network;
using ServerData;
using Yarx;

namespace GamePlay.BattleHUD
{
    using System;
    using System.Collections.Generic;
    using Assets.Scripts.Common;
    using Network.Client.Scores;
    using UI.Screens.Common;
    using UnityEngine;

    /// <summary>
    /// Скрипт, который отвечает за вьюху комбо в интерфейсе
    /// </summary>
    public class PvpComboView : MonoBehaviour
    {
        /// <summary>
        /// Published with the new active flag every time combo activity changes.
        /// </summary>
        public const string EVENT_COMBO_STAT_CHANGED = "PvpComboView.onComboStateChanged";
        private const string ANIMATOR_VISIBLE_BOOL = "isCombo";

        [SerializeField] private ProgressBar _noComboProgressbar;
        [SerializeField] private ProgressBar _comboProgressbar;
        [SerializeField] private GameObject _comboProgressPointer;
        [SerializeField] private Animator _animator;
        [SerializeField] private List<GameObject> _itemsForHide;

        private ClientPvpComboController _pvpComboController;
        private PvpComboState _pvpComboState;
        private CompositeDisposable _subscriptions;
        private PvpSettings _pvpSettings;
        private GameMode _gameMode;

        private void Awake()
        {
            _pvpSettings = Storage.GetStorage().PvpSettings;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
                CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect),
            };
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _pvpComboController);
        }

        private void OnConnect(GameMode gameMode)
        {
            _gameMode = gameMode;
        }

        /// <summary>
        /// Expects the game mode from "Connector.connect" to have arrived first, because the
        /// controller is built with it.
        /// </summary>
        private void OnContentLoad(AcceptData acceptData)
        {
            _pvpComboController = new ClientPvpComboController(acceptData, _gameMode);
            _pvpComboState = _pvpComboController.GetComboState(acceptData.PlayerId);
            _subscriptions.Add(_pvpComboState.IsActive.Subscribe(OnComboActiveStateChanged));
            _subscriptions.Add(_pvpComboState.CurrentScore.Subscribe(OnScoreChanged));
        }

        private void OnScoreChanged(float currentScore)
        {
            var isComboActive = _pvpComboState.IsActive.CurrentValue;
            _comboProgressPointer.SetActive(isComboActive);

            // The first bar counts toward StartComboPoints; with a start of 100, a score of 50
            // fills half of it.
            var noComboPercent = Mathf.Clamp01(currentScore / _pvpSettings.StartComboPoints);
            _noComboProgressbar.SetValue(noComboPercent);

            var rangeSize = _pvpSettings.MaxComboPoints - _pvpSettings.StartComboPoints;
            var positionOnBar = currentScore - _pvpSettings.StartComboPoints;
            // With a start of 100, a max of 300 and a score of 200, an active combo fills the
            // second bar to (200-100)/200 = 0.5; an inactive combo always shows 0.
            var comboPercent = isComboActive ? Mathf.Clamp01(positionOnBar / rangeSize) : 0f;
            _comboProgressbar.SetValue(comboPercent);

            // These objects are visible only while the combo bar shows progress.
            foreach (var gameObject in _itemsForHide)
            {
                gameObject.SetVisible(comboPercent > 0f);   
            }
        }

        private void OnComboActiveStateChanged(bool isActive)
        {
            CommandsStreams.Main.OnNext(EVENT_COMBO_STAT_CHANGED, isActive);

            // The animator bool is set only while the animator is active and enabled.
            if (_animator.isActiveAndEnabled)
            {
                _animator.SetBool(ANIMATOR_VISIBLE_BOOL, isActive);
            }

            _comboProgressPointer.SetActive(isActive);

            // Deactivation empties the combo bar right away, without waiting for a score update.
            if (!isActive)
            {
                _comboProgressbar.SetValue(0f);
            }
        }

        /// <summary>
        /// Nothing is ticked before content load or outside PVP.
        /// </summary>
        private void Update()
        {
            if(_pvpComboState == null || _gameMode != GameMode.PVP) return;

            _pvpComboController.UpdateLogic();
        }
    }
}
