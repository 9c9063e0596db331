/*
 * Drives one bot's behaviour each fixed step by picking and running ActionBase actions. The
 * constructor clones the given actions into per-bot pairs, each with its own cooldown timer, and
 * sets aside the interrupt actions. FixedUpdate first lets an interrupt take over; otherwise it
 * keeps ticking the running action until its duration runs out, or picks a new one by weighted
 * random choice, and then counts down every timer. _lastAction and _lastActionDuration are the
 * shared state that says which action runs and for how long. Start, Stop and OnStopMove switch
 * whether the planner acts at all, and outside events reach the running action through the other
 * public methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Network.AI {
    public class ActionsPlanner {
        /// <summary>
        /// Couples an action with its cooldown; a timer above zero keeps the action out of
        /// selection and out of interrupts.
        /// </summary>
        public class ActionPair {

            public ActionPair(ActionBase action) {
                Action = action;
                Timer = action.InitialCooldown;
            }

            public float Timer { get; set; }
            public ActionBase Action { get; private set; }

            public void Reset() {
                Timer = Action.InitialCooldown;
            }
        }

        private const float Delay = 0;

        private readonly List<ActionPair> _actions = new List<ActionPair>();
        private readonly List<ActionPair> _interruptActions = new List<ActionPair>();
        private readonly List<ActionPair> _activeActions = new List<ActionPair>();

        private readonly Bot _bot;

        /// <summary>
        /// Starts true, so the planner only aims until Start or OnStopMove is called.
        /// </summary>
        private bool _waiting = true;

        /// <summary>
        /// Seconds left on the running action; a positive value means it is still in progress.
        /// </summary>
        private float _lastActionDuration;
        private ActionBase _lastAction;

        /// <summary>
        /// Each action is cloned so this bot's runs leave the shared list unchanged. Interrupt
        /// actions sit in both lists and share one pair, so they have a single timer. The active
        /// list's capacity is set to the action count so selection never has to grow it.
        /// </summary>
        public ActionsPlanner(Bot bot, List<ActionBase> list) {
            _bot = bot;
            foreach (var actionBase in list) {
                var action = new ActionPair(actionBase.Clone());
                _actions.Add(action);
                if (action.Action is InterruptAction) {
                    _interruptActions.Add(action);
                }
            }
            _activeActions.Capacity = _actions.Count;
        }

        public bool Waiting {
            get { return _waiting; }
        }

        public List<ActionPair> Actions {
            get { return _actions; }
        }

        public ActionBase CurrentAction {
            get { return _lastAction; }
        }

        public bool IsHasAction(Type actionType) {
            return !(_actions.Find(x => x.Action.GetType() == actionType) == null);
        }

        public void Start() {
            _waiting = false;
        }

        public void Stop() {
            _waiting = true;
        }

        /// <summary>
        /// Ends the running action with LastInvoke, clears it, and returns each timer to its
        /// initial cooldown.
        /// </summary>
        public void Reset() {
            _lastActionDuration = 0;
            if (_lastAction != null) {
                _actions.FindAll(action => action.Action == _lastAction).ForEach(action => action.Timer = _lastAction.Cooldown);
                _lastAction.LastInvoke(_bot);
                _lastAction = null;
            }
            foreach (var action in _actions) {
                action.Reset();
            }
        }

        /// <summary>
        /// The bot stopping its move is what first starts a waiting planner.
        /// </summary>
        public void OnStopMove() {
            if (_waiting) {
                Start();
            }

            if (_lastAction != null) {
                _lastAction.OnStopMove(_bot);
            }
        }

        /// <summary>
        /// Breaks the running action, then fires each death action at once, without cooldowns or
        /// selection.
        /// </summary>
        public void OnDeath() {
            if (_lastAction != null) {
                _lastAction.Break(_bot, BreakReason.Death);
            }
            foreach (var action in _actions) {
                if (action.Action.DoOnDeath) {
                    Immediately(action);
                }
            }
        }

        /// <summary>
        /// Acts only on a run still in progress. It puts the action on its plain cooldown and
        /// zeroes the duration, so StopAction calls LastInvoke and clears it.
        /// </summary>
        public void StopCurrentAction() {
            if (_lastActionDuration <= 0 || _lastAction == null) {
                return;
            }

            foreach (var action in _actions) {
                if (action.Action == _lastAction) {
                    action.Timer = _lastAction.Cooldown;
                    break;
                }
            }
            _lastActionDuration = 0;
            StopAction();
        }

        /// <summary>
        /// The running action hears the event first; then every action bound to this event name
        /// fires at once.
        /// </summary>
        public void OnAnimatorEvent(string name) {
            if (_lastAction != null && _lastActionDuration > 0) {
                _lastAction.OnAnimatorEvent(_bot, name);
            }
            foreach (var action in _actions) {
                if (action.Action.AnimatorEventName == name) {
                    Immediately(action);
                }
            }
        }

        /// <summary>
        /// Runs the full lifecycle in one call when the conditions hold. The returned duration is
        /// ignored, and neither the timer nor the current action changes.
        /// </summary>
        private void Immediately(ActionPair action) {
            if (action.Action.CheckConditions(_bot)) {
                action.Action.UpdateBlackboard(_bot);
                action.Action.BeginInvoke(_bot);
                action.Action.Invoke(_bot);
                action.Action.LastInvoke(_bot);
            }
        }

        /// <summary>
        /// Timers count down only while the planner is not waiting.
        /// </summary>
        internal void FixedUpdate() {
            if (_waiting) {
                UpdateOrientation();
                return;
            }
            if (!Interrupt()) {
                if (_lastActionDuration > 0) {
                    // While time remains, Invoke runs every step; StopAction ends the run only
                    // once the duration has dropped to zero or below.
                    _lastActionDuration -= ServerSide.Time.GameTime.DeltaTime;
                    if (_lastAction != null) {
                        _lastAction.Invoke(_bot);
                        StopAction();
                    }
                } else {
                    RunAction(GetAction());
                }
            }

            foreach (var action in _actions) {
                if (action.Timer > 0) {
                    action.Timer -= ServerSide.Time.GameTime.DeltaTime;
                }
            }
        }

        private void UpdateOrientation() {
            var unit = _bot.CurrentUnit;
            if (unit == null || unit.AimingController == null)
                return;
            var aiming = unit.AimingController;
            if (aiming.IsInternalRoot()) {
                _bot.AimAtOpponent();
            }
        }

        /// <summary>
        /// A running NotInterrupted action blocks all interrupts. Otherwise the first interrupt in
        /// list order whose timer is done and whose condition holds stops the current action and
        /// any movement, then takes over.
        /// </summary>
        private bool Interrupt() {
            if (_lastActionDuration > 0 && _lastAction != null && _lastAction.NotInterrupted) {
                return false;
            }
            foreach (var action in _interruptActions) {
                if (InterruptCondition(action)) {
                    StopCurrentAction();
                    if (_bot.IsMoving) {
                        _bot.StopMove(false);
                    }
                    RunAction(action);
                    return true;
                }
            }
            return false;
        }

        private bool InterruptCondition(ActionPair action) {
            return action.Timer <= 0 && _bot.CheckBlackboardVariable((action.Action as InterruptAction).Condition);
        }

        /// <summary>
        /// Starts an action, taking its duration from BeginInvoke and calling LastInvoke at once if
        /// the duration is zero or less. The timer covers the run plus the cooldown: a duration of
        /// 3 and a cooldown of 2 give 5, so the cooldown effectively counts from the end of the
        /// run.
        /// </summary>
        private void RunAction(ActionPair action) {
            if (action == null) {
                return;
            }
            _lastAction = action.Action;
            _lastAction.UpdateBlackboard(_bot);
            _lastActionDuration = _lastAction.BeginInvoke(_bot);
            _lastAction.Invoke(_bot);
            if (_lastActionDuration <= 0) {
                _lastAction.LastInvoke(_bot);
            }
            action.Timer = _lastAction.Cooldown + _lastActionDuration;
        }

        private void StopAction() {
            if (_lastActionDuration <= 0 && _lastAction != null) {
                _lastAction.LastInvoke(_bot);
                _lastAction = null;
            }
        }

        /// <summary>
        /// Gathers actions with positive weight, an expired timer and availability, and if any of
        /// them is major, only the majors stay. It then picks at random in proportion to weight.
        /// With weights 1 and 3 the total is 4, so a roll of 0.3 gives 1.2; that passes the first
        /// cumulative weight of 1 and lands on the second at 4.
        /// </summary>
        private ActionPair GetAction() {
            var hasMajorActions = false;
            _activeActions.Clear();
            foreach (var action in _actions) {
                if (action.Action.GetWeight(_bot) > 0 && action.Timer <= 0 && action.Action.IsAvailable(_bot)) {
                    _activeActions.Add(action);
                    hasMajorActions |= action.Action.Major;
                }
            }

            for (var i = _activeActions.Count - 1; hasMajorActions && i >= 0; --i) {
                if (!_activeActions[i].Action.Major) {
                    _activeActions.RemoveAt(i);
                }
            }

            if (_activeActions.Count == 0) {
                return null;
            }

            var weight = 0f;
            foreach (var action in _activeActions) {
                weight += action.Action.GetWeight(_bot);
            }

            var cumulativeWeight = 0f;
            var randomWeight = UnityEngine.Random.value * weight;
            foreach (var action in _activeActions) {
                cumulativeWeight += action.Action.GetWeight(_bot);
                if (randomWeight <= cumulativeWeight) {
                    return action;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 1 when any action throws grenades, otherwise 0.
        /// </summary>
        public int GetConsumablesIndex() {
            var result = 0;
            foreach (var action in _actions) {
                if (action.Action is ThrowGrenadeAction) {
                    result = 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Tells the running action it was broken without clearing it. With resetLastAction, its
        /// timers drop to zero so it can be picked again at once.
        /// </summary>
        public void BreakLastAction(BreakReason reason, bool resetLastAction = false) {
            if (_lastAction != null && _bot != null) {
                _lastAction.Break(_bot, reason);
                if (resetLastAction) {
                    var lastActions = _actions.FindAll(action => action.Action == _lastAction);
                    foreach (var lastAction in lastActions) {
                        lastAction.Timer = 0;
                    }
                }
            }
        }
    }
}
