/*
 * Flashes a fill color over a unit's materials and its weapons' materials when the unit takes
 * damage. OnEnable subscribes to hit, respawn and damage-over-time commands filtered by the unit's
 * id, and OnDisable unsubscribes and clears the color. Reset restarts a timer, and Update
 * evaluates the settings' intensity curve at that timer as the color's alpha until the curve's
 * duration has passed. Damage over time restarts the flash once per tick.
 */
using System.Collections;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UnityEngine;
using Yarx;

namespace GamePlay
{
    [RequireComponent(typeof(Unit))]
    public class UnitHitEffect : MonoBehaviour
    {
        private const string MATERIAL_PROPERTY = "_FillColor";

        [SerializeField]
        private HitEffectSettings _settings;

        private Unit _unit;

        private CompositeDisposable _subscriptions;

        private bool _active;
        /// <summary>
        /// Seconds since the last Reset, advanced by game time rather than Unity time.
        /// </summary>
        private float _timer;
        private Color _color;

        private void Awake()
        {
            _unit = GetComponent<Unit>();
        }

        private void OnEnable()
        {
            ClearColor();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
                CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnUnitRespawn),
                CommandsStreams.Main.Subscribe<DotDamageData>("Connector.gotDamage", OnDotDamage)
            };
        }

        private void OnDotDamage(DotDamageData data)
        {
            if (_unit.Id != data.TargetId)
            {
                return;
            }

            StartCoroutine(DotDamage(_unit.Id));
        }

        public IEnumerator DotDamage(string id)
        {
            // Spreads the flashes evenly over the duration. Example: duration 3 and 6 ticks give a
            // flash every 0.5 seconds. The cast makes the division floating point.
            var duration = Storage.GetStorage().WeaponSettings.DotsDuration;
            var ticks = Storage.GetStorage().WeaponSettings.DotsTicks;
            var delay = (float) duration/ticks;
            for (int i = 0; i < ticks; i++)
            {
                Reset();
                yield return new WaitForSeconds(delay);
                // Stops early if the unit was destroyed, now carries another id, or died.
                if (_unit == null || _unit.Id != id || !_unit.IsAlive)
                {
                    break;
                }
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            ClearColor();
        }

        private void OnHpChanged(HpData data)
        {
            if (data.TargetId != _unit.Id)
            {
                return;
            }

            if (_unit.IsInvulnerable)
            {
                return;
            }

            // Hits with no positive damage do not flash.
            if (data.Damage <= 0)
            {
                return;
            }

            // A lethal hit (health 0 or less) does not start a flash.
            if (data.Health > 0)
            {
                Reset();
            }
        }
        
        private void Reset()
        {
            _timer = 0;
            _active = true;
            _color = _settings.Color;
        }

        public void Update()
        {
            if (!_active)
            {
                return;
            }

            _timer += ServerSide.Time.GameTime.DeltaTime;

            // Once past the curve's length the effect stops, but the final value is still applied
            // in this frame.
            if (_timer > Utils.GetDuration(_settings.IntensityCurve))
            {
                _active = false;
            }

            UpdateColor(_settings.IntensityCurve.Evaluate(_timer));
        }

        private void OnUnitRespawn(RespawnData data)
        {
            if (data.PlayerId != _unit.Id)
            {
                return;
            }

            // Clears any flash when the unit respawns invulnerable.
            if (data.Invulnerable)
            {
                ClearColor();
            }
        }

        public void ClearColor()
        {
            _timer = 0;
            _active = false;

            // Alpha 0 with whatever color was last set.
            UpdateColor(0);
        }

        private void UpdateColor(float intensity)
        {
            var color = _color;
            color.a = intensity;
            SetFillColor(color, _unit.MeshRenderers);
            foreach (var weapon in _unit.Weapons)
            {
                SetFillColor(color, weapon.GetWeaponsRenderers());
            }
        }

        private void SetFillColor(Color color, System.Collections.Generic.IEnumerable<Renderer> renderers)
        {
            foreach (var renderer in renderers)
            {
                // Null renderers are skipped. Only materials that expose the fill-color property
                // are changed.
                if (renderer == null)
                {
                    continue;
                }

                var materials = renderer.materials;

                foreach (var material in materials)
                {
                    if (material.HasProperty(MATERIAL_PROPERTY))
                    {
                        material.SetColor(MATERIAL_PROPERTY, color);
                    }
                }
            }
        }
    }
}
