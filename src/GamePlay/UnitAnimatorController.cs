/*
 * Keeps a unit's Animator parameters in step across the network. The constructor snapshots the
 * animator's parameter list, and each parameter's position in that list is the index carried in
 * Sync.AnimatorState, so sender and receiver need the same parameter order. On the server each
 * setter applies the value locally and publishes it on the server command stream under the unit's
 * net id. Elsewhere the setters forward the change to the unit and its current weapon. Incoming
 * "StateManager.sendAnimator" messages for the matching net id are replayed through those same
 * setters. PutAnimatorState writes a full snapshot into a frame, and Dispose ends the
 * subscription.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using Network.Client;
using static Network.Server;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;

namespace GamePlay
{
    public class UnitAnimatorController : IDisposable
    {
        private Unit _unit;

        private Animator _animator;
        
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Zero means no id yet. Send drops everything until SetNetId supplies a nonzero id, and
        /// incoming messages are matched against this value.
        /// </summary>
        private uint _netId;

        private List<AnimatorControllerParameter> _animatroParameters = new List<AnimatorControllerParameter>();
        
        /// <summary>
        /// Names whose incoming values are ignored when this is the local player's unit on an
        /// active client, so network messages never override those locally driven parameters.
        /// </summary>
        private List<string> _excludeParameters = new List<string>
        {
            "Fire", "isFiring",
            "GrenadePrepare",
            "LauncherPrepare",
            "PsiPrepare",
            "isRunning",
            "Exhausted",
            "Orientation",
        };

        public UnitAnimatorController(Unit unit)
        {
            _unit = unit;
            _animator = unit.Animator;
            var animatorParameters = _animator.parameters;
            var count = _animator.parameterCount;
            // List order defines the index used on the wire, so it must follow the animator's own
            // order.
            for (var i = 0; i < count; i++)
            {
                _animatroParameters.Add(animatorParameters[i]);
            }
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<uint, Sync.AnimatorState>("StateManager.sendAnimator", OnSendAnimator),
            };
        }

        public void SetNetId(uint netId)
        {
            _netId = netId;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void PutAnimatorState(AnimatorFrame frame)
        {
            // Sends every Bool, Int and Float parameter under its list index. Trigger parameters
            // are skipped.
            for (var i = 0; i < _animatroParameters.Count; i++)
            {
                var parameter = _animatroParameters[i];
                if (parameter.type == AnimatorControllerParameterType.Bool)
                {
                    frame.Add(_netId, new Sync.AnimatorState(i, _animator.GetBool(parameter.name)));
                }
                else if (parameter.type == AnimatorControllerParameterType.Int)
                {
                    frame.Add(_netId, new Sync.AnimatorState(i, _animator.GetInteger(parameter.name)));
                }
                else if (parameter.type == AnimatorControllerParameterType.Float)
                {
                    frame.Add(_netId, new Sync.AnimatorState(i, _animator.GetFloat(parameter.name)));
                }
            }
        }

        /// <summary>
        /// For a trigger parameter, true fires the trigger and false resets it (see
        /// SetAnimatorBool).
        /// </summary>
        public void SetAnimatorTrigger(string name)
        {
            SetAnimatorBool(name, true);
        }

        public void ResetAnimatorTrigger(string name)
        {
            SetAnimatorBool(name, false);
        }

        public void SetAnimatorBool(string name, bool value)
        {
            var index = GetAnimatorParameterIndex(name);

            // An unknown name is ignored here, so nothing is applied locally or sent.
            if (index < 0)
            {
                return;
            }

            var parameter = _animatroParameters[index];

            // Every non-Bool type, not just Trigger, goes through SetTrigger or ResetTrigger.
            if (parameter.type == AnimatorControllerParameterType.Bool)
            {
                _animator.SetBool(name, value);
            }
            else
            {
                if (value)
                {
                    _animator.SetTrigger(name);
                }
                else
                {
                    _animator.ResetTrigger(name);
                }
            }

            // On the server the value is only sent. The unit callback and the weapon mirror run
            // only when the server is inactive.
            if (NetworkServer.active)
            {
                Send(index, value);
            }
            else
            {
                _unit.OnClientAnimatorData(parameter, name, value);
                if (_unit.CurrentWeapon != null)
                {
                    _unit.CurrentWeapon.SetAnimatorBool(name, value, _unit.IsPlayer);
                }
            }
        }

        public void SetAnimatorInt(string name, int value)
        {
            var index = GetAnimatorParameterIndex(name);
            
            if (index < 0)
            {
                return;
            }

            // Same server/client split as SetAnimatorBool, but the value is always set as an
            // integer.
            _animator.SetInteger(name, value);
            if (NetworkServer.active)
            {
                Send(index, value);
            }
            else
            {
                var parameter = _animatroParameters[index];
                _unit.OnClientAnimatorData(parameter, name, value);
                if (_unit.CurrentWeapon != null)
                {
                    _unit.CurrentWeapon.SetAnimatorInt(name, value);
                }
            }
        }

        public void SetAnimatorFloat(string name, float value)
        {
            var index = GetAnimatorParameterIndex(name);
            
            if (index < 0)
            {
                return;
            }

            _animator.SetFloat(name, value);
            if (NetworkServer.active)
            {
                Send(index, value);
            }
            else
            {
                var parameter = _animatroParameters[index];
                _unit.OnClientAnimatorData(parameter, name, value);
                if (_unit.CurrentWeapon != null)
                {
                    _unit.CurrentWeapon.SetAnimatorFloat(name, value);
                }
            }
        }
        

        /// <summary>
        /// Applies a network update to this unit only. The index must be inside the local parameter
        /// list; an out-of-range index throws.
        /// </summary>
        private void OnSendAnimator(uint id, Sync.AnimatorState state)
        {
            if (id != _netId)
            {
                return;
            }
            
            var index = state.GetIndex();
            var parameter = _animatroParameters[index];
            var paramterName = parameter.name;

            if (NetworkClient.active && _unit.IsPlayer && _excludeParameters.Contains(paramterName))
            {
                return;
            }
            
            // Int and Float use their typed getters, and everything else is treated as a bool or
            // trigger. Because the setters are reused, a call made while NetworkServer.active is
            // true re-sends the value.
            if (parameter.type == AnimatorControllerParameterType.Int)
            {
                var intValue = state.GetInteger();
                SetAnimatorInt(paramterName, intValue);
            }
            else if (parameter.type == AnimatorControllerParameterType.Float)
            {
                var floatValue = state.GetFloat();
                SetAnimatorFloat(paramterName, floatValue);
            }
            else
            {
                var value = state.GetValue();
                SetAnimatorBool(paramterName, value);
            }
        }
        
        /// <summary>
        /// Returns false for an unknown name instead of querying the animator.
        /// </summary>
        public bool GetAnimatorBool(string name)
        {
            return GetAnimatorParameterIndex(name) >= 0 && _animator.GetBool(name);
        }

        /// <summary>
        /// Returns 0 for an unknown name.
        /// </summary>
        public float GetAnimatorFloat(string name)
        {
            return GetAnimatorParameterIndex(name) < 0 ? 0 : _animator.GetFloat(name);
        }

        private void Send(int index, bool value)
        {
            Send(new Sync.AnimatorState(index, value));
        }
        
        private void Send(int index, float value)
        {
            Send(new Sync.AnimatorState(index, value));
        }
        
        private void Send(int index, int value)
        {
            Send(new Sync.AnimatorState(index, value));
        }
        
        private void Send(Sync.AnimatorState state)
        {
            // Needs both an assigned net id and an active server. Otherwise the state is dropped.
            if (_netId != 0 && NetworkServer.active)
            {
                CommandsStreams.Server.OnNext("StateManager.sendAnimator", _unit.gameObject.layer, _netId, state);
            }
        }

        /// <summary>
        /// Linear search by name on every setter call. Returns the first match, or -1 when the name
        /// is absent.
        /// </summary>
        public int GetAnimatorParameterIndex(string name)
        {
            for (var i = 0; i < _animatroParameters.Count; i++)
            {
                if (_animatroParameters[i].name == name)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
