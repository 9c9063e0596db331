/*
 * Drives a heat glow on a weapon's materials: each shot puts a small state machine into Heating,
 * and once shots stop it waits, then cools back to Idle. Update advances the timers every frame
 * and writes the heat level into every material of the renderers given to SetRenderers.
 * SetRenderers must be called before OnShoot or Update, because both use the list without a null
 * check.
 */
using System.Collections.Generic;
using ServerSide.Time;
using UnityEngine;

namespace GamePlay
{
    [System.Serializable]
    public class WeaponOverheat
    {
        private enum State
        {
            Idle,
            Heating,
            Delay,
            Cooling
        }

        private const float STOP_HEAT_DELAY = 0.1f;
        
        [SerializeField] private float _heatTime;
        [SerializeField] private float _heatCap;
        [SerializeField] private float _startCoolingDelay;

        private State _currentState;
        private List<Renderer> _renderers;
        private float _heatingTimer;
        private float _coolingTimer;

        public void SetRenderers(List<Renderer> renderers)
        {
            _renderers = renderers;
        }

        public void OnShoot()
        {
            // With no renderers the shot is ignored, so the state never leaves Idle.
            if (_renderers.Count <= 0)
                return;

            // Resetting the gap timer on each shot keeps the machine in Heating while shots arrive
            // less than STOP_HEAT_DELAY apart.
            _coolingTimer = 0;
            _currentState = State.Heating;
        }

        public void Update()
        {
            if (_renderers.Count <= 0)
                return;
                
            switch (_currentState)
            {
                case State.Idle:
                default:
                    break;
                case State.Heating:
                    _heatingTimer = Mathf.Min(_heatingTimer + GameTime.DeltaTime, _heatTime);//Min bc update is called before and render, so if applied over heat it will be too hot
                    UpdateMaterial();
                    _coolingTimer += GameTime.DeltaTime;
                    // More than 0.1 s without a shot ends heating, and the same timer is reused to
                    // count the wait before cooling.
                    if (_coolingTimer > STOP_HEAT_DELAY)
                    {
                        _coolingTimer = 0;
                        _currentState = State.Delay;
                    }
                    break;
                case State.Delay:
                    _coolingTimer += GameTime.DeltaTime;
                    if (_coolingTimer > _startCoolingDelay)
                    {
                        _currentState = State.Cooling;
                    }
                    break;
                case State.Cooling:
                    _heatingTimer -= GameTime.DeltaTime;
                    UpdateMaterial();
                    // The last cooling frame can leave the timer slightly negative, but
                    // UpdateMaterial's Clamp01 has already written 0 for it.
                    if (_heatingTimer < 0)
                    {
                        _heatingTimer = 0;
                        _currentState = State.Idle;
                    }
                    break;
            }
        }

        private void UpdateMaterial()
        {
            // The heat fraction is scaled by the cap: with _heatTime 2, _heatCap 3 and a timer of
            // 1, the factor is 1.5.
            var factor = _heatCap * Mathf.Clamp01(_heatingTimer / _heatTime);
            foreach (var render in _renderers)
            {
                foreach (var material in render.materials)
                {
                    material.SetFloat("_OverHeatMult", factor);
                }
            }
        }
    }
}
