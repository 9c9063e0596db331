/*
 * Shows a damage-bonus icon over the unit passed to Init and hides it when that unit dies, when
 * the game ends or when it closes. Command subscriptions live only while the component is enabled.
 * The buff flag is recomputed at the end of a frame: it is cleared first, then a callback is
 * handed out through "Unit.getUnit", and that callback sets the flag again when the unit it
 * receives is a qualifying ally. The flag drives the animator's DamageBuff bool and gates the
 * per-frame repositioning over the unit.
 */
using System.Collections;
using Utils = Assets.Scripts.Common.Utils;
using Network;
using UnityEngine;
using Yarx;


namespace GamePlay.BattleHUD
{
    public class PlayerNotification : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;
        private Camera _uiCamera;
        private Animator _animator;
        private Camera _mainCamera;
        private bool _isDamageBuff;

        public Unit CurrentUnit { get; private set; }

        /// <summary>
        /// Must be called to bind a unit; before that, the end-of-frame check exits early.
        /// </summary>
        public void Init(Unit currentUnit)
        {
            CurrentUnit = currentUnit;
            StartCoroutine(UpdateDamageBonusIcon());

            var fovScale = GetComponent<FovScale>();
            if (fovScale != null)
            {
                // The FovScale component is initialised with scaling down turned off.
                var isScalingDown = false;
                fovScale.Init(CurrentUnit, isScalingDown);
            }
        }

        private void Awake()
        {
        }

        void Start()
        {
            // The canvas camera is needed to project onto the UI; without it LateUpdate does
            // nothing.
            var canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                _uiCamera = canvas.worldCamera;
            }
        }

        void OnEnable()
        {
            // Subscriptions are created on every enable and disposed on disable, so reactivating
            // the object does not stack handlers.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead),
                CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
                CommandsStreams.Main.Subscribe("Connector.closeGame", OnCloseGame),
                CommandsStreams.Main.Subscribe<GroupDamageBonusData>("Connector.groupDamageBonusChanged", OnGroupDamageBonusChanged),
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged)
            };

            // Что бы при включении компонента играл анимлоп соответствующий состоянию: урон
            GetAnimator().Rebind();
            // Recomputes the buff state after Rebind has reset the animator.
            StartCoroutine(UpdateDamageBonusIcon());
        }

        void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void OnHpChanged(HpData hpData)
        {
            // The buff is cleared as soon as this unit's health reaches 0 or below.
            if (hpData.TargetId == CurrentUnit.Id && hpData.Health <= 0f)
            {
                SetDamageBuff(false);
            }
        }

        private void SetDamageBuff(bool value)
        {
            _isDamageBuff = value;
            GetAnimator().SetBool("DamageBuff", value);
        }

        void OnGroupDamageBonusChanged(GroupDamageBonusData groupDamageBonusData)
        {
            StartCoroutine(UpdateDamageBonusIcon());
        }

        /// <summary>
        /// Waits until the end of the frame, then clears the buff and lets the "Unit.getUnit"
        /// callback set it again; a missing or dead unit keeps the current state.
        /// </summary>
        private IEnumerator UpdateDamageBonusIcon()
        {
            yield return new WaitForEndOfFrame();

            if (CurrentUnit == null || !CurrentUnit.IsAlive) yield break;

            SetDamageBuff(false);
            CommandsStreams.Main.OnNext<System.Action<Unit>>("Unit.getUnit", UpdateDamageBuff);
        }

        void UpdateDamageBuff(Unit unit)
        {
            // The buff shows only for a different, living unit in the same group that gives a
            // damage bonus.
            if (unit.IsGivingDamageBonus
                    && unit.Id != CurrentUnit.Id
                    && unit.GroupId == CurrentUnit.GroupId
                    && unit.IsAlive)
            {
                // For example, a bonus that does not affect mechs still applies to a
                // non-mechanical unit but not to a mechanical one.
                if (unit.IsDamageBonusAffectsMechs || !CurrentUnit.Mechanical)
                {
                    SetDamageBuff(true);
                }
            }
        }

        void OnDead(DeathData data)
        {
            // Only the death of this notification's own unit hides it.
            if (data.PlayerId == CurrentUnit.Id)
            {
                gameObject.SetActive(false);
            }
        }

        void OnGameOver(GameOverData data)
        {
            gameObject.SetActive(false);
        }

        void OnCloseGame()
        {
            gameObject.SetActive(false);
        }

        // Обновляем позицию иконок
        void LateUpdate()
        {
            if (_uiCamera == null || CurrentUnit == null || !_isDamageBuff) return;

            // The icon follows the HP-bar bone when there is one, otherwise the unit's root,
            // raised by HpBarOffset.
            var anchor = CurrentUnit.HpBarBone ?? CurrentUnit.transform;
            var point = anchor.position + new Vector3(0, CurrentUnit.HpBarOffset, 0);
            Utils.BindToPoint((RectTransform) transform, point, _uiCamera, GetMainCamera());
        }

        /// <summary>
        /// The animator and the main camera are looked up once and then cached.
        /// </summary>
        private Animator GetAnimator() { return _animator ?? (_animator = GetComponent<Animator>()); }

        private Camera GetMainCamera() { return _mainCamera ?? (_mainCamera = Camera.main); }
    }
}
