/*
 * Drives the HUD button for a companion ability. On content load it finds the ally player and the
 * companion item with the matching bot id, then sets up the icon and creates an AbilityTimer from
 * the companion's cooldown. HUD state events start, resume or pause that timer. While the ally
 * lives, Update feeds the elapsed fraction into this button's own material _MaskOffset and
 * AnimationMachine tags. OnClick, which the debug EVENT_USE also triggers, is ignored during a
 * drag, an aiming lock or while cooling down. It restarts the cooldown and sends the use message
 * only when the aiming target belongs to a Unit.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay.Aiming;
using JetBrains.Annotations;
using System.Linq;
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;

namespace GamePlay.BattleHUD
{
    public class AllyAbilityButtonController : MonoBehaviour
    {
		[SerializeField]
        private UIMesh _cooldownCircle;
        [SerializeField]
        private Image _icon;
        
        public const string EVENT_USE = "AllyAbilityButtonController.EventUse";
		public const string EVENT_ALLY_ABILITY_USED = "AllyAbilityButtonController.AbilityUsed";
        
        #region class AbilityButtonTimer
        /// <summary>
        /// Counts down from the cooldown, so TimerPart falls from 1 at Start to 0 or below. Before
        /// the first Start, _timer is 0, which makes TimerPart 0 and the button read as ready.
        /// </summary>
        private class AbilityTimer
        {
            private bool IsActive { get; set; }

            public float TimerPart { get { return _timer / _cooldown; } }
           
            public void Start()
            {
                Reset();
                Continue();
            }

            public void Continue()
            {
                IsActive = true;
            }

            public void Stop()
            {
                IsActive = false;
            }

            private void Reset()
            {
                _timer = _cooldown;

                // For a zero or negative cooldown the timer starts at int.MaxValue instead, so it
                // does not finish on the next Update.
                if (_timer <= 0.0f)
                    _timer = int.MaxValue;
            }

            public void Update()
            {
                if (!IsActive)
                    return;

                _timer -= Time.deltaTime;

                // Once the timer reaches zero it deactivates itself. _timer keeps its final value
                // and Update stops changing it.
                if (_timer <= 0.0f)
                    Stop();
            }

            public AbilityTimer(float cooldown)
            {
                _cooldown = cooldown;
            }

            private float _timer;
            private readonly float _cooldown;
        }
        #endregion
        
        private CompositeDisposable _subscriptions;
        private Storage _storage;
        private Unit _ally;

        private float _cooldown;
        private AbilityTimer _timer;
        private bool _gameStarted;
        private Item.Companion _companionInfo;
        private bool _isLock;

        private ExcludeDrag _dragExclude;
        
        private void Awake()
        {
            _isLock = false;

            _storage = Storage.GetStorage();

            
            // Материал принадлежит скрипту и уничтожается вместе с ним
            var material = new Material(_cooldownCircle.material);
            _cooldownCircleMaterial = material;
            _cooldownCircle.material = material;

            // The AnimationMachine must be fetched before the SetAnimHaveAbility(false) call
            // below, because that call plays the Hide tag on it.
            _animationMachine = GetComponent<AnimationMachine>();
            _animIsAlive = false;
            _animCooldown = 0;
            _animHaveAbility = false;
            
            _animDefaultState = false;
            _animCooldownEndState = false;
            SetAnimHaveAbility(false);

            // These subscriptions are disposed in OnDestroy. EVENT_USE on the debug stream calls
            // the same OnClick as a tap.
            _subscriptions = new CompositeDisposable
                            {
                                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
                                CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChange),
                                CommandsStreams.Main.Subscribe<LockAiming>("Connector.lockAiming", OnLockAiming),

                                CommandsStreams.Debug.Subscribe(EVENT_USE, OnClick)
                            };
            _dragExclude = GetComponentInChildren<ExcludeDrag>();
        }
        
        [SerializeField]
        private Animator _animator;
        
        private AnimationMachine _animationMachine;
        
        private bool _animHaveAbility;
        private bool _animIsAlive;
        private float _animCooldown;
        private bool _animDefaultState;
        private bool _animCooldownEndState;
        private Material _cooldownCircleMaterial;

        private void SetAnimHaveAbility(bool val)
        {
            _animHaveAbility = val;
            
            // Losing the ability also clears the alive flag. This lets SetAnimIsAlive react again
            // if an ally appears later.
            if(!val)
            {
                _animIsAlive = false;
                _animationMachine.PlayByTag(ButtonPlay.Hide);
            }
        }
        
        private void SetAnimIsAlive(bool val)
        {
            // This acts only when the alive state changes. Clearing both state flags forces the
            // next SetAnimCooldown call to replay Default or CooldownEnd after a revival.
            if(_animHaveAbility && _animIsAlive != val)
            {
                _animIsAlive = val;
                _animDefaultState = false;
                _animCooldownEndState = false;
                
                if (val==false)
                {
                    _cooldownCircleMaterial.SetFloat("_MaskOffset", 0);
                    _animationMachine.PlayByTag(ButtonPlay.Dead);
                }
            }
        }
        
        private void SetAnimCooldown(float val)
        {
            if (_animIsAlive)
            {
                // val is the elapsed fraction. Example: with a 10 s cooldown, 4 s after Start
                // _timer is 6, TimerPart is 0.6 and val is 0.4, giving mask 0.6 and the Default
                // tag. val reaches 0.99 once _timer ≤ 0.1, and CooldownEnd plays then.
                float valClamp = Mathf.Clamp01(1-val);
                _cooldownCircleMaterial.SetFloat("_MaskOffset", valClamp);
                
                if (val < 0.99f) 
                {
                    // The paired flags make each tag play once per transition instead of every
                    // frame.
                    if(!_animDefaultState)
                    {
                        _animDefaultState=true;
                        _animCooldownEndState=false;
                        _animationMachine.PlayByTag(ButtonPlay.Default);
                    }
                }
                else
                {
                    if (!_animCooldownEndState)
                    {
                        _animDefaultState = false;
                        _animCooldownEndState = true;
                        _animationMachine.PlayByTag(ButtonPlay.CooldownEnd);
                    }
                }
            }
        }
        
        private void OnLockAiming(LockAiming data)
        {
            _isLock = data.ShouldLock;
        }

        private void OnHudStateChange(HudStateData data)
        {
            switch (data.State)
            {
                case HudStateData.HudState.Game:
                    // The first Game state starts the timer, so the ability opens on cooldown.
                    // Later Game states resume it after a CutScene pause. If content has not
                    // loaded yet, _timer is null here and the ability starts out ready.
                    if (_timer != null)
                    {
                        if (_gameStarted)
                            _timer.Continue();
                        else
                            _timer.Start();
                    }

                    _gameStarted = true;
                    break;
                case HudStateData.HudState.CutScene:
                    if (_timer != null)
                        _timer.Stop();
                    break;
            }
        }

        private void OnContentLoad(AcceptData data)
        {
            // Only the first player flagged as ally is used.
            var ally = data.Players.FirstOrDefault(p => p.IsAlly);

            SetAnimHaveAbility(ally!=null);
            
            if (ally != null)
            {
                _ally = Unit.GetAllyUnit();
                var items = _storage.Items.Where(item => item.Value.IsCompanion());
                Item companion= items.FirstOrDefault(a => a.Value.TypeAsCompanion().Bot.Id == ally.BotId).Value;
                _companionInfo = companion.TypeAsCompanion();
                _icon.sprite = companion.LoadSprite();
                
				var pos = _icon.rectTransform.anchoredPosition;
				pos.x = _companionInfo.IconXOffset;
				pos.y = _companionInfo.IconYOffset;
                _icon.rectTransform.anchoredPosition = pos;
                
                
                _timer = new AbilityTimer(companion.TypeAsCompanion().AbilityCooldown);
            }
        }
        
        private void Update()
        {
            if (_gameStarted && _ally != null)
            {
                SetAnimIsAlive(_ally.IsAlive);
                
                // The timer advances only while the ally is alive, so the cooldown pauses during
                // death.
                if(_ally.IsAlive)
                {
                    _timer.Update();
                    SetAnimCooldown(1f - _timer.TimerPart);
                }
            }
        }
        
        [UsedImplicitly]
		public void OnClick()
        {
            if (_dragExclude != null && _dragExclude.HasDrag())
                return;
            
            if (_isLock)
                return;
            
            // _animDefaultState is true while the cooldown runs, so taps are ignored until
            // CooldownEnd has played.
            if(_animDefaultState)
                return;

            // Without a Unit-owned aiming target, the tap neither starts the cooldown nor sends
            // anything.
            bool shouldStartCooldown = PlayerAimingManager.GetTarget().SafeGetOwner<Unit>()!=null;
            if (shouldStartCooldown)//Только если в цель был таргет
            {
                _timer.Start();

                CommandsStreams.Main.OnNext(EVENT_ALLY_ABILITY_USED);
                
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", 1112, AbilityData.Create());
            }
        }

        private void OnDestroy()
        {
			Utils.DisposeAndSetNull(ref _subscriptions);

            // The cloned material created in Awake is destroyed here together with the component.
            if (_cooldownCircleMaterial!=null)
            {
                Destroy(_cooldownCircleMaterial);
                _cooldownCircleMaterial = null;
            }
        }
        
    }
}
