/*
 * Runs a timed finishing sequence on a target as a small state machine driven by external
 * UpdateLogic calls. Initiate builds the four states and enters the delay state. After the
 * configured delay, that state spawns a damaging whirlpool at the target's chest, then waits for
 * an animation event that marks the whirlpool's end before the final state reports completion.
 * Each state holds the controller, player and target, and moves on by calling SetState on the
 * controller. IsActive is true from Initiate until the final state runs the completion callback.
 */
using System;
using Assets.Scripts.Common;
using Network;
using Network.AI;
using Network.Client;
using Network.Client.PsiPower;
using ResourceManagment;
using ServerData;
using static ServerData.Item.Psi;
using UnityEngine;
using Yarx;
using ISpawnable = Network.ISpawnable;
using Consumable = Network.Client.Consumable;

namespace GamePlay
{
    public class PsiDeathController : IUpdatable, IDisposable
    {
        /// <summary>
        /// Null until Initiate; UpdateLogic does nothing while it is null.
        /// </summary>
        private IState _currentState;
        private PsiDeathSettings _settings;

        public PsiDeathController()
        {
            // Only Delay is read from these settings in this class.
            _settings = PsiDeathSettings.Get();
        }

        public bool IsActive { get; private set; }

        private IState Default { get; set; }
        private PsiWhirlpoolState PsiWhirlpool { get; set; }
        private PsiDeathState PsiDeath { get; set; }
        private OutroState Outro { get; set; }

        private void SetState(IState state)
        {
            // Re-entering the current state is a no-op, so its enter logic does not run again.
            if (_currentState == state)
            {
                return;
            }

            // The old state exits before the new one enters, so Outro releases its subscription
            // and unspawns the whirlpool before Default reports completion.
            if (_currentState != null)
            {
                _currentState.OnStateExit();
            }

            _currentState = state;

            if (_currentState != null)
            {
                _currentState.OnStateEnter();
            }
        }

        public void UpdateLogic()
        {
            if (_currentState != null)
            {
                _currentState.UpdateLogic();
            }
        }

        public void Initiate(Player player, Unit target, Action onComplete)
        {
            // States are recreated on every call, so timers and cached whirlpool data start fresh.
            // PsiDeath is entered before IsActive becomes true.
            PsiDeath = new PsiDeathState(this, player, target);
            PsiWhirlpool = new PsiWhirlpoolState(this, player, target);
            Default = new DefaultState(this, player, target, onComplete);
            Outro = new OutroState(this, player, target);

            SetState(PsiDeath);

            IsActive = true;
        }

        public void Dispose()
        {
            // Only the Outro event subscription is released here; the null check covers Dispose
            // being called before Initiate.
            Outro?.Dispose();
        }

        private abstract class State : IState
        {
            protected readonly PsiDeathController _statesController;
            protected readonly Player _player;
            protected readonly Unit _target;

            protected State(PsiDeathController statesController, Player player, Unit target)
            {
                _statesController = statesController;
                _player = player;
                _target = target;
            }

            public abstract void OnStateEnter();
            public abstract void UpdateLogic();
            public abstract void OnStateExit();
        }

        private sealed class PsiWhirlpoolState : State
        {
            private int _itemId;
            private PsiPropertiesWhirlpool _psiPropertiesWhirlpool;
            private Whirlpool _whirlpool;
            private float _timeLeft;

            public PsiWhirlpoolState(PsiDeathController statesController, Player player, Unit target) : base(
                statesController, player, target)
            {
            }

            public Whirlpool Whirlpool
            {
                get { return _whirlpool; }
            }

            public override void OnStateEnter()
            {
                Storage storage = Storage.GetStorage();
                ServerData.Item item = storage.PsiSettings.PsiDeathWhirlpoolItem;
                _itemId = item.Id;
                string prefabPath = item.Prefab;
                _psiPropertiesWhirlpool = item.TypeAsPsi().PropertiesAsWhirlpool();

                // The player's damage bonus for this damage type scales the whirlpool's damage per
                // second below.
                float damageModificator = Consumable.Impact.GetBonusForDamageType(_player, storage.PsiSettings.DamageType);

                var prefab = ResourceManagerExt.LoadResource<GameObject>(prefabPath);
                // The countdown starts only once creation calls back; until then the state waits
                // without moving to Outro.
                SpawnManager.Create(prefab, gameObject => OnCreateWhirlpool(gameObject, damageModificator),
                    immediately: false);
            }

