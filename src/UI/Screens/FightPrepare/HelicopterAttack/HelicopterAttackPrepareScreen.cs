/*
 * Runs a helicopter attack on an enemy base: shows attack, air defence and hit chance, sends the
 * attack command, and moves the animator through Prepare, Attack and Result. InitVisual reads the
 * target from a HelicopterAttackContext and jumps straight to results if the base was already
 * attacked. A successful command sets the local state to Result; combined with the base's attack
 * result, this publishes the controller's play event, and the controller's finished event brings
 * in the results panel. _subscriptions is created in OnEnable and filled in InitVisual, so
 * enabling must come first.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.FightLoadingPvp;
using UI.Screens.FightPrepare.Transition;
using UI.Screens.Helicopters;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
    [UiScreen(Type = ScreenType.HelicopterAttack)]
    public class HelicopterAttackPrepareScreen : TransitionScreen
    {
        [SerializeField]
        private GameObject _unclickableArea;

        [SerializeField]
        private Text _mainAttackChance;

        [SerializeField]
        private Text _attackChance;

        [SerializeField]
        private Text _helicopterAttack;

        [SerializeField]
        private Text _airDefence;

        [SerializeField]
        private Image _userFlag;

        [SerializeField]
        private GameObject _premiumIcon;

        [SerializeField]
        private Text _userName;

        [SerializeField]
        private HelicopterAttackResultScreen _attackResult;

        /// <summary>
        /// Unlocked until a command is sent, Locked while it is pending, and Result once it
        /// succeeds. It is reset to Unlocked on each InitVisual.
        /// </summary>
        private readonly UnityBehavior<AttackState> _observableAttackState = new UnityBehavior<AttackState>(AttackState.Unlocked);

        private Storage _storage;

        private UserInfo _userInfo;

        /// <summary>
        /// True when the chance is below MinChanceHelicopterAttack; shown as ChanceState None.
        /// </summary>
        private bool _attackUnavailable;

        private CompositeDisposable _subscriptions;

        private EnemyBaseInfo _enemyBaseInfo;

        private BaseFight _localGame;

        /// <summary>
        /// True only while the base has no attack result yet.
        /// </summary>
        private bool _canAttack;

        private void OnEnable()
        {
            SetScreenInteractivityState(true);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(HelicopterAttackController.EVENT_CUT_SCENE_FINISHED, new Callback(OnCutSceneFinished))
            };
        }

        /// <summary>
        /// Reached after the controller's cut scene ends; here the results panel is animated, not
        /// immediate.
        /// </summary>
        private void OnCutSceneFinished()
        {
            OnFadeInterfaces(false);
            SetScreenState(ScreenState.Result);
            ShowResultsScreen();
        }

        private void SetScreenInteractivityState(bool interactable)
        {
            SetClicksBlockerActive(!interactable);
            SetBackButtonActive(interactable);
        }

        private void SetClicksBlockerActive(bool isActive)
        {
            _unclickableArea.SetActive(isActive);
        }

        private void SetBackButtonActive(bool isActive)
        {
            CommandsStreams.Main.OnNext("CloseButton.EventSetActive", isActive);
        }

        private void ShowResultsScreen(bool immediate = false)
        {
            SetScreenInteractivityState(true);
            // Only Success counts as a win; every other result shows as a loss.
            var result = _enemyBaseInfo.HelicopterAttack.CurrentValue == EnemyBaseInfo.HelicopterAttackResult.Success;
            // The panel receives the base's squads whose IsAlive is false.
            _attackResult.Init(result, _enemyBaseInfo.Squads.Values.Where(squadInfo => squadInfo.IsAlive == false), immediate);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected override void InitVisual(object context)
        {
            var helicopterAttackContext = context.GetFromContext<HelicopterAttackContext>();
            // Any missing piece of the base's air defence data leaves ChanceState at None and
            // returns before any stat text is set.
            if (helicopterAttackContext == null
                || (_enemyBaseInfo = helicopterAttackContext.EnemyBaseInfo) == null
                || _enemyBaseInfo.AirDefence == null
                || _enemyBaseInfo.AirDefenceLevel.HasValue == false
                || _enemyBaseInfo.AirDefenceSkill.HasValue == false)
            {
                SetChanceState(ChanceState.None);
                return;
            }

            _observableAttackState.OnNext(AttackState.Unlocked);
            _storage = ServerData.Storage.GetStorage();
            _localGame = context.GetFromContext<BaseFight>();
            var airDefenceValue = _enemyBaseInfo.AirDefenceSkill.Value;
            _userInfo = UserInfo.GetUserInfo();
            var userHelicopterAttackValue = GetHelicopterAttackValue(_userInfo.HelicopterId.CurrentValue, _userInfo.HelicopterLevel.CurrentValue);
            var attackChanceValue = GetAttackChance(userHelicopterAttackValue, airDefenceValue);
            var attackChance = GetAttackChancePercent(attackChanceValue);
            // Compared on the raw ratio rather than the floored percent, so the threshold is in
            // the same 0 to 1 units.
            _attackUnavailable = attackChanceValue < _storage.BaseDefenseSettings.MinChanceHelicopterAttack;

            _helicopterAttack.text = userHelicopterAttackValue.ToString();
            _airDefence.text = airDefenceValue.ToString();
            _attackChance.text = _mainAttackChance.text = Assets.Scripts.Common.Utils.F("{0}%", attackChance);

            // A base with any recorded result can't be attacked again from this screen.
            _canAttack = _enemyBaseInfo.HelicopterAttack.CurrentValue == EnemyBaseInfo.HelicopterAttackResult.None;
            SetChanceState(_attackUnavailable ? ChanceState.None : ChanceState.Good);
            SetScreenState(_canAttack ? ScreenState.Prepare : ScreenState.Result);

            if (_canAttack == false)
            {
                // No cut scene plays for an earlier attack: the results panel is shown at once.
                ShowResultsScreen(true);
            }

            _userFlag.sprite = FlagUtils.GetFlagSprite(_enemyBaseInfo.Country, Network.Groups.Blue);
            _premiumIcon.gameObject.SetActive(_enemyBaseInfo.HasPremium);
            _userName.text = _enemyBaseInfo.Name;
            // Fires only once the local state reaches Result, paired with the base's latest attack
            // result, so the cut scene waits for this user's command to succeed.
            _subscriptions.Add(_enemyBaseInfo.HelicopterAttack.CombineLatest(_observableAttackState.Where(result => result == AttackState.Result), (result, _) => result).Subscribe(result =>
            {
                if (_localGame != null)
                {
                    // The optional fight from the context receives the updated base before the cut
                    // scene starts.
                    _localGame.SetUserData(_enemyBaseInfo);
                }

                OnFadeInterfaces(true);
                // True selects the victory sequence in HelicopterAttackController.
                CommandsStreams.Main.OnNext(HelicopterAttackController.EVENT_PLAY_CUT_SCENE, result == EnemyBaseInfo.HelicopterAttackResult.Success);
            }));
        }

        public override void OnLeftButtonClick()
        {
            // Only switches the animator state; the command itself is sent from
            // OnInitiateAttackClick.
            SetScreenState(ScreenState.Attack);
        }

        [UsedImplicitly]
        public void OnBackToPrepareClick()
        {
            SetScreenState(ScreenState.Prepare);
        }

        [UsedImplicitly]
        public void OnInitiateAttackClick()
        {
            // The checks run in order: the base is still attackable, the user can pay
            // HelicopterAttackPrice, and no command is pending. Any failing check returns
            // silently.
            if (!_canAttack)
                return;

            var helicopterAttackPrice = _storage.BaseDefenseSettings.HelicopterAttackPrice;
            var userInfoMoneyCount = UserInfo.MoneyCount.CreateFromServerMoneyCount(helicopterAttackPrice);
            var enoughMoney = _userInfo.CheckEnoughMoney(userInfoMoneyCount, false);
            if (!enoughMoney)
                return;

            // Stops a second click from sending another command while one is Locked or already
            // done.
            if (_observableAttackState.CurrentValue != AttackState.Unlocked)
                return;

            // Input stays locked until the cut scene ends. On error the state returns to Unlocked,
            // and the clicks blocker and back button are restored.
            SetScreenInteractivityState(false);
            _observableAttackState.OnNext(AttackState.Locked);
            GameCommandBase gameCommandBase = new HelicopterAttackCommand(_enemyBaseInfo.Id)
            {
                OnSuccess = _ => { _observableAttackState.OnNext(AttackState.Result); },
                OnError = error =>
                {
                    Debug.LogError(error);
                    _observableAttackState.OnNext(AttackState.Unlocked);
                    SetScreenInteractivityState(true);
                }
            };
            // Sent through the command stream; the callbacks above move the attack state when the
            // result comes back.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", gameCommandBase);
        }

        private int GetHelicopterAttackValue(int helicopterId, int helicopterLevel)
        {
            // An unknown helicopter gives 0 plus any crafted bonus.
            var baseHelicopterAttack = _storage.Helicopters.TryGetValue(helicopterId, out var helicopterData) ? helicopterData.Attack : 0;
            // Only the best crafted item for HELICOPTER_ATTACK contributes, and its skill value is
            // rounded down.
            var craftedItem = CraftHelper.GetBestCraftedItem("HELICOPTER_ATTACK");
            var helicopterAttackFromItem = craftedItem != null ? Mathf.FloorToInt(craftedItem.CommonSkills.First(skill => skill.Key.Code == "HELICOPTER_ATTACK").Value) : 0;
            // Example: a base attack of 40 and an item skill of 12.7 give 52.
            return baseHelicopterAttack + helicopterAttackFromItem;
        }

        private float GetAttackChance(float helicopterAttackValue, float baseDefenceValue)
        {
            // The share of combined strength: 30 attack against 70 defence gives 0.3.
            var helicopterAttackChance = helicopterAttackValue / (helicopterAttackValue + baseDefenceValue);
            return helicopterAttackChance;
        }

        private int GetAttackChancePercent(float attackChance)
        {
            // Floored and kept within 0 to 100, so 0.299 shows as 29%.
            var helicopterAttackChancePercent = Mathf.Clamp(Mathf.FloorToInt(100 * attackChance), 0, 100);
            return helicopterAttackChancePercent;
        }
        
        private void SetScreenState(ScreenState screenState)
        {
            _animator.SetEnum("ScreenState", screenState);
        }

        private void SetChanceState(ChanceState chanceState)
        {
            _animator.SetEnum("ChanceState", chanceState);
        }

        /// <summary>
        /// Local progress of the attack command, combined with the server result to start the cut
        /// scene.
        /// </summary>
        private enum AttackState
        {
            Unlocked,
            Locked,
            Result
        }

        private enum ChanceState
        {
            Good,
            Bad,
            None
        }

        private enum ScreenState
        {
            Prepare,
            Attack,
            Result
        }
    }
}
