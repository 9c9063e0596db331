/*
 * Shows and hides the aiming cone for the player's psi item and turns a held pointer into an aimed
 * psi shot. ShowAimingCone picks a ball or ray cone prefab from the unit, caches the created cone
 * by psi item Id, shows it and announces EVENT_START_PSI_AIMING; HideCurrentAimingCone undoes this
 * and announces EVENT_END_PSI_AIMING. While a cone is shown, pointer down records the pointer and
 * time, and the matching pointer up either fires at once or first aims at the point under the
 * pointer. Other objects get this instance by publishing EVENT_GET with a callback.
 */
using System;
using System.Collections.Generic;
using GamePlay.Aiming;
using Network;
using ServerData;
using ServerSide.Time;
using UnityEngine.EventSystems;
using Yarx;
using Yarx.Subjects;

namespace GamePlay
{
    public class PsiAimingConeController : UnityEngine.MonoBehaviour
    {
        public const string EVENT_GET = "PsiAimingConeController.EventGet";
        public const string EVENT_START_PSI_AIMING = "PsiAimingConeController.EventStartPsiAiming";
        public const string EVENT_END_PSI_AIMING = "PsiAimingConeController.EventEndPsiAiming";
        
        private AimingCone _currentAimingCone;
        CompositeDisposable _subscriptions;
        
        int _pointerId;
        float _pointerTime;
        /// <summary>
        /// Cones keyed by psi item Id; entries are added on first use and never removed, so a psi
        /// item reuses its cone across shows.
        /// </summary>
        private readonly Dictionary<int, AimingCone> _cache = new Dictionary<int, AimingCone>();

        public float BallRadius
        {
            get { return this.CurrentAimingCone != null ? this.CurrentAimingCone.LastPsiAimingWidth : 0f; }
        }

        public AimingCone CurrentAimingCone
        {
            get { return this._currentAimingCone; }
        }

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            // All four subscriptions live from Awake to OnDestroy, so they stay active while the
            // component is disabled.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<PointerEventData>("battleEventTrigger.down", OnEventDown));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<PointerEventData>("battleEventTrigger.up", OnEventUp));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<PsiAimingConeController>>(EVENT_GET, OnEventGet));
        }

        void OnEventGet(Action<PsiAimingConeController> callback)
        {
            callback(this);
        }

        void OnEventUp(PointerEventData pointerEventData)
        {
            // Ignores ups when no cone is shown or when they come from a pointer other than the
            // one recorded by OnEventDown.
            if (this.CurrentAimingCone == null || pointerEventData.pointerId != _pointerId)
            {
                return;
            }
            this._pointerId = -1;
            // A press shorter than 0.2 s fires without aiming: down at GameTime 10.0 and up at
            // 10.15 gives 0.15, so only the release is sent; up at 10.5 aims first.
            if (GameTime.Time - _pointerTime < 0.2f)
            {
                CommandsStreams.Main.OnNext(PlayerController.EVEN_FIRE, false, 0);	
                return;
            }
            
            UnityEngine.Vector3 aimingTarget = UnityEngine.Vector3.zero;
            UnityEngine.Vector2 key = pointerEventData.position;
            // When GetUnitTarget returns false, GetTarget computes the target from the screen
            // position instead.
            aimingTarget = GrenadeAiming.GetUnitTarget(key, ref aimingTarget) ? aimingTarget : GrenadeAiming.GetTarget(key, aimingTarget);
            CommandsStreams.Main.OnNext("playerAimingManager.aimAtTarget", aimingTarget);
            CommandsStreams.Main.OnNext(PlayerController.EVEN_FIRE, false, 0);
        }

        void OnEventDown(PointerEventData pointerEventData)
        {
            if (this.CurrentAimingCone == null)
            {
                return;
            }

            _pointerId = pointerEventData.pointerId;
            _pointerTime = GameTime.Time;
        }
        
        void OnConsumableChanged(ConsumableData data)
        {
            // Only deactivation of a psi consumable hides the cone; activation and other
            // consumable types are ignored.
            if (data.Type == ConsumableType.PsiPower && !data.IsActive)
            {
                this.HideCurrentAimingCone();
            }
        }
        
        void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void ShowAimingCone(Unit unit, Item psi)
        {
            // Hides any cone already shown so only one is visible at a time.
            this.HideCurrentAimingCone();
            this._currentAimingCone = this.GetAimingCone(unit, psi);
            if (this.CurrentAimingCone != null)
            {
                this.CurrentAimingCone.ShowPsiAiming(psi.TypeAsPsi());
            }
            // Announced even when no cone prefab exists for this psi, so listeners still switch
            // into psi aiming.
            CommandsStreams.Main.OnNext(EVENT_START_PSI_AIMING, psi.TypeAsPsi().PsiPropertiesType);
        }

        public void HideCurrentAimingCone()
        {
            if (this.CurrentAimingCone != null)
            {
                this.CurrentAimingCone.HidePsiAiming();
                this._currentAimingCone = null;
            }
            // Published even when no cone was shown, so every call signals the end of psi aiming.
            CommandsStreams.Main.OnNext(EVENT_END_PSI_AIMING);
        }

        private AimingCone GetAimingCone(Unit unit, Item psi)
        {
            if (this._cache.ContainsKey(psi.Id))
            {
                return this._cache[psi.Id];
            }
            UnityEngine.GameObject aimingConePrefab = GetAimingConePrefab(unit, psi);
            // A missing prefab is not cached, so the lookup repeats on the next show.
            if (aimingConePrefab == null)
            {
                return null;
            }
            AimingCone cone = AimingCone.Create(unit, aimingConePrefab);
            this._cache.Add(psi.Id, cone);
            return cone;
        }

        private static UnityEngine.GameObject GetAimingConePrefab(Unit unit, Item item)
        {
            Item.Psi psi = item.TypeAsPsi();
            if (psi == null)
            {
                return null;
            }

            if (psi.PropertiesIsBall())
            {
                return unit.PsiBallAimingCone;
            }
            if (psi.PropertiesIsRay())
            {
                return unit.PsiRayAimingCone;
            }

            return null;
        }
    }
}