            private void OnCreateWhirlpool(GameObject whirlpoolGameObject, float damageModificator)
            {
                _whirlpool = whirlpoolGameObject.GetComponent<Whirlpool>();
                // The whirlpool is placed at the target's chest and registered on the layer of the
                // player's current unit, which is the same layer Outro uses to unspawn it.
                whirlpoolGameObject.transform.position = _target.Chest.position;
                _whirlpool.Init(_itemId, _player, (float) _psiPropertiesWhirlpool.Duration.TotalSeconds,
                    _psiPropertiesWhirlpool.Radius,
                    _psiPropertiesWhirlpool.Dps * damageModificator, false);
                Game.SpawnObject(_player.CurrentUnit.gameObject.layer, _whirlpool);
                // The countdown uses the whirlpool's Duration after Init rather than the item's
                // raw value.
                _timeLeft = _whirlpool.Duration;
            }

            public override void UpdateLogic()
            {
                // Time counts down only while it is positive. The move to Outro happens on the
                // first update after it reaches zero while the whirlpool exists; e.g. a 3 s
                // duration at 0.5 s per frame switches on the seventh update.
                if (_timeLeft > 0)
                {
                    _timeLeft -= Time.deltaTime;
                }
                else if (_whirlpool != null)
                {
                    _statesController.SetState(_statesController.Outro);
                }
            }

            public override void OnStateExit()
            {
            }
        }

        private sealed class DefaultState : State
        {
            private readonly Action _onComplete;

            public DefaultState(PsiDeathController statesController, Player player, Unit target, Action onComplete) :
                base(statesController, player, target)
            {
                _onComplete = onComplete;
            }

            public override void OnStateEnter()
            {
                // IsActive is cleared before the callback, so the callback sees the sequence as
                // finished.
                _statesController.IsActive = false;
                _onComplete();
            }

            public override void OnStateExit()
            {
            }

            public override void UpdateLogic()
            {
            }
        }

        private sealed class PsiDeathState : State
        {
            private float _duration;
            private float _time;

            public PsiDeathState(PsiDeathController statesController, Player player, Unit target) : base(
                statesController, player, target)
            {
            }

            public override void OnStateEnter()
            {
                _time = 0;
                // The delay is read again on each entry, and the timer restarts at zero.
                _duration = _statesController._settings.Delay;
            }

            public override void OnStateExit()
            {
            }

            public override void UpdateLogic()
            {
                // The switch to the whirlpool state happens on the update after the accumulated
                // time reaches the delay; e.g. 0.5 s at 0.25 s per frame switches on the third
                // update.
                if (_time < _duration)
                {
                    _time += Time.deltaTime;
                    return;
                }

                _statesController.SetState(_statesController.PsiWhirlpool);
            }
        }

        private sealed class OutroState : State, IDisposable
        {
            private IDisposable _disposable;

            public OutroState(PsiDeathController statesController, Player player, Unit target) : base(statesController,
                player, target)
            {
            }

            public override void OnStateEnter()
            {
                // Any earlier subscription is dropped first, so re-entering never leaves two
                // handlers attached.
                Utils.DisposeAndSetNull(ref _disposable);
                _disposable = CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent",
                    Handler);
            }

            private void Handler(string key, GameObject gameObject)
            {
                // Only the end event from this sequence's own whirlpool object counts. Whirlpool
                // is set here because Outro is entered only after the whirlpool was created.
                if (key != "PsiDeathWhirlpoolEnd" || gameObject != _statesController.PsiWhirlpool.Whirlpool.gameObject)
                {
                    return;
                }

                _statesController.SetState(_statesController.Default);
            }

            public override void OnStateExit()
            {
                Utils.DisposeAndSetNull(ref _disposable);
                Game.UnspawnObject(_player.CurrentUnit.gameObject.layer, _statesController.PsiWhirlpool.Whirlpool);
            }

            public override void UpdateLogic()
            {
            }

            public void Dispose()
            {
                Utils.DisposeAndSetNull(ref _disposable);
            }
        }

        private interface IState : IUpdatable
        {
            void OnStateEnter();
            void OnStateExit();
        }
    }
}
